using Player;
using UnityEngine;
using Combat;

namespace Enemy
{
    public class MeleeAttackController : MonoBehaviour
    {
        [SerializeField] private float knockbackForce = 5f;
        [SerializeField] private int attackDamage = 1;
        [SerializeField] private Vector3 attackBoxSize = new Vector3(1.2f, 0.8f, 0.6f);
        [SerializeField] private Vector3 attackBoxOffset = new Vector3(0f, 0.5f, 1.2f);
        [SerializeField] private LayerMask attackLayer = Physics.AllLayers;

        public void Hit()
        {
            var worldCenter = transform.position + transform.TransformVector(attackBoxOffset);
            var worldHalfExtents = attackBoxSize * 0.5f;

            Collider[] hits = Physics.OverlapBox(
                worldCenter,
                worldHalfExtents,
                transform.rotation,
                attackLayer);

            foreach (Collider col in hits)
            {
                if (!col.TryGetComponent<PlayerDamageReceiver>(out var receiver))
                    continue;

                Vector3 direction = (col.transform.position - transform.position).normalized;
                Vector3 hitPoint = col.ClosestPoint(worldCenter);

                receiver.TakeDamage(new HitData(
                    damage: attackDamage,
                    direction: direction,
                    point: hitPoint,
                    knockbackForce: knockbackForce));
            }
        }

        public void AttackPreparationStart()
        {
            Debug.Log("SHOW ATTACK SIGNAL");
        }

#if UNITY_EDITOR
        private void OnDrawGizmosSelected()
        {
            Gizmos.matrix = Matrix4x4.TRS(
                transform.position + transform.TransformVector(attackBoxOffset),
                transform.rotation,
                Vector3.one);
            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(Vector3.zero, attackBoxSize);
        }
#endif
    }
}
