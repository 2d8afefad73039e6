/*
 * Fires projectiles in two steps: TryAttack raycasts from the pointer and, if the cooldown has
 * elapsed, records a target, and Throw later spawns a projectile toward it and starts the
 * cooldown. While a throw is planned TryAttack refuses new targets, so each planned attack
 * produces at most one projectile.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Player
{
    public class PlayerAttackController : MonoBehaviour
    {
        [SerializeField] private float  attackTimer = 0.5f;
        
        [Header("References")]
        [SerializeField] private Transform           spawnPoint;
        [SerializeField] private ImpulseProjectile   projectilePrefab;
        [SerializeField] private Camera              cam;
        [SerializeField] private LayerMask           mask;

        private float attackCounter;
        
        private bool attackPlaned;
        private Vector3 targetPosition;

        private void Update()
        {
            // Counts down only while positive; the counter restarts in Throw, not in TryAttack.
            if (attackCounter > 0.0f)
            {
                attackCounter -= Time.deltaTime;
            }
        }

        public void SetCamera(Camera cam) => this.cam = cam;

        public bool TryAttack()
        {
            if (attackPlaned) return false;
            
            Vector2 mousePosition = Pointer.current.position.ReadValue();
            Ray ray = cam.ScreenPointToRay(mousePosition);

            // Only colliders on the mask within 100 units of the camera ray count.
            if (attackCounter <= 0.0f && Physics.Raycast(ray, out var hitInfo, 100f, mask))
            {
                if (hitInfo.collider.TryGetComponent(out Turret.Activable activable))
                {
                    // Activable objects refuse the attack when they cannot be activated or block
                    // activation by raycast.
                    if (!activable.CanBeActivated || activable.BlockRaycastActivation)
                    {
                        return false;
                    }
                }

                attackPlaned = true;
                // The hit collider's transform position is stored, not the exact ray hit point.
                targetPosition = hitInfo.collider.transform.position;

                return true;
            }

            return false;
        }
        
        public void Throw()
        {
            if (attackPlaned)
            {
                attackPlaned = false;
                // The cooldown starts at the throw, so time between planning and throwing does not
                // count toward it.
                attackCounter = attackTimer;

                var instance = Instantiate(projectilePrefab, spawnPoint.position, Quaternion.identity);
                instance.Initialize(targetPosition);
            }
        }
    }
}
