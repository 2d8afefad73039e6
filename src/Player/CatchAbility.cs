using Combat;
using Enemy;
using Movement;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Player
{
    /// <summary>
    /// Hold to catch: TryStart grabs the live enemy under the pointer, switches off its brain and
    /// pulls it to the staff while IsSucking; TryRelease throws it toward the pointer through its
    /// CaughtEnemyProjectile, which hands the enemy back to its brain after landing. Sits on the
    /// player's root.
    /// </summary>
    public class CatchAbility : MonoBehaviour
    {
        [SerializeField] private Camera cam;
        [SerializeField] private LayerMask enemyMask = ~0;
        [SerializeField] private float maxRayDistance = 100f;

        [Header("Pull")]
        [Tooltip("Point the caught enemy is pulled to, the staff's tip")]
        [SerializeField] private Transform holdPoint;
        [SerializeField] private float pullSpeed = 15f;

        [Header("Throw")]
        [SerializeField] private float throwSpeed = 30f;

        private IEnemy caught;
        private MonoBehaviour caughtBrain;
        private CaughtEnemyProjectile caughtProjectile;

        public bool IsSucking { get; private set; }

        public void SetCam(Camera cam) => this.cam = cam;

        public void TryStart()
        {
            if (IsSucking || cam == null) return;

            Ray ray = cam.ScreenPointToRay(PointerPosition());
            if (!Physics.Raycast(ray, out RaycastHit hit, maxRayDistance, enemyMask))
                return;

            IEnemy enemy = hit.collider.GetComponentInParent<IEnemy>();
            MonoBehaviour brain = enemy as MonoBehaviour;
            // A disabled brain means the enemy is already controlled elsewhere: marching in a
            // squad or flying after a throw.
            if (brain == null || enemy.IsDead || !brain.enabled) return;

            if (!brain.TryGetComponent(out CaughtEnemyProjectile projectile)) return;

            BaseMovementController movement = enemy.Movement;
            if (movement != null)
            {
                if (movement.IsNavMeshActive)
                    movement.SwitchFromNavMesh();
                // A stunned body is taken out of physics so it can be moved by its controller.
                if (movement.IsStunned)
                    movement.RestoreControl();
            }

            // Kept off while held, so the flight's hit checks cannot run next to the player.
            projectile.enabled = false;
            brain.enabled = false;
            enemy.SetCatchState(true);

            caught = enemy;
            caughtBrain = brain;
            caughtProjectile = projectile;
            IsSucking = true;
        }

        public void TryRelease()
        {
            if (!IsSucking) return;

            IEnemy enemy = caught;
            MonoBehaviour brain = caughtBrain;
            CaughtEnemyProjectile projectile = caughtProjectile;
            ClearHeld();

            if (brain == null || enemy.IsDead || projectile == null) return;

            // The brain stays off and the catch state on until the projectile restores them.
            projectile.enabled = true;
            projectile.SetFlight(ThrowDirection(brain.transform.position), throwSpeed);
        }

        private void Update()
        {
            if (!IsSucking) return;

            // Death while held hands the body to the enemy's own death handling.
            if (caughtBrain == null || caught.IsDead)
            {
                ClearHeld();
                return;
            }

            Transform body = caughtBrain.transform;
            Vector3 target = holdPoint != null ? holdPoint.position : transform.position + transform.forward;
            Vector3 delta = target - body.position;
            float distance = delta.magnitude;
            if (distance < 0.01f) return;

            Vector3 step = delta * Mathf.Min(1f, pullSpeed * Time.deltaTime / distance);

            // Moving through the controller keeps the body out of walls and out of the player.
            if (body.TryGetComponent(out CharacterController controller) && controller.enabled)
                controller.Move(step);
            else
                body.position += step;
        }

        /// <summary>
        /// Gives a held enemy back to its brain when the ability goes away mid-catch.
        /// </summary>
        private void OnDisable()
        {
            if (!IsSucking) return;

            if (caughtBrain != null && !caught.IsDead)
            {
                caught.SetCatchState(false);
                caughtBrain.enabled = true;
            }
            ClearHeld();
        }

        private void ClearHeld()
        {
            IsSucking = false;
            caught = null;
            caughtBrain = null;
            caughtProjectile = null;
        }

        /// <summary>
        /// From the held enemy, which is what flies, toward the pointer's point on the plane at the
        /// player's height; outward from the player when the pointer gives no point.
        /// </summary>
        private Vector3 ThrowDirection(Vector3 enemyPosition)
        {
            Vector3 origin = transform.position;

            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(PointerPosition());
                if (Mathf.Abs(ray.direction.y) > 0.00001f)
                {
                    float t = (origin.y - ray.origin.y) / ray.direction.y;
                    if (t >= 0f)
                    {
                        Vector3 aim = ray.origin + ray.direction * t - enemyPosition;
                        aim.y = 0f;
                        if (aim.sqrMagnitude > 0.0001f)
                            return aim.normalized;
                    }
                }
            }

            Vector3 outward = enemyPosition - origin;
            outward.y = 0f;
            return outward.sqrMagnitude > 0.0001f ? outward.normalized : transform.forward;
        }

        private static Vector2 PointerPosition()
        {
            if (Pointer.current != null) return Pointer.current.position.ReadValue();
            if (Mouse.current != null) return Mouse.current.position.ReadValue();
            return Vector2.zero;
        }
    }
}
