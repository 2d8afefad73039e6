using UnityEngine;

namespace Animation
{
    /// <summary>
    /// Feeds the boss's Animator; BossBrain turns this transform as the boss's visual. The single
    /// shot's OnSingleShotFrame and the reload's OnReloadDone events land on this GameObject, so
    /// BossAttackController sits beside the Animator.
    /// </summary>
    public class BossAnimatorController : MonoBehaviour
    {
        // States BossAttackController waits for after each attack.
        public const string IdleState = "idle";
        public const string IdleArmedState = "idle_armed 0";

        private const string SpeedParam = "speed";
        private const string XParam = "x";
        private const string ZParam = "z";
        private const string DistanceParam = "distance";
        private const string ArmedParam = "isArmed";
        public const string BurstShotTrigger = "burstShot";
        public const string SingleShotTrigger = "singleShot";
        public const string AutoShotTrigger = "autoShot";
        public const string ReloadTrigger = "reload";
        public const string JumpTrigger = "jump";
        public const string HitTrigger = "hit";
        public const string DieTrigger = "die";

        [SerializeField] private Animator animator;

        public void SetSpeed(float speed) => animator.SetFloat(SpeedParam, speed);

        /// <summary>
        /// Movement direction in the visual's local space.
        /// </summary>
        public void SetXZ(float x, float z)
        {
            animator.SetFloat(XParam, x);
            animator.SetFloat(ZParam, z);
        }

        public void SetDistance(float distance) => animator.SetFloat(DistanceParam, distance);

        public void SetIsArmed(bool value) => animator.SetBool(ArmedParam, value);

        /// <summary>
        /// Playback speed of the whole Animator, e.g. a faster reload in later phases.
        /// </summary>
        public void SetAnimatorSpeed(float speed) => animator.speed = speed;

        public void TriggerBurstShot() => animator.SetTrigger(BurstShotTrigger);

        public void TriggerSingleShot() => animator.SetTrigger(SingleShotTrigger);

        public void TriggerAutoShot() => animator.SetTrigger(AutoShotTrigger);

        public void TriggerReload() => animator.SetTrigger(ReloadTrigger);

        public void TriggerJump() => animator.SetTrigger(JumpTrigger);

        public void SetHitTrigger() => animator.SetTrigger(HitTrigger);

        public void TriggerDie() => animator.SetTrigger(DieTrigger);

        public bool IsInTransition() => animator.IsInTransition(0);

        public bool IsInState(string stateName) => animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
    }
}
