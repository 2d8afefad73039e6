/*
 * Trigger volume that kills any collider carrying EnemyHealth when it enters, as long as its layer
 * is in the target mask. When selected in the editor, it outlines its bounds.
 */
using EnemyIsYou.Enemy;
using UnityEngine;

namespace Triggers
{
    [RequireComponent(typeof(Collider))]
    public class InstantKillZone : MonoBehaviour
    {
        [SerializeField] private LayerMask _targetLayers;

        private void Awake()
        {
            // Forces trigger mode so OnTriggerEnter fires instead of a physical collision.
            if (TryGetComponent<Collider>(out var col))
                col.isTrigger = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!IsInLayerMask(other.gameObject.layer)) 
                return;

            if (other.TryGetComponent<EnemyHealth>(out var health))
                health.Kill(); 
        }
        
        /// <summary>
        /// Layer 8 gives bit 256, and the mask must contain that bit for the check to pass.
        /// </summary>
        private bool IsInLayerMask(int layer) =>
            ((1 << layer) & _targetLayers) != 0;

        private void OnDrawGizmosSelected()
        {
            if (!TryGetComponent<Collider>(out var col)) 
                return;

            Gizmos.color = new Color(1f, 0f, 0f, 0.4f);
            Gizmos.DrawWireCube(col.bounds.center, col.bounds.size);
        }
    }
}
