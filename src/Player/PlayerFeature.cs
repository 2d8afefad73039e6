/*
 * Central player object: a single static Instance that wires damage into Health and Health into
 * the HUD and animator. Awake connects damage and death handling; Initialize, called with save
 * data once the UI exists, loads saved health and binds HUD elements to health, dash charges and
 * the level's toggles. Movement calls pass through to BaseMovementController, and Update drives
 * its Tick only during NavMesh path following. OnDestroy undoes the subscriptions.
 */
using System;
using EnemyIsYou.Save;
using EnemyIsYou.Scenarios;
using Movement;
using UI;
using Animation;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    public class PlayerFeature : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] PlayerBrain brain;
        [SerializeField] BaseMovementController movement;
        [SerializeField] PlayerDamageReceiver damageReceiver;
        
        [Header("Health")]
        [SerializeField] Health health;
        
        [Header("Abilities")]
        [SerializeField] PlayerAttackController attack;
        [SerializeField] CatchAbility catchAbility;
        [SerializeField] PlayerAnimatorController animator;
        [SerializeField] DashCharges dashCharges;
        
        private CharacterHUD hud;

        public bool FromPrevScenario;
        
        public static PlayerFeature Instance { get; private set; }
        
        public BaseMovementController Movement => movement;
        public PlayerBrain Brain => brain;
        public Health Health => health;
        public DashCharges DashCharges => dashCharges;

        public event Action<float> HealthChanged;
        public event Action PlayerDied;

        private void Awake()
        {
            // A second copy destroys its own GameObject and returns before subscribing, so only
            // the first instance reacts to damage.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            
            // Health starts at its maximum before any save data is applied.
            health.Reset();
            damageReceiver.OnDamageTaken += OnDamageTaken;
            health.Changed += OnHealthChanged;
            health.Dead += OnPlayerDead;
        }

        public void Initialize(SaveData saveData)
        {
            hud = UIManager.Instance.GetScreen<CharacterHUD>(GameScreenType.GameplayHUD);
        
            // A saved value of 0 or less leaves health as reset in Awake.
            if (saveData.MaxHealth > 0)
            {
                // The saved value becomes current health against a fixed maximum of 3000; saved
                // 1500 shows as 0.5. Init raises no event, so the HUD is set explicitly below.
                health.Init(saveData.MaxHealth, 3000);
            }
        
            // Without a HUD screen no HUD bindings or level-toggle subscriptions are made, and
            // OnDestroy skips unbinding them.
            if (hud != null)
            {
                var levelConfigProvider = LevelConfigProvider.Instance;
                
                hud.SetDashCharges(dashCharges.CurrentCharges, dashCharges.MaxCharges);

                if (levelConfigProvider.CanSpendHP)
                {
                    hud.ShowHealthBarWithExpand(health.Normalized);
                }
                else
                {
                    hud.HideHealthBar(instant: true);
                }

                if (levelConfigProvider.CanUseDash)
                {
                    hud.ShowDashIndicator(instant: true);
                    hud.SetDashCharges(dashCharges.CurrentCharges, dashCharges.MaxCharges);
                }
                else
                {
                    hud.HideDashIndicator(instant: true);
                }
                
                // These bindings keep the HUD updated from then on; OnDestroy removes them.
                health.Changed += hud.SetHealth;
                dashCharges.ChargesChanged += hud.SetDashCharges;
                dashCharges.RecoveryProgress += hud.SetDashRecovery;
                
                levelConfigProvider.CanSpendHPChanged += OnCanSpendHPChanged;
                levelConfigProvider.CanUseDashChanged += OnCanUseDashChanged;
            }
        }
        
        /// <summary>
        /// Damage reaches Health only through this handler, so its ignore-when-dead and clamp rules
        /// apply to every hit.
        /// </summary>
        private void OnDamageTaken(HitData hit)
        {
            health.ApplyDamage(hit.Damage);
        }

        /// <summary>
        /// Runs on every health change, including heals from FullHeal.
        /// </summary>
        private void OnHealthChanged(float normalized)
        {
            if (hud != null)
            {
                hud.SetHealth(normalized);
            }
            HealthChanged?.Invoke(normalized);
        }

        private void OnPlayerDead()
        {
            // The death animation starts before PlayerDied listeners run.
            animator.SetDead();
            PlayerDied?.Invoke();
        }

        private void OnCanSpendHPChanged()
        {
            if (hud == null) return;
            
            if (LevelConfigProvider.Instance.CanSpendHP)
            {
                hud.ShowHealthBarWithExpand(health.Normalized);
            }
            else
            {
                hud.HideHealthBar(instant: true);
            }
        }

        private void OnCanUseDashChanged()
        {
            if (hud == null) return;
            
            if (LevelConfigProvider.Instance.CanUseDash)
            {
                hud.ShowDashIndicator(instant: true);
                hud.SetDashCharges(dashCharges.CurrentCharges, dashCharges.MaxCharges);
            }
            else
            {
                hud.HideDashIndicator(instant: true);
            }
        }

        public void DisableBrain() => brain.Deactivate();

        public void EnableBrain() => brain.Activate();

        /// <summary>
        /// Unlike MoveInDirection, this also updates the animator, using the facing reported by
        /// movement.Forward.
        /// </summary>
        public void MoveTo(Vector3 position, float speed)
        { 
            movement.MoveTowards(position, speed);
            animator.UpdateMovementParams(speed, movement.Forward);
        }

        public void MoveInDirection(Vector3 direction, float speed) =>
            movement.Move(direction, speed);

        public void StopMovement() => movement.Stop();

        #region NavMesh API

        public void MoveToNavDestination(Vector3 destination, float speed)
        {
            movement.FollowNavPath(destination, speed);
        }

        public void StopNavMovement()
        {
            movement.StopNavMovement();
        }

        public void SwitchFromNavMesh()
        {
            movement.SwitchFromNavMesh();
            // Zeroed parameters drop the animator back to idle after the path ends.
            animator.UpdateMovementParams(0f, Vector3.zero);
        }

        public bool HasReachedDestination => movement.HasReachedDestination;

        private void Update()
        {
            // Tick is driven here only in NavMesh mode; other modes need it from another caller.
            if (!movement.IsNavMeshActive) return;

            movement.Tick(Time.deltaTime);

            Vector3 velocity = movement.NavMeshVelocity;
            Transform visual = movement.Visual;
            // Velocity is turned into the visual's local space; moving along world +X while the
            // visual faces +X gives (0, 0, speed).
            Vector3 localVelocity = visual != null
                ? visual.InverseTransformDirection(velocity)
                : velocity;

            animator.UpdateMovementParams(velocity.magnitude, localVelocity);
        }

        #endregion

        /// <summary>
        /// Uses Push's defaults: existing velocity cleared and no torque.
        /// </summary>
        public void Push(Vector3 force, ForceMode mode, float stunDuration) =>
            movement.Push(force, mode, stunDuration);

        private void OnDestroy()
        {
            // Unsubscribing also runs on destroyed duplicates; removing a handler that was never
            // added has no effect.
            if (damageReceiver != null) damageReceiver.OnDamageTaken -= OnDamageTaken;
            if (health != null)
            {
                health.Changed -= OnHealthChanged;
                health.Dead -= OnPlayerDead;
            }
            if (hud != null)
            {
                health.Changed -= hud.SetHealth;
                dashCharges.ChargesChanged -= hud.SetDashCharges;
                dashCharges.RecoveryProgress -= hud.SetDashRecovery;
                
                var levelConfigProvider = LevelConfigProvider.Instance;
                levelConfigProvider.CanSpendHPChanged -= OnCanSpendHPChanged;
                levelConfigProvider.CanUseDashChanged -= OnCanUseDashChanged;
            }
            // Only the live instance clears the static, so a destroyed duplicate leaves the real
            // one registered.
            if (Instance == this) Instance = null;
        }

        internal void FullHeal()
        {
            // Raises Changed only when health was below maximum.
            health.Reset();
        }
    }
}
