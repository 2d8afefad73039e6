using UnityEngine;

namespace Animation
{
    /// <summary>
    /// Feeds the player's Animator. The attack state's Throw event lands on this GameObject, so
    /// PlayerAttackController sits beside the Animator.
    /// </summary>
    public class PlayerAnimatorController : MonoBehaviour
    {
        private const string SpeedParam = "speed";
        private const string XParam = "x";
        private const string ZParam = "z";
        private const string DashingParam = "dashing";
        private const string DeadParam = "dead";
        public const string AttackTrigger = "attack";

        [SerializeField] private Animator animator;

        /// <summary>
        /// localVelocity is the move direction in the visual's space: x strafes, z goes forward.
        /// </summary>
        public void UpdateMovementParams(float speed, Vector3 localVelocity)
        {
            animator.SetFloat(SpeedParam, speed);
            animator.SetFloat(XParam, localVelocity.x);
            animator.SetFloat(ZParam, localVelocity.z);
        }

        public void SetAttackTrigger() => animator.SetTrigger(AttackTrigger);

        public void SetDashing(bool value) => animator.SetBool(DashingParam, value);

        public void SetDead() => animator.SetBool(DeadParam, true);
    }
}
