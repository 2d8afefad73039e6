/*
 * Creates enemies from prefabs chosen by EnemyType. It can spawn one enemy at the spawner's own
 * position or a group at positions computed by SpawnFormation. Each new enemy gets SpawnReset. If
 * it has an EnemyHealth, it is registered with LevelProgressTracker. If it has an IEnemy brain, it
 * is aimed at the stored player transform. The lookup table is built in Awake, so spawning depends
 * on Awake having run.
 */
using Combat;
using EnemyIsYou.Enemy;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Enemy
{
    public class CharacterSpawner : MonoBehaviour
    {
        [SerializeField] private Transform player;
        [SerializeField] private EnemyPrefabEntry[] enemyPrefabs;
        /// <summary>
        /// One inspector row mapping an enemy type to the movement-controller prefab that is
        /// instantiated for it.
        /// </summary>
        [Serializable]
        private struct EnemyPrefabEntry
        {
            public EnemyType type;
            public Movement.BaseMovementController prefab;
        }

        private Dictionary<EnemyType, Movement.BaseMovementController> prefabMap;

        private void Awake()
        {
            prefabMap = new Dictionary<EnemyType, Movement.BaseMovementController>(enemyPrefabs.Length);
            for (int i = 0; i < enemyPrefabs.Length; i++)
            {
                var entry = enemyPrefabs[i];
                // For duplicate types, the first entry in the array wins and later ones are
                // ignored.
                if (!prefabMap.ContainsKey(entry.type))
                    prefabMap[entry.type] = entry.prefab;
            }
        }

        /// <summary>
        /// Only enemies spawned after this call target the new transform; enemies already spawned
        /// keep the one they were given.
        /// </summary>
        public void SetPlayer(Transform player) => this.player = player;
        public Transform PlayerTarget => player;

        public void Spawn(EnemyType type)
        {
            // An unmapped type throws ArgumentException without a message.
            if (!prefabMap.TryGetValue(type, out var prefab))
                throw new ArgumentException();

            Vector3 pos = transform.position;
            // Height is forced to 1 whatever the spawner's own height is.
            pos.y = 1f;

            Movement.BaseMovementController spawned = Instantiate(prefab, pos, Quaternion.identity);
            spawned.SpawnReset();

            // зарегистрировать в ProgressTracker если враг с хп
            if (spawned.TryGetComponent<EnemyIsYou.Enemy.EnemyHealth>(out var health))
                LevelProgressTracker.Instance.RegisterEnemy(health);

            // выставить цель для мозга
            if (spawned.TryGetComponent<IEnemy>(out var brain))
                brain.SetPlayerTarget(player);
        }

        /// <summary>
        /// Returns the spawned controllers in the same order as the enemies array.
        /// </summary>
        public List<Movement.BaseMovementController> SpawnInFormation(
            EnemyType[] enemies,
            FormationType formation,
            Vector3 center,
            float size)
        {
            Vector3[] positions = SpawnFormation.GetPositions(formation, enemies.Length, center, size);
            var spawned = new List<Movement.BaseMovementController>(enemies.Length);

            for (int i = 0; i < enemies.Length; i++)
            {
                // Unlike Spawn, an unmapped type here throws KeyNotFoundException from the
                // dictionary indexer.
                var prefab = prefabMap[enemies[i]];
                // If the formation yields fewer positions than enemies, the extra enemies spawn at
                // the center.
                Vector3 pos = i < positions.Length ? positions[i] : center;
                pos.y = 1f;

                Movement.BaseMovementController instance =
                    Instantiate(prefab, pos, Quaternion.identity);
                instance.SpawnReset();
                spawned.Add(instance);

                if (instance.TryGetComponent<EnemyIsYou.Enemy.EnemyHealth>(out var health))
                    LevelProgressTracker.Instance.RegisterEnemy(health);

                if (instance.TryGetComponent<IEnemy>(out var brain))
                    brain.SetPlayerTarget(player);
            }

            return spawned;
        }
    }
}
