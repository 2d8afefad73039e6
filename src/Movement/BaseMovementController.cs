/*
 * Moves a character body in one of three modes: CharacterController mode for walking under
 * gravity, Rigidbody mode for knockback and launches, and NavMesh mode where a NavMeshAgent drives
 * the transform. Move records a velocity that Tick, called every frame by an outside caller,
 * applies; in the other modes Tick counts down a stun or turns the visual toward the agent's
 * motion. Push and SetLaunchVelocity enter Rigidbody mode and arm the stun, EndStun and
 * RestoreControl undo it, and SwitchToNavMesh/SwitchFromNavMesh bracket path following. bodyMode
 * and the enabled flags of the controller, agent and proxy collider have to change together.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Movement
{
    /// <summary>
    /// Character body with three modes.
    /// Ground/air movement uses <see cref="CharacterController"/>.
    /// Path following uses a <see cref="NavMeshAgent"/>.
    /// During physics stun the CharacterController is disabled, the collision proxy
    /// is enabled and the body moves as a Rigidbody; once the stun time has passed
    /// and the motion has settled it snaps back to CC mode.
    /// </summary>
    [RequireComponent(typeof(CharacterController), typeof(Rigidbody))]
    public class BaseMovementController : MonoBehaviour
    {
        // ── Body mode ─────────────────────────────────────────────────────────
        private enum BodyMode { CharacterController, Rigidbody, NavMesh }

        /// <summary>
        /// Added to verticalVelocity each CharacterController-mode Tick while airborne; the
        /// negative sign pulls the body down.
        /// </summary>
        [Header("Movement")]
        [SerializeField] private float gravity = -9.81f;

        [Header("References")]
        [Tooltip("Child GameObject with a Collider used during physics stun.")]
        [SerializeField] private GameObject collisionProxy;
        /// <summary>
        /// Optional child that turns toward movement; when null, Forward and RotateTowards use the
        /// root transform instead.
        /// </summary>
        [SerializeField] private Transform visual;
        [SerializeField] private CharacterController cc;
        [SerializeField] private NavMeshAgent navMeshAgent;

        [Header("Ground Check")]
        [Tooltip("Extra distance below the character's feet to check for ground during stun mode.")]
        [SerializeField] private float groundedCheckExtra = 0.05f;
        /// <summary>
        /// The default of ~0 includes every layer in the ground check.
        /// </summary>
        [SerializeField] private LayerMask groundMask = ~0;

        private Rigidbody rb;
        private Collider  hitCollider;
        /// <summary>
        /// Seconds of stun left; Tick counts it down only in Rigidbody mode while isForceSwitched
        /// is false.
        /// </summary>
        private float     stunTimer;
        /// <summary>
        /// Set by SwitchToRigidBody and cleared by Push and SetLaunchVelocity, so a direct
        /// SwitchToRigidBody call leaves Tick's stun countdown paused.
        /// </summary>
        private bool      isForceSwitched;
        
        [SerializeField] private bool isStunned;
        /// <summary>
        /// Cached copy of IsGrounded, refreshed at the start of each Tick and read by the stun
        /// check and the gizmo.
        /// </summary>
        [SerializeField] private bool isGrounded;


        /// <summary>
        /// Damping captured in Awake so SwitchToCharController can undo the 0.5 that
        /// SetLaunchVelocity sets.
        /// </summary>
        private float originalLinearDamping;

        /// <summary>
        /// Integrated fall speed in CharacterController mode; in Rigidbody mode Tick copies the
        /// Rigidbody's y velocity here so readers see one value in either mode.
        /// </summary>
        [SerializeField] private float verticalVelocity;
        private BodyMode bodyMode = BodyMode.CharacterController;
        private Vector3 moveVelocity;
        public bool IsStunned => isStunned;
        
        public Vector3 Forward => visual ? visual.forward : transform.forward;
        /// <summary>
        /// Queried live on every read: a sphere of half the controller radius, centred
        /// groundedCheckExtra below the pivot. With radius 0.5 that is a 0.25 sphere at 0.05 below
        /// the transform, ignoring triggers.
        /// </summary>
        public bool IsGrounded => Physics.CheckSphere(
            transform.position + Vector3.down * groundedCheckExtra,
            cc.radius * 0.5f,
            groundMask,
            QueryTriggerInteraction.Ignore);
        public Transform Visual => visual;
        public Vector3 Velocity
        {
            get
            {
                // The Rigidbody is kinematic in NavMesh mode, so the agent's velocity is reported
                // there; Rigidbody mode reports rb velocity and CC mode cc.velocity.
                if (bodyMode == BodyMode.NavMesh)
                {
                    return NavMeshVelocity;
                }

                if (bodyMode != BodyMode.CharacterController)
                {
                    return rb.linearVelocity;
                }

                return cc.velocity;
            }
        }
        public float VerticalVelocity => verticalVelocity;

        /// <summary>
        /// Teleports the body and clears any turn on the visual so it faces the same way as the
        /// root.
        /// </summary>
        public void ApplyPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            // The controller is off during the teleport so its own position tracking does not
            // override the new transform.
            cc.enabled = false;
            transform.SetPositionAndRotation(position, rotation);
            if (visual != null)
            {
                visual.localRotation = Quaternion.identity;
            }
            if (bodyMode == BodyMode.NavMesh)
            {
                // The agent drives the transform in NavMesh mode, so it is warped there and the
                // controller stays off.
                navMeshAgent.Warp(position);
            }
            else
            {
                // Outside NavMesh mode the controller is turned back on, whichever mode is active.
                cc.enabled = true;
            }
        }

        // ── Lifecycle ─────────────────────────────────────────────────────────
        public void SpawnReset()
        {
            // Cycles the controller's enabled state without touching mode, velocities or the stun.
            cc.enabled = false;
            cc.enabled = true;
        }


        private void Awake()
        {
            // The controller is always taken from this object, replacing any serialized reference;
            // the agent field is only filled in when left empty.
            cc = GetComponent<CharacterController>();
            rb = GetComponent<Rigidbody>();
            if (navMeshAgent == null) navMeshAgent = GetComponent<NavMeshAgent>();

            // Hit-collider must be solid during stun.
            if (collisionProxy != null)
            {
                hitCollider = collisionProxy.GetComponent<Collider>();
                if (hitCollider != null) hitCollider.enabled = false;
            }
            else
            {
                // Without an assigned proxy, a direct child named "CollisionProxy" supplies the
                // stun collider.
                var proxyTf = transform.Find("CollisionProxy");
                if (proxyTf != null)
                {
                    hitCollider = proxyTf.GetComponent<Collider>();
                    if (hitCollider != null) hitCollider.enabled = false;
                }
            }

            // Rigidbody always starts kinematic.
            rb.isKinematic   = true;
            // Starting kinematic and gravity-free lets the CharacterController own the position
            // until a stun hands it to physics.
            rb.useGravity    = false;
            rb.interpolation = RigidbodyInterpolation.None;

            // Read before anything changes damping so later restores return the authored value.
            originalLinearDamping = rb.linearDamping;
            bodyMode = BodyMode.CharacterController;
        }

        // ── Normal movement ───────────────────────────────────────────────────
        public void Move(Vector3 direction, float speed)
        {
            // Input is ignored while stunned or following a NavMesh path, so a queued velocity
            // cannot fight physics or the agent.
            if (bodyMode != BodyMode.CharacterController)
            {
                return;
            }
            
            // Stored, not applied: Tick multiplies it by dt. Direction (1,0,0) at speed 4 with dt
            // 0.02 moves 0.08 per frame, plus the vertical part.
            moveVelocity = direction * speed;
        }

        public void MoveTowards(Vector3 target, float speed)
        {
            // Normalized, so speed alone sets the pace; a target at the current position gives a
            // zero direction and no movement.
            var dir = (target - transform.position).normalized;
            Move(dir, speed);
        }

        public virtual void RotateTowards(Vector3 target, float rate)
        {
            if (bodyMode != BodyMode.CharacterController)
            {
                return;
            }

            // Flattening y keeps the character upright when the target is above or below.
            var dir = target - transform.position;
            dir.y = 0f;
            var targetRotation = Quaternion.LookRotation(dir.normalized);
            var current = visual ? visual : transform;
            // Uses Time.deltaTime rather than Tick's dt; rate 5 at 0.02 s moves 10% of the
            // remaining angle this frame.
            current.rotation = Quaternion.Slerp(current.rotation, targetRotation, rate * Time.deltaTime);
        }

        public void Stop()
        {
            // Only horizontal intent is cleared; verticalVelocity stays, so the next Tick still
            // applies gravity.
            moveVelocity = Vector3.zero;
            if (cc.enabled) cc.Move(moveVelocity);
        }

        // ── NavMesh movement ──────────────────────────────────────────────────
        public bool IsNavMeshActive => bodyMode == BodyMode.NavMesh;

        // Current NavMeshAgent velocity (world space). Zero when there is no agent.
        public Vector3 NavMeshVelocity => navMeshAgent != null ? navMeshAgent.velocity : Vector3.zero;

        // True when NavMesh mode is inactive or the agent has reached its destination.
        public bool HasReachedDestination
        {
            get
            {
                // Outside NavMesh mode there is nothing to reach, so callers waiting on this are
                // released at once.
                if (bodyMode != BodyMode.NavMesh || navMeshAgent == null) return true;
                if (navMeshAgent.pathPending) return false;
                float remaining = navMeshAgent.remainingDistance;
                // The agent reports an infinite remaining distance when it cannot yet measure the
                // path, which is treated as not arrived.
                if (float.IsInfinity(remaining)) return false;
                // SetNavDestination fixes stoppingDistance at 0.1, so arrival means within 0.1
                // units of the goal.
                return remaining <= navMeshAgent.stoppingDistance;
            }
        }

        /// <summary>
        /// Switches to NavMesh mode: disables CharacterController,
        /// enables NavMeshAgent. The body moves freely within the NavMesh.
        /// </summary>
        public void SwitchToNavMesh()
        {
            if (navMeshAgent == null) return;

            // The mode flag changes before the controller is disabled, so Move and RotateTowards
            // stop acting from here on.
            bodyMode = BodyMode.NavMesh;
            cc.enabled = false;

            // updatePosition=true  — агент синхронизирует базовый Transform каждый кадр
            // updateRotation=false — агент не вращает базовый Transform
            navMeshAgent.updatePosition       = true;
            navMeshAgent.updateRotation       = false;
            // With avoidance off the agent does not steer around other agents; autoBraking slows
            // it near the goal instead of overshooting.
            navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
            navMeshAgent.autoBraking          = true;

            // Warping to the current position first makes the agent start exactly where the body
            // stands.
            navMeshAgent.Warp(transform.position);
            navMeshAgent.enabled = true;
        }

        /// <summary>
        /// Returns from NavMesh mode to CharacterController mode.
        /// Visual reset is delegated to the Animator via UpdateMovementParams.
        /// </summary>
        public void SwitchFromNavMesh()
        {
            if (navMeshAgent == null) return;

            navMeshAgent.enabled = false;
            bodyMode = BodyMode.CharacterController;
            cc.enabled = true;
            // Clears any fall speed left from before the path so the first CharacterController
            // frame does not drop suddenly.
            verticalVelocity = 0f;
        }

        /// <summary>
        /// Sets the NavMesh destination and speed and resumes the agent.
        /// Does nothing outside NavMesh mode.
        /// </summary>
        public void SetNavDestination(Vector3 destination, float speed)
        {
            if (bodyMode != BodyMode.NavMesh || navMeshAgent == null) return;
            navMeshAgent.speed           = speed;
            navMeshAgent.stoppingDistance = 0.1f;
            // SetDestination may compute the path asynchronously, which is why
            // HasReachedDestination returns false while pathPending.
            navMeshAgent.SetDestination(destination);
            // Clears a stop left by StopNavMovement so the new path is followed.
            navMeshAgent.isStopped = false;
        }

        /// <summary>
        /// Stops NavMesh movement and clears the current path.
        /// The agent remains active (NavMesh mode) until SwitchFromNavMesh is called.
        /// </summary>
        public void StopNavMovement()
        {
            if (navMeshAgent == null) return;
            // The agent stays enabled and the mode unchanged, so HasReachedDestination then
            // depends on the cleared path.
            navMeshAgent.isStopped = true;
            navMeshAgent.ResetPath();
        }

        /// <summary>
        /// Combined shortcut: activates NavMesh mode and sets the destination.
        /// </summary>
        public void FollowNavPath(Vector3 destination, float speed)
        {
            // Each call re-runs the full switch, including the Warp to the current position.
            SwitchToNavMesh();
            SetNavDestination(destination, speed);
        }

        // ── Physics stun (pure Rigidbody) ─────────────────────────────────────
        public void Push(Vector3 force, ForceMode mode, float stunDuration,
            bool preserveVelocity = false, bool isRotate = false)
        {
            // SwitchToRigidBody pauses the countdown through isForceSwitched; the end of this
            // method re-enables it.
            SwitchToRigidBody();

            // With preserveVelocity the new force adds to the current motion instead of replacing
            // it.
            if (!preserveVelocity)
            {
                // Clear existing velocity so ForceMode.Impulse is accurate
                rb.linearVelocity  = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            // Waking the body ensures a sleeping Rigidbody responds to the force on this physics
            // step.
            rb.WakeUp();
            rb.AddForce(force, mode);
        
            if (isRotate)
            {
                // Torque is the force scaled by 0.05 in the same ForceMode: a force of (0,0,200)
                // adds a torque of (0,0,10).
                rb.AddTorque(force * 0.05f, mode);
            }
            
            isStunned       = true;
            stunTimer       = stunDuration;
            // Cleared last so the next Tick starts counting stunDuration down.
            isForceSwitched = false;
        }

        public void SwitchToRigidBody()
        {
            bodyMode = BodyMode.Rigidbody;
            // Interpolation smooths rendering while physics moves the body; SwitchToCharController
            // turns it off again.
            rb.interpolation = RigidbodyInterpolation.Interpolate;
        
            // Remove from CC mode
            cc.enabled = false;
            // The proxy collider takes over collisions while the controller, which has its own
            // capsule, is off.
            hitCollider.enabled = true;
            rb.isKinematic = false;
            rb.useGravity  = true;
            
            isForceSwitched = true;
        }

        /// <summary>
        /// Does not set bodyMode itself; EndStun sets it before calling this.
        /// </summary>
        public void SwitchToCharController()
        {
            rb.linearDamping   = originalLinearDamping;
            rb.interpolation   = RigidbodyInterpolation.None;
            isForceSwitched    = false;
            // Velocities are zeroed before turning kinematic so no leftover momentum stays stored
            // on the body.
            rb.linearVelocity  = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.isKinematic     = true;
            verticalVelocity   = 0f;
            hitCollider.enabled = false;

            // Rotations are reset to identity so any tumble from torque is wiped, together with
            // any earlier facing.
            transform.rotation = Quaternion.identity;
            if (visual != null)
            {
                visual.rotation = Quaternion.identity;
            }

            // Enabled last, after the proxy is off and the body is kinematic.
            cc.enabled = true;
        }
        public void SetLaunchVelocity(Vector3 velocity)
        {
            SwitchToRigidBody();
            // Damping of 0.5 slows the flight; SwitchToCharController restores only the linear
            // damping.
            rb.linearDamping       = 0.5f;
            rb.angularDamping      = 0.5f;
            rb.linearVelocity      = velocity;
            rb.angularVelocity     = Vector3.zero;
            rb.useGravity          = true;
            rb.WakeUp();
            isStunned              = true;
            // float.MaxValue minus a frame time rounds back to float.MaxValue, so Tick never ends
            // this stun; RestoreControl must be called.
            stunTimer              = float.MaxValue;
            isForceSwitched        = false;
        }
        /// <summary>
        /// Ends a stun at once, without waiting for the timer or the body to settle, by clearing
        /// stun state and restoring the controller.
        /// </summary>
        public void RestoreControl()
        {
            isStunned   = false;
            stunTimer   = 0f;
            rb.useGravity = true;

            SwitchToCharController();
        }
        
        /// <summary>
        /// Leaves the body kinematic with the controller and proxy off and bodyMode unchanged; in
        /// CharacterController mode Tick's cc.Move is then skipped because the controller is
        /// disabled.
        /// </summary>
        public void TurnOffAllCollisions()
        {
            rb.linearVelocity      = Vector3.zero;
            rb.angularVelocity     = Vector3.zero;
            rb.interpolation       = RigidbodyInterpolation.None;
            hitCollider.enabled    = false;
            cc.enabled             = false;
            rb.isKinematic         = true;
        }

        // ── Main tick (called externally) ─────────────────────────────────────
        public void Tick(float dt)
        {
            isGrounded  = IsGrounded;

            // In NavMesh mode the agent moves the transform; Tick only turns the visual.
            if (bodyMode == BodyMode.NavMesh)
            {
                // Поворачиваем меш к направлению движения
                if (navMeshAgent != null && navMeshAgent.enabled && navMeshAgent.hasPath)
                {
                    Vector3 moveDir = navMeshAgent.velocity;
                    // A squared speed above 0.01 means faster than 0.1 units per second, so a
                    // nearly stopped agent keeps its facing.
                    if (moveDir.sqrMagnitude > 0.01f && visual != null)
                    {
                        Vector3 targetDir = moveDir.normalized;
                        targetDir.y = 0f;
                        // Checked again after flattening because mostly vertical motion leaves too
                        // small a horizontal part to face.
                        if (targetDir.sqrMagnitude > 0.01f)
                        {
                            // A factor of 10 * dt turns 16% of the remaining angle per frame at dt
                            // 0.016.
                            visual.rotation = Quaternion.Slerp(
                                visual.rotation,
                                Quaternion.LookRotation(targetDir),
                                10f * dt
                            );
                        }
                    }
                }
                return;
            }

            if (bodyMode == BodyMode.Rigidbody)
            {
                verticalVelocity = rb.linearVelocity.y;
                
                // While isForceSwitched is set the body stays in Rigidbody mode with the timer
                // paused.
                if (isForceSwitched) return;
                stunTimer -= dt;

                // Stun ends after duration expires once motion is negligible
                if (stunTimer <= 0f && isGrounded)
                {
                    // Grounded with little spin ends the stun even if the body still slides;
                    // angular speed below about 0.32 rad/s passes.
                    if (rb.angularVelocity.sqrMagnitude < 0.1f)
                    {
                        EndStun();
                        return;
                    }
                }

                // Airborne or still spinning, the stun ends once linear speed falls below about
                // 0.32 (squared 0.1), e.g. (0.2, 0.1, 0.2) has squared speed 0.09.
                if (stunTimer <= 0f)
                {
                    if (rb.linearVelocity.sqrMagnitude < 0.1f)
                    {
                        EndStun(); 
                    }
                }
                
                return;
            }

            // CharacterController mode
            if (isGrounded) verticalVelocity = 0f;
            else            verticalVelocity += gravity * dt;

            // Example: one airborne frame at dt 0.02 adds -0.196 to verticalVelocity, moving about
            // -0.004 down plus the horizontal step.
            Vector3 finalMove = (moveVelocity + Vector3.up * verticalVelocity) * dt;
            // Skipped while the controller is disabled, e.g. after TurnOffAllCollisions.
            if (cc.enabled) cc.Move(finalMove);
        }

        /// <summary>
        /// Clears the stun state and then restores CharacterController mode through
        /// SwitchToCharController.
        /// </summary>
        private void EndStun()
        {
            bodyMode = BodyMode.CharacterController;
            moveVelocity   = Vector3.zero;
            isStunned      = false;
            stunTimer      = 0f;

            SwitchToCharController();
        }

        // ── Debug ─────────────────────────────────────────────────────────────
        private void OnDrawGizmos()
        {
            // Draws the same sphere IsGrounded tests, green or red by the value cached at the last
            // Tick.
            if (cc == null) return;
            var center = transform.position + Vector3.down * groundedCheckExtra;
            Gizmos.color = isGrounded ? Color.green : Color.red;
            Gizmos.DrawWireSphere(center, cc.radius * 0.5f);
        }
    }
}
