/*
 * Finds the live enemy under the pointer with a camera raycast each time ProcessLook is called and
 * keeps it as the current target; Clear drops it. Nothing in this class calls ProcessLook or
 * Clear, so the target changes only when another caller does or when LateUpdate drops it. Every
 * frame, LateUpdate also drops a destroyed or dead target and then places the optional marker.
 */
using Enemy;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Player
{
    /// <summary>
    /// Keeps the live enemy under the pointer as the looked-at target and, when a marker is set,
    /// shows the marker above it.
    /// </summary>
    public class PlayerLookHighlight : MonoBehaviour
    {
        /// <summary>
        /// Until set in the inspector or through SetCamera, no look finds anything.
        /// </summary>
        [SerializeField] private Camera cam;
        /// <summary>
        /// ~0 sets every bit, so all layers are hit by default; the nearest masked collider wins,
        /// so a non-enemy on a masked layer hides an enemy behind it.
        /// </summary>
        [SerializeField] private LayerMask enemyMask = ~0;
        [SerializeField] private float maxDistance = 100f;

        [Header("Marker (optional)")]
        [SerializeField] private GameObject marker;
        [SerializeField] private float markerHeight = 2f;

        /// <summary>
        /// The cast to MonoBehaviour applies Unity's destroyed-object check, which a plain
        /// interface null test does not.
        /// </summary>
        private IEnemy current;

        public void SetCamera(Camera cam) => this.cam = cam;

        public void ProcessLook()
        {
            current = FindEnemyUnderPointer();
            UpdateMarker();
        }

        public void Clear()
        {
            current = null;
            UpdateMarker();
        }

        private void LateUpdate()
        {
            // A target that died or was destroyed since the last look is dropped.
            if (current != null && ((current as MonoBehaviour) == null || current.IsDead))
                current = null;

            UpdateMarker();
        }

        private IEnemy FindEnemyUnderPointer()
        {
            if (cam == null) return null;

            // With neither a pointer nor a mouse, the ray starts at the screen origin (0,0), the
            // bottom-left corner.
            Vector2 pointer = Pointer.current != null
                ? Pointer.current.position.ReadValue()
                : Mouse.current != null
                    ? Mouse.current.position.ReadValue()
                    : Vector2.zero;

            Ray ray = cam.ScreenPointToRay(pointer);
            if (!Physics.Raycast(ray, out RaycastHit hit, maxDistance, enemyMask))
                return null;

            // The hit collider may sit on a child of the enemy; a dead enemy counts as no hit.
            IEnemy enemy = hit.collider.GetComponentInParent<IEnemy>();
            return enemy != null && !enemy.IsDead ? enemy : null;
        }

        private void UpdateMarker()
        {
            if (marker == null) return;

            // Shown only while there is a target and its component has not been destroyed.
            bool show = current != null && (current as MonoBehaviour) != null;
            // Touches the marker only on a change.
            if (marker.activeSelf != show)
                marker.SetActive(show);

            if (show)
                marker.transform.position = ((MonoBehaviour)current).transform.position + Vector3.up * markerHeight;
        }
    }
}
