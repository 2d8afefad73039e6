/*
 * Keeps a reusable pool of soul projectiles that fly from a given point to the player. SpawnAt
 * takes one from the pool, gives it the pool's Release as its way back, and launches it. The
 * projectile calls that Release itself when it reaches its target, which deactivates it for reuse.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace Combat
{
    public class SoulPool : MonoBehaviour
    {
        public static SoulPool Instance { get; private set; }

        [Header("Setup")]
        [SerializeField] private SoulProjectile prefab;
        [SerializeField] private Transform player;
        [SerializeField]
        private int defaultCapacity = 5;
        /// <summary>
        /// Once the pool already holds maxSize idle souls, further released souls are destroyed
        /// instead of kept.
        /// </summary>
        [SerializeField]
        private int maxSize = 15;
        private ObjectPool<SoulProjectile> pool;

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            // Getting a soul activates it and releasing it deactivates it. Collection checks are
            // off, so the pool does not detect a soul released twice.
            pool = new ObjectPool<SoulProjectile>(
                createFunc: () => Instantiate(prefab),
                actionOnGet: obj => obj.gameObject.SetActive(true),
                actionOnRelease: obj => obj.gameObject.SetActive(false),
                actionOnDestroy: obj => Destroy(obj.gameObject),
                collectionCheck: false,
                defaultCapacity: defaultCapacity,
                maxSize: maxSize);
        }

        public void SetPlayer(Transform player) => this.player = player;

        /// <summary>
        /// Launches a pooled soul from the position at the player; the soul returns itself to the
        /// pool on arrival.
        /// </summary>
        public void SpawnAt(Vector3 position)
        {
            SoulProjectile soul = pool.Get();
            soul.SetPool(pool.Release);
            soul.Launch(position, player);
        }

        private void OnDestroy()
        {
            // Only the registered instance built a pool; a duplicate destroyed in Awake never
            // created one.
            if (Instance == this)
            {
                pool.Clear();
                pool.Dispose();
                Instance = null;
            }
        }
    }
}
