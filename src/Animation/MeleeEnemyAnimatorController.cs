using UnityEngine;

namespace Animation
{
    /// <summary>
    /// Feeds the melee enemy's Animator. The attack state's AttackPreparationStart and Hit events
    /// land on this GameObject, so MeleeAttackController sits beside the Animator.
    /// </summary>
    public class MeleeEnemyAnimatorController : MonoBehaviour
    {
        // "speed" is also what SquadDirector sets directly while a squad marches.
        private const string SpeedParam = "speed";
        private const string StunnedParam = "stunned";
        private const string CaughtParam = "caught";
        public const string DieTrigger = "die";
        private const string HitIndexParam = "hitIndex";
        public const string HitTrigger = "hit";
        public const string AttackTrigger = "attack";

        [SerializeField] private Animator animator;

        public void SetSpeed(float speed) => animator.SetFloat(SpeedParam, speed);

        public void SetStun(bool value) => animator.SetBool(StunnedParam, value);

        public void SetCatch(bool value) => animator.SetBool(CaughtParam, value);

        public void SetDied() => animator.SetTrigger(DieTrigger);

        public void SetAttackTrigger() => animator.SetTrigger(AttackTrigger);

        /// <summary>
        /// variant picks one of the hit reactions (0 or 1).
        /// </summary>
        public void SetHitTrigger(int variant)
        {
            animator.SetInteger(HitIndexParam, variant);
            animator.SetTrigger(HitTrigger);
        }
    }
}
