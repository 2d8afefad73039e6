/*
 * Holds the current level's ability settings in a single instance that is created on first access.
 * Initialize copies a LevelConfig into the properties. MaxDashes, RechargeTime, CanUseDash and
 * CanSpendHP raise their change event only when the value differs, while CanUseAttack and
 * CanUseCatch have no events. The constructor sets defaults through the backing fields, so
 * creation raises no events.
 */
using System;

namespace EnemyIsYou.Scenarios
{
    public class LevelConfigProvider
    {
        private static LevelConfigProvider _instance;
        public static LevelConfigProvider Instance => _instance ?? (_instance = new LevelConfigProvider());

        private int _maxDashes;
        private float _rechargeTime;
        private bool _canUseDash;
        private bool _canSpendHP;

        public event Action MaxDashesChanged;
        public event Action RechargeTimeChanged;
        public event Action CanUseDashChanged;
        public event Action CanSpendHPChanged;

        public int MaxDashes
        {
            get => _maxDashes;
            set
            {
                // Equal values return early, so reassigning the same number raises no event.
                if (_maxDashes == value)
                    return;
                _maxDashes = value;
                MaxDashesChanged?.Invoke();
            }
        }

        public float RechargeTime
        {
            get => _rechargeTime;
            set
            {
                if (_rechargeTime == value)
                    return;
                _rechargeTime = value;
                RechargeTimeChanged?.Invoke();
            }
        }

        /// <summary>
        /// These two have no change events; readers must poll them.
        /// </summary>
        public bool CanUseAttack { get; set; }
        public bool CanUseCatch { get; set; }

        public bool CanUseDash
        {
            get => _canUseDash;
            set
            {
                if (_canUseDash == value)
                    return;
                _canUseDash = value;
                CanUseDashChanged?.Invoke();
            }
        }

        public bool CanSpendHP
        {
            get => _canSpendHP;
            set
            {
                if (_canSpendHP == value)
                    return;
                _canSpendHP = value;
                CanSpendHPChanged?.Invoke();
            }
        }

        private LevelConfigProvider()
        {
            SetDefaults();
        }

        public void Initialize(LevelConfig config)
        {
            // Setters raise events one by one in this order, so a listener running mid-call may
            // still see later fields holding their old values.
            MaxDashes = config.MaxDashes;
            RechargeTime = config.RechargeTime;
            CanUseAttack = config.CanUseAttack;
            CanUseDash = config.CanUseDash;
            CanUseCatch = config.CanUseCatch;
            CanSpendHP = config.CanSpendHP;
        }

        private void SetDefaults()
        {
            // Defaults bypass the setters and raise no events. A later Initialize with matching
            // values, such as MaxDashes 1, also raises none.
            _maxDashes = 1;
            _rechargeTime = 2f;
            CanUseAttack = false;
            _canUseDash = false;
            CanUseCatch = false;
            _canSpendHP = false;
        }
    }
}
