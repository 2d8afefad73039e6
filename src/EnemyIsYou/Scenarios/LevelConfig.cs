/*
 * Inspector-editable asset exposing read-only per-level settings: maximum dashes, recharge time,
 * and flags enabling attack, dash, catch and HP spending.
 */
using UnityEngine;

namespace EnemyIsYou.Scenarios
{
    [CreateAssetMenu(menuName = "EnemyIsYou/Level Config", fileName = "LevelConfig")]
    public class LevelConfig : ScriptableObject
    {
        [SerializeField] private int maxDashes = 1;
        [SerializeField] private float rechargeTime = 2.0f;

        /// <summary>
        /// All four flags default to true, so a new asset restricts nothing until edited.
        /// </summary>
        [SerializeField] private bool canUseAttack = true;
        [SerializeField] private bool canUseDash = true;
        [SerializeField] private bool canUseCatch = true;
        [SerializeField] private bool canSpendHP = true;

        public int MaxDashes => maxDashes;
        public float RechargeTime => rechargeTime;
        public bool CanUseAttack => canUseAttack;
        public bool CanUseDash => canUseDash;
        public bool CanUseCatch => canUseCatch;
        public bool CanSpendHP => canSpendHP;
    }
}
