/*
 * Turns input into player movement, dashing, aiming, attacks and hit reactions on a movement
 * controller. Activate subscribes to damage events and registers this object as the player action
 * callback target; Deactivate undoes both. The input callbacks either store a snapshot (move,
 * look, dash press) or act at once (attack, catch), and each is gated by a LevelConfigProvider
 * flag that the scenario scripts turn on. Update reads the snapshot every frame. It starts a dash
 * if a charge can be consumed, runs an eased dash, or else aims at the cursor and walks. It calls
 * movement.Tick in every branch. Hits are ignored during a dash, and dash collisions push other
 * movement controllers.
 */
using Assets._EnemyIsYou.Scripts.Inputs;
using Combat;
using Player;
using Animation;
using EnemyIsYou.Scenarios;
using UnityEngine.Animations;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Movement
{
    public class PlayerBrain : MonoBehaviour, InputSystem_Actions.IPlayerActions
    {
        /// <summary>
        /// Contacts where the dash moves downward more steeply than this are skipped. For example,
        /// moveDirection.y = -0.5 is ignored, while -0.2 still pushes.
        /// </summary>
        private const float MinMoveDirectionY = -0.3f;

        [Header("References")]
        [SerializeField] private BaseMovementController movement;
        [SerializeField] private PlayerDamageReceiver damageReceiver;
        [SerializeField] private PlayerAttackController attackController;
        [SerializeField] private PlayerAnimatorController animController;
        [SerializeField] private Transform visual;
        /// <summary>
        /// Checked and consumed in Update before a dash can start.
        /// </summary>
        [SerializeField] private DashCharges dashCharges;

        [Header("Movement")]
        [SerializeField] private float moveSpeed = 5f;

        [Header("Dash")]
        [SerializeField] private float dashSpeed = 20f;
        /// <summary>
        /// Seconds a dash lasts; over this time the speed eases from dashSpeed down to zero.
        /// </summary>
        [SerializeField] private float dashDuration = 0.25f;

        [Header("Look")]
        [SerializeField] private Camera cam;

        [Header("Hit Reaction")]
        [SerializeField] private float knockbackForce = 5f;
        [SerializeField] private float knockbackUpward = 2f;
        /// <summary>
        /// Stun seconds passed to Push on every hit.
        /// </summary>
        [SerializeField] private float stunDuration = 0.15f;

        [Header("Catch Ability")]
        [SerializeField] private CatchAbility catchAbility;

        [Header("Look Highlight")]
        [SerializeField] private PlayerLookHighlight lookHighlight;

        [Header("Dash hit")]
        [SerializeField] private float dashHitStun = 0.2f;
        /// <summary>
        /// Scales the horizontal dash direction when it pushes a hit object.
        /// </summary>
        [SerializeField] private float pushPower;
        [SerializeField] private LayerMask objectsMask;

        public TurretGate turretGate;

        [field: SerializeField]
        public GameObject TurretTarget { get; private set; }

        public GameObject Staff;
        /// <summary>
        /// Turned on when a dash starts and off when it ends.
        /// </summary>
        public GameObject[] Trails;

        // Input snapshot
        private Vector2 moveInput;
        private Vector2 lookInput;
        /// <summary>
        /// Set by OnJump and cleared at the end of the dash check in every Update, so a press is
        /// handled at most once.
        /// </summary>
        private bool dashPressed;

        // Dash state
        private bool isDashing;
        private float dashTimer;
        private Vector3 dashDirection;

        private InputSystem_Actions.PlayerActions actions;
        /// <summary>
        /// Guards Update and the RemoveCallbacks call in Deactivate, because actions is only
        /// assigned in Activate.
        /// </summary>
        private bool isInitialized;

        #region Initialize

        /// <summary>
        /// The camera is looked up and handed to the attack, highlight and catch components only
        /// when none is assigned. Setting enabled last turns Update on.
        /// </summary>
        public void Activate()
        {
            if (cam == null)
            {
                cam = Camera.main;

                attackController.SetCamera(cam);
                lookHighlight.SetCamera(cam);
                catchAbility.SetCam(cam);
            }


            damageReceiver.OnDamageTaken += OnHit;

            actions = InputManager.Instance.Actions.Player;

            actions.AddCallbacks(this);

            turretGate.Activate();

            isInitialized = true;

            this.enabled = true;
        }

        /// <summary>
        /// This mirrors Activate. Setting enabled to false stops Update.
        /// </summary>
        public void Deactivate()
        {
            lookHighlight.Clear();

            damageReceiver.OnDamageTaken -= OnHit;

            if (isInitialized)
                actions.RemoveCallbacks(this);

            turretGate.Deactivate();

            this.enabled = false;
        }

        #endregion

        #region Hits

        /// <summary>
        /// Returning while dashing makes the player immune to knockback during a dash. Knockback is
        /// the hit's direction times its own force. For example, Direction (1,0,0) with
        /// KnockbackForce 4 gives a velocity change of (4,0,0) and a stun of stunDuration.
        /// </summary>
        private void OnHit(HitData hit)
        {
            if (isDashing) return;

            Vector3 knockback = hit.Direction * hit.KnockbackForce;

            movement.Push(knockback, ForceMode.VelocityChange,
                stunDuration, preserveVelocity: true); // preserveVelocity: false — если нужно гасить инерцию
        }

        #endregion

        #region Input Callbacks

        /// <summary>
        /// Cancel resets the value to zero, so releasing the stick or keys stops walking.
        /// </summary>
        public void OnMove(InputAction.CallbackContext ctx)
        {
            if (ctx.performed) moveInput = ctx.ReadValue<Vector2>();
            else if (ctx.canceled) moveInput = Vector2.zero;
        }

        public void OnJump(InputAction.CallbackContext ctx)
        {
            // The press only counts once CanUseDash is set; a cancel sets the flag back to false.
            dashPressed = ctx.performed && LevelConfigProvider.Instance.CanUseDash;
        }

        public void OnAttack(InputAction.CallbackContext ctx)
        {
            if (ctx.performed && LevelConfigProvider.Instance.CanUseAttack)
            {
                // The attack animation fires only when the controller accepts the attack.
                if (attackController.TryAttack())
                    animController.SetAttackTrigger();
            }
        }

        public void OnLook(InputAction.CallbackContext ctx)
        {
            if (ctx.performed && LevelConfigProvider.Instance.CanUseAttack)
            {
                lookInput = ctx.ReadValue<Vector2>();
                lookHighlight.ProcessLook();
            }
        }

        /// <summary>
        /// Catch is hold-and-release: started begins sucking and canceled releases. Both are
        /// skipped while CanUseCatch is false.
        /// </summary>
        public void OnAltAttack(InputAction.CallbackContext context)
        {
            if (!LevelConfigProvider.Instance.CanUseCatch)
                return;

            if (context.started)
                catchAbility.TryStart();
            else if (context.canceled)
                catchAbility.TryRelease();
        }
        /// <summary>
        /// These handlers are empty but are required by the IPlayerActions interface.
        /// </summary>
        public void OnInteract(InputAction.CallbackContext ctx) { }
        public void OnCrouch(InputAction.CallbackContext ctx) { }
        public void OnPrevious(InputAction.CallbackContext ctx) { }
        public void OnNext(InputAction.CallbackContext ctx) { }
        public void OnSprint(InputAction.CallbackContext ctx) { }

        #endregion

        #region Update

        private void Update()
        {
            if (!isInitialized) return;

            float dt = Time.deltaTime;

            // Начало дэша (инпут) — проверяем только если есть заряды
            if (dashPressed && !isDashing && dashCharges.HasCharges && !movement.IsStunned && dashCharges.TryConsumeCharge())
            {
                StartDash();
                animController.SetDashing(true);
            }
            dashPressed = false;

            // While dashing, UpdateDash sets the move and Tick applies it. The return skips aiming
            // and the walk animation.
            if (isDashing)
            {
                UpdateDash();

                movement.Tick(dt);
                return;
            }

            // While stunned or sucking, aim and move input are ignored, but Tick still runs so
            // that pushes and knockback play out.
            if (!movement.IsStunned && !catchAbility.IsSucking)
            {
                UpdateAim(); // поворот к курсору

                Vector2 input = moveInput;
                Vector3 move = new(input.x, 0, input.y);

                movement.Move(move, moveSpeed);

                // This converts the input direction into the visual's local space for the
                // animator. If the visual faces +X, input (0,0,1) becomes (-1,0,0), so the
                // animator sees a strafe to the left.
                Vector3 localVelocity = visual.InverseTransformDirection(move);

                movement.Tick(dt);

                // Animation
                animController.UpdateMovementParams(movement.Velocity.magnitude, localVelocity);
            }
            else
            {
                movement.Tick(dt);
            }
        }

        // Поворот персонажа к точке под курсором на плоскости персонажа
        private void UpdateAim()
        {
            if (cam == null || movement == null) return;

            // Reads Pointer first, then Mouse, and falls back to the screen origin.
            Vector2 mousePos = Pointer.current != null
                ? Pointer.current.position.ReadValue()
                : Mouse.current != null
                    ? Mouse.current.position.ReadValue()
                    : Vector2.zero;

            Ray ray = cam.ScreenPointToRay(mousePos);

            float playerY = transform.position.y;

            // Проекция луча на горизонтальную плоскость на уровне персонажа
            if (Mathf.Abs(ray.direction.y) < 0.00001f) return;

            // Solves origin.y + direction.y * t = playerY. For example, a camera at y 10 with
            // direction.y -0.5 and the player at y 0 gives t = 20. A negative t means the plane is
            // behind the camera.
            float t = (playerY - ray.origin.y) / ray.direction.y;
            if (t < 0) return;

            Vector3 aimPoint = ray.origin + ray.direction * t;

            // Поворот через движение — сохраняет Y (не конфликтует с контроллером)
            movement.RotateTowards(aimPoint, 20f);
        }

        #endregion

        #region Dash

        private void StartDash()
        {
            // Направление — куда смотрит персонаж (или куда идёт, если есть ввод)
            Vector3 dir = moveInput.sqrMagnitude > 0.01f
                ? new Vector3(moveInput.x, 0, moveInput.y).normalized
                : visual.forward;

            dashDirection = dir;
            isDashing = true;
            dashTimer = 0f;

            for(int i = 0; i < Trails.Length; i++)
                Trails[i].SetActive(true);
        }

        private void UpdateDash()
        {
            dashTimer += Time.deltaTime;

            // The speed follows smoothstep, 3t² − 2t³. With dashSpeed 20 and dashDuration 0.25, at
            // 0.0625 s t is 0.25, eased 0.156, so the speed is about 16.9. At t 0.5 the speed is
            // 10.
            float t = Mathf.Clamp01(dashTimer / dashDuration);

            // SmoothStep — плавное замедление скорости дэша
            float t2 = t * t;
            float easedT = t2 * (3f - 2f * t);

            float currentSpeed = Mathf.Lerp(dashSpeed, 0f, easedT);

            movement.Move(dashDirection, currentSpeed);

            // The final frame still moves at the eased speed before the dash ends and the trails
            // turn off.
            if (dashTimer >= dashDuration)
            {
                isDashing = false;
                animController.SetDashing(false);

                for (int i = 0; i < Trails.Length; i++)
                    Trails[i].SetActive(false);
            }
        }

        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            // The local movement here is the hit object's controller, not this player's. Only
            // objects on objectsMask that have a controller and no BossBrain are pushed, and only
            // during a dash.
            if (isDashing
                && objectsMask.IsSameLayer(hit.gameObject.layer)
                && hit.gameObject.TryGetComponent(out BaseMovementController movement)
                && !hit.gameObject.TryGetComponent<Boss.BossBrain>(out _))
            {

                if (hit.moveDirection.y < MinMoveDirectionY)
                {
                    return;
                }

                // Only the horizontal part of the dash contact direction is used, so pushed
                // objects are not lifted or pressed down.
                var dir = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);

                movement.Push(dir * pushPower, ForceMode.VelocityChange,
                    preserveVelocity: true, stunDuration: dashHitStun); 
                
            }
        }

        #endregion
    }
}
