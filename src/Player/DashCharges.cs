using System;
using EnemyIsYou.Scenarios;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Dash charges of the player. The count follows LevelConfigProvider.MaxDashes and one spent
    /// charge comes back every RechargeTime seconds of scaled time.
    /// </summary>
    public class DashCharges : MonoBehaviour
    {
        private int currentCharges;
        private int maxCharges;
        private float rechargeTimer;

        /// <summary>
        /// Current and maximum charge count.
        /// </summary>
        public event Action<int, int> ChargesChanged;

        /// <summary>
        /// Progress of the charge being restored, 0 to 1, raised every frame while recharging.
        /// </summary>
        public event Action<float> RecoveryProgress;

        public int CurrentCharges => currentCharges;
        public int MaxCharges => maxCharges;
        public bool HasCharges => currentCharges > 0;

        private void Awake()
        {
            maxCharges = Mathf.Max(0, LevelConfigProvider.Instance.MaxDashes);
            currentCharges = maxCharges;
            rechargeTimer = 0f;

            LevelConfigProvider.Instance.MaxDashesChanged += OnMaxDashesChanged;
        }

        private void OnDestroy()
        {
            LevelConfigProvider.Instance.MaxDashesChanged -= OnMaxDashesChanged;
        }

        public bool TryConsumeCharge()
        {
            if (currentCharges <= 0) return false;

            // A recharge already running keeps its progress.
            if (currentCharges >= maxCharges)
                rechargeTimer = 0f;

            currentCharges--;
            ChargesChanged?.Invoke(currentCharges, maxCharges);
            return true;
        }

        private void Update()
        {
            if (currentCharges >= maxCharges) return;

            float rechargeTime = LevelConfigProvider.Instance.RechargeTime;
            rechargeTimer += Time.deltaTime;

            if (rechargeTime <= 0f || rechargeTimer >= rechargeTime)
            {
                // Leftover time counts toward the next charge.
                rechargeTimer = rechargeTime > 0f ? rechargeTimer - rechargeTime : 0f;
                currentCharges++;
                if (currentCharges >= maxCharges)
                    rechargeTimer = 0f;

                ChargesChanged?.Invoke(currentCharges, maxCharges);
                return;
            }

            RecoveryProgress?.Invoke(Mathf.Clamp01(rechargeTimer / rechargeTime));
        }

        /// <summary>
        /// A raised maximum hands out the new charges at once; a lowered one clamps the count.
        /// </summary>
        private void OnMaxDashesChanged()
        {
            int newMax = Mathf.Max(0, LevelConfigProvider.Instance.MaxDashes);
            int added = newMax - maxCharges;
            maxCharges = newMax;

            if (added > 0)
                currentCharges += added;
            currentCharges = Mathf.Clamp(currentCharges, 0, maxCharges);
            if (currentCharges >= maxCharges)
                rechargeTimer = 0f;

            ChargesChanged?.Invoke(currentCharges, maxCharges);
        }
    }
}
