/*
 * Drives an enemy that has been caught and thrown. After SetFlight gives it a flat direction and a
 * speed, Update pushes the CharacterController along that direction each frame and turns the
 * visual to face it. Contacts are found in two ways: OnControllerColliderHit catches boss
 * colliders during the move, and a sphere sweep checks the previous frame's path once the grace
 * time has passed. An impact knocks the body back through the movement controller. It either
 * damages a BossBrain and then disables this component, or, on any other collider, costs the enemy
 * a little health and moves on to the settle phase. Once the enemy is grounded and slow for
 * settleTime, or once forceResetTime has passed in either phase, control goes back to the movement
 * controller and the enemy brain, and this component disables itself.
 */
using UnityEngine;

namespace Combat
{
    [RequireComponent(typeof(Collider))]
    public class CaughtEnemyProjectile : MonoBehaviour
    {
        [Header("Damage")]
        [SerializeField] private int damageToTarget = 1;
        /// <summary>
        /// Self damage taken when the collider is not on a target layer; a value of zero or less
        /// skips that damage.
        /// </summary>
        [SerializeField] private int smallDamageToEnemy = 1;

        [Header("Flight")]
        [SerializeField] private float launchSpeed = 30f;
        [SerializeField] private float hitCheckRadius = 1.5f;
        /// <summary>
        /// The sweep and the overlap only see these layers (all layers by default); dealing damage
        /// also needs the targetLayerMask check.
        /// </summary>
        [SerializeField] private LayerMask hitMask = ~0;
        [SerializeField] private float minFlightTime = 0.3f;
        /// <summary>
        /// Settling needs the movement to be grounded and slower than settleSpeed for settleTime
        /// seconds without a break.
        /// </summary>
        [SerializeField] private float settleSpeed = 0.5f;
        [SerializeField] private float settleTime = 0.5f;
        /// <summary>
        /// Measured from OnEnable and checked in both phases, so a flight or a settle that never
        /// ends still gives control back.
        /// </summary>
        [SerializeField] private float forceResetTime = 5f;

        [Header("Impact")]
        [SerializeField] private float impactForce = 5f;
        [SerializeField] private float impactUpForce = 2f;

        [Header("References")]
        [SerializeField] private Movement.BaseMovementController movement;
        [SerializeField]
        private EnemyIsYou.Enemy.EnemyHealth health;
        [SerializeField]
        private LayerMask targetLayerMask;

        /// <summary>
        /// Found through the interface; on restore it is re-enabled only if it is also a
        /// MonoBehaviour.
        /// </summary>
        private Enemy.IEnemy brain;
        private Transform selfTransform;
        private CharacterController characterController;

        /// <summary>
        /// The overlap query fills this fixed buffer, so at most 16 colliders are seen per check.
        /// </summary>
        private Collider[] results = new Collider[16];

        /// <summary>
        /// Switches Update from the flight phase to the settle phase; the impact handlers set it
        /// before doing anything else.
        /// </summary>
        private bool hasImpacted;
        private bool restored;
        private float flightTimer;
        private float settledTimer;
        private Vector3 flightDirection;
        /// <summary>
        /// Start of the segment swept on the next frame.
        /// </summary>
        private Vector3 previousPosition;

        public void SetFlight(Vector3 direction, float speed)
        {
            // The direction is flattened and then normalized again. Example: (1,1,0) normalizes to
            // (0.707,0.707,0), becomes (0.707,0,0) once y is zeroed, and ends as (1,0,0). A
            // straight-up input becomes zero and falls back to Vector3.forward.
            flightDirection = direction.normalized;
            flightDirection.y = 0f;
            if (flightDirection.sqrMagnitude < 0.01f)
                flightDirection = Vector3.forward;
            flightDirection.Normalize();
            launchSpeed = speed;
            // Starts the first sweep at the launch point. OnEnable does not touch this field or
            // flightDirection, so both come from the latest SetFlight call.
            previousPosition = transform.position;
            Debug.Log($"<color=orange>CaughtEnemyProjectile.SetFlight: dir={flightDirection} | speed={launchSpeed} | pos={transform.position}</color>");
        }

        private void Awake()
        {
            // Falls back to components on the same object when the serialized references are left
            // empty.
            if (movement == null)
                movement = GetComponent<Movement.BaseMovementController>();
            if (health == null)
                health = GetComponent<EnemyIsYou.Enemy.EnemyHealth>();

            brain = GetComponent<Enemy.IEnemy>();
            selfTransform = transform;
            // May be null; in that case the flight phase moves nothing, but the timers and checks
            // still run.
            characterController = GetComponent<CharacterController>();
        }

        private void OnEnable()
        {
            // Clears the phase flags and timers so the component can be enabled again for another
            // throw.
            hasImpacted = false;
            restored = false;
            flightTimer = 0f;
            settledTimer = 0f;
        }

        private void Update()
        {
            // Counts in both phases and even after restore, but only once Update runs at all.
            flightTimer += Time.deltaTime;
            if (restored) return;

            if (!hasImpacted)
            {
                // Taken before Move so that this frame's start point can become the next segment's
                // end.
                Vector3 oldPos = selfTransform.position;

                if (characterController != null && characterController.enabled)
                {
                    // Example: speed 30 at a deltaTime of 0.02 gives a move of 0.6 units this
                    // frame.
                    Vector3 moveDelta = flightDirection * (launchSpeed * Time.deltaTime);
                    characterController.Move(moveDelta);
                }

                if (movement.Visual != null)
                {
                    var targetRot = Quaternion.LookRotation(flightDirection);
                    // At 60 fps the slerp factor is about 0.33 per frame, so the visual catches up
                    // within a few frames.
                    movement.Visual.rotation = Quaternion.Slerp(movement.Visual.rotation, targetRot, 20f * Time.deltaTime);
                }

                // This grace period stops the thrown enemy from hitting whatever is next to the
                // thrower at launch. A move that already hit the boss skips the sweep.
                if (flightTimer >= minFlightTime && !hasImpacted)
                    CheckHit(previousPosition, oldPos);

                // The sweep therefore always checks the segment moved during the previous frame,
                // from the last pre-move position to this one.
                previousPosition = oldPos;

                if (flightTimer >= forceResetTime)
                {
                    ForceRestore();
                }
            }
            else
            {
                // The velocity here comes mostly from the knockback set by SetLaunchVelocity on
                // impact.
                if (movement.IsGrounded && movement.Velocity.magnitude < settleSpeed)
                {
                    settledTimer += Time.deltaTime;
                    if (settledTimer >= settleTime)
                        RestoreEnemy();
                }
                else
                {
                    // Any frame that is not settled restarts the count; with settleTime 0.5 at 60
                    // fps that is about 30 frames in a row.
                    settledTimer = 0f;
                }

                if (flightTimer >= forceResetTime)
                {
                    ForceRestore();
                }
            }
        }

        private void CheckHit(Vector3 from, Vector3 to)
        {
            float dist = Vector3.Distance(from, to);
            // A near-zero segment, such as the first frame after SetFlight or a blocked move,
            // cannot be swept, so the code tests an overlap at the point instead.
            if (dist < 0.001f)
            {
                int count = Physics.OverlapSphereNonAlloc(to, hitCheckRadius, results, hitMask);
                for (int i = 0; i < count; i++)
                {
                    // Skips this object and its children; the first other collider in the buffer
                    // is handled and the loop ends.
                    if (results[i].gameObject == gameObject || results[i].transform.IsChildOf(selfTransform))
                        continue;

                    var closest = results[i].ClosestPoint(to);
                    Debug.Log($"<color=magenta>CheckHit OVERLAP: {results[i].name} | layer={LayerMask.LayerToName(results[i].gameObject.layer)}</color>");
                    HandleImpact(results[i].gameObject, closest);
                    return;
                }
            }
            else
            {
                // SphereCast reports only the nearest hit, so if that hit is the enemy itself the
                // check ends with no impact this frame.
                if (Physics.SphereCast(from, hitCheckRadius, (to - from).normalized, out RaycastHit hit,
                        dist, hitMask))
                {
                    if (hit.collider.gameObject == gameObject) return;
                    if (hit.collider.transform.IsChildOf(selfTransform)) return;

                    Debug.Log($"<color=magenta>CheckHit SPHERECAST: {hit.collider.name} | layer={LayerMask.LayerToName(hit.collider.gameObject.layer)} | point={hit.point}</color>");
                    HandleImpact(hit.collider.gameObject, hit.point);

                }
            }
        }

        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            if (restored || hasImpacted) return;
            // Runs during CharacterController.Move, so a boss contact can end the flight in the
            // same frame it happens.
            if (hit.collider.isTrigger) return;

            if (!targetLayerMask.IsSameLayer(hit.gameObject.layer))
                return;

            // Looks only on the collider's own object, unlike the GameObject overload, which also
            // searches the parents.
            if (!hit.collider.TryGetComponent<Boss.BossBrain>(out var bossBrain))
                return;

            HandleImpact(bossBrain, hit.point);
        }

        private void HandleImpact(Boss.BossBrain brain, Vector3 point)
        {
            hasImpacted = true;
            movement.Stop();

            // Example: flightDirection (1,0,0) with impactForce 5 and impactUpForce 2 gives a
            // launch velocity of (5,2,0).
            Vector3 knockDir = (flightDirection * impactForce) + (Vector3.up * impactUpForce);
            movement.SetLaunchVelocity(knockDir);

            var hitData = new HitData(
                damage: damageToTarget,
                direction: flightDirection,
                point: point
            );

            brain.TakeDamage(hitData);
            Debug.Log($"<color=magenta>HandleImpact: DAMAGE DEALT {damageToTarget} to {brain.GetType().Name}</color>");

            if (health != null)
            {
                var selfData = new HitData(
                    damage: 999 ,
                    direction: -flightDirection,
                    point: point
                );

                health.TakeDamage(selfData);
            }

            // With Update stopped, neither RestoreEnemy nor ForceRestore runs from this component
            // after a boss hit.
            enabled = false;
        }

        private void HandleImpact(GameObject other, Vector3 point)
        {
            hasImpacted = true;
            movement.Stop();

            Vector3 knockDir = (flightDirection * impactForce) + (Vector3.up * impactUpForce);
            movement.SetLaunchVelocity(knockDir);

            bool layerMatch = targetLayerMask.IsSameLayer(other.layer);
            Debug.Log($"<color=magenta>HandleImpact: other={other.name} | layer={LayerMask.LayerToName(other.layer)} | layerMatch={layerMatch} | targetLayerMask={targetLayerMask.value}</color>");

            if (layerMatch)
            {
                // Searches the parents as well, so a hit on a child collider of the boss still
                // deals damage.
                var damageable = other.GetComponentInParent<Boss.BossBrain>();
                Debug.Log($"<color=magenta>HandleImpact: damageable found = {damageable != null} (type: {damageable?.GetType()})</color>");
                if (damageable != null)
                {
                    var hitData = new HitData(
                        damage: damageToTarget,
                        direction: flightDirection,
                        point: point
                    );
                    damageable.TakeDamage(hitData);
                    Debug.Log($"<color=magenta>HandleImpact: DAMAGE DEALT {damageToTarget} to {damageable.GetType().Name}</color>");
                }

                if (health != null)
                {
                    var selfData = new HitData(
                        damage: 999,
                        direction: -flightDirection,
                        point: point
                    );

                    health.TakeDamage(selfData);
                }

                // This runs even when no BossBrain was found, so any hit on a target layer ends
                // the throw.
                enabled = false;
            }
            else
            {
                // The component stays enabled here; since hasImpacted is now true, the next Update
                // goes to the settle phase.
                if (health != null && smallDamageToEnemy > 0)
                {
                    var selfData = new HitData(
                        damage: smallDamageToEnemy,
                        direction: -flightDirection,
                        point: point
                    );
                    health.TakeDamage(selfData);

                    // A brain that reports death after the self hit stops the component at once,
                    // without the settle phase.
                    if (brain != null && brain.IsDead)
                    {
                        enabled = false;
                        return;
                    }
                }
            }
        }

        private void RestoreEnemy()
        {
            // Guards against running twice, because the settle check runs every frame.
            if (restored) return;
            restored = true;

            if (movement != null)
                movement.RestoreControl();

            if (brain != null)
            {
                // Clears the caught state before the brain component runs again.
                brain.SetCatchState(false);
                if (brain is MonoBehaviour mb)
                    mb.enabled = true;
            }

            enabled = false;
        }

        private void ForceRestore()
        {
            // Sets the same end state as RestoreEnemy, without its early return; Update calls this
            // on timeout in either phase.
            restored = true;

            if (movement != null)
                movement.RestoreControl();

            if (brain != null)
            {
                brain.SetCatchState(false);
                if (brain is MonoBehaviour mb)
                    mb.enabled = true;
            }

            enabled = false;
        }
    }
}
