/*
 * Pairs a Cinemachine camera with a string id and a noise component. IsActive is false whenever no
 * CameraManager instance exists. Camera calls GetComponent on every access.
 */
using UnityEngine;
using Unity.Cinemachine;

namespace CameraManagement
{
    /// <summary>
    /// Attach to each camera GameObject.
    /// </summary>
    public class CameraEntry : MonoBehaviour
    {
        [SerializeField] private string _id;
        [SerializeField] private CinemachineBasicMultiChannelPerlin _noise;

        public string Id => _id;
        public CinemachineCamera Camera => GetComponent<CinemachineCamera>();
        public CinemachineBasicMultiChannelPerlin Noise => _noise;
        public bool IsActive => CameraManager.Instance != null && CameraManager.Instance.ActiveCameraId == _id;
    }
}
