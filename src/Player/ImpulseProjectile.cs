using Turret;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The player's thrown impulse: flies straight to the target point and switches on the
    /// Activable found there, then disappears.
    /// </summary>
    public class ImpulseProjectile : MonoBehaviour
    {
        [SerializeField] private float speed = 25f;
        [Tooltip("Farthest distance from the target point to the Activable's transform")]
        [SerializeField] private float activationRadius = 1f;

        private Vector3 target;
        private bool launched;

        public void Initialize(Vector3 target)
        {
            this.target = target;
            launched = true;

            Vector3 dir = target - transform.position;
            if (dir.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.LookRotation(dir.normalized);
        }

        private void Update()
        {
            if (!launched) return;

            Vector3 position = transform.position;
            float step = speed * Time.deltaTime;

            if (Vector3.Distance(position, target) <= step)
            {
                transform.position = target;
                launched = false;
                ActivateAtTarget();
                Destroy(gameObject);
                return;
            }

            transform.position = position + (target - position).normalized * step;
        }

        /// <summary>
        /// The attack aims at the transform of the Activable's collider, so the Activable whose
        /// transform is closest to the target point is the one aimed at. Activate itself refuses
        /// one that is mid-cycle.
        /// </summary>
        private void ActivateAtTarget()
        {
            Activable[] activables = FindObjectsByType<Activable>(FindObjectsSortMode.None);

            Activable best = null;
            float bestDistance = activationRadius;

            for (int i = 0; i < activables.Length; i++)
            {
                Activable activable = activables[i];
                // Those the player may not target are skipped here too.
                if (activable.BlockRaycastActivation) continue;

                float distance = Vector3.Distance(activable.transform.position, target);
                if (distance <= bestDistance)
                {
                    best = activable;
                    bestDistance = distance;
                }
            }

            if (best != null)
                best.Activate();
        }
    }
}
