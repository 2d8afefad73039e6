/*
 * Keeps one shared pool of impact effects built from the prefab. Objects are switched on when
 * taken from the pool and off when returned. Spawn takes an effect, gives it the pool, and plays
 * it pointing against the given direction.
 */
using UnityEngine;
using UnityEngine.Pool;

namespace Combat
{
    public class ImpactPool : MonoBehaviour
    {
        public static ImpactPool Instance { get; private set; }

        [Header("Setup")]
        [SerializeField] private ImpactEffect prefab;

        private IObjectPool<ImpactEffect> pool;

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            // With collectionCheck off, releasing the same effect twice goes undetected. At most
            // 20 inactive effects are kept; any released beyond that are destroyed.
            pool = new ObjectPool<ImpactEffect>(
                createFunc: () => Instantiate(prefab),
                actionOnGet: obj => obj.gameObject.SetActive(true),
                actionOnRelease: obj => obj.gameObject.SetActive(false),
                actionOnDestroy: obj => Destroy(obj.gameObject),
                collectionCheck: false,
                defaultCapacity: 10,
                maxSize: 20);
        }

        /// <summary>
        /// This is static but reads Instance, so it needs an ImpactPool whose Awake has already
        /// run.
        /// </summary>
        public static void Spawn(Vector3 position, Vector3 direction)
        {
            var spawnDir = direction * -1f;
            var effect = Instance.pool.Get();
            effect.SetPool(Instance.pool);
            effect.Play(position, spawnDir);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
