using UnityEngine;

namespace Animation
{
    /// <summary>
    /// Feeds the ranged enemy's Animator. The attack state's Throw event lands on this GameObject,
    /// so RangedEnemyAttackController sits beside the Animator.
    /// </summary>
    public class RangedEnemyAnimatorController : MonoBehaviour
    {
        // "speed" is also what SquadDirector sets directly while a squad marches.
        private const string SpeedParam = "speed";
        private const string StunnedParam = "stunned";
        private const string CaughtParam = "caught";
        private const string DieTrigger = "die";
        public const string HitTrigger = "hit";
        public const string AttackTrigger = "attack";

        [SerializeField] private Animator animator;

        public void SetSpeed(float speed) => animator.SetFloat(SpeedParam, speed);

        public void SetStunned(bool value) => animator.SetBool(StunnedParam, value);

        public void SetCatch(bool value) => animator.SetBool(CaughtParam, value);

        public void SetDied() => animator.SetTrigger(DieTrigger);

        public void SetAttackTrigger() => animator.SetTrigger(AttackTrigger);

        public void SetHitTrigger() => animator.SetTrigger(HitTrigger);
    }
}
