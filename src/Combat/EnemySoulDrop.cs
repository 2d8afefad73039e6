/*
 * When the linked EnemyHealth raises OnDeath, a soul is spawned from SoulPool at height units
 * above this object, and the handler is unsubscribed when this object is destroyed.
 */
using UnityEngine;

namespace Combat
{
    public class EnemySoulDrop : MonoBehaviour
    {
        [SerializeField] 
        private EnemyIsYou.Enemy.EnemyHealth health;

        [SerializeField]
        private float height = 2f;

        private void Start()
        {
            health.OnDeath += OnDied;
        }

        private void OnDied()
        {
            SoulPool.Instance.SpawnAt(transform.position + Vector3.up * height);
        }

        private void OnDestroy()
        {
            if (health != null)
            {
                health.OnDeath -= OnDied;
            }
        }
    }
}
