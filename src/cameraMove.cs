/*
 * Flies the camera freely: mouse motion turns it, and the movement axes move it along its facing.
 */
using UnityEngine;

public class cameraMove : MonoBehaviour
{
    private float rSpeed = 3f;
    private float mSpeed = 20f;

    private float X;
    private float Y;

    void Update()
    {
        // Pitch stops at straight up or down, so the view never flips.
        X += Input.GetAxis("Mouse X") * rSpeed;
        Y = Mathf.Clamp(Y + Input.GetAxis("Mouse Y") * rSpeed, -90f, 90f);

        transform.localRotation = Quaternion.AngleAxis(X, Vector3.up);
        // Pitch is applied after yaw, in the yawed frame, so the view tilts without rolling.
        transform.localRotation *= Quaternion.AngleAxis(Y, Vector3.left);

        transform.position += transform.forward * mSpeed * Input.GetAxis("Vertical") * Time.deltaTime;
        transform.position += transform.right * mSpeed * Input.GetAxis("Horizontal") * Time.deltaTime;
    }
}
