using System;
using Enemy;
using UnityEngine;

namespace Combat
{
    /// <summary>
    /// One step of a SpawnScenario: which enemies appear, in what shape and where, and how long
    /// to wait around it. A rally point is needed only when the scenario runs with squads.
    /// </summary>
    [Serializable]
    public class SpawnStep
    {
        public EnemyType[] enemies;
        public FormationType formation;
        public SpawnPoint spawnPoint;
        [Tooltip("Formation extent; for Triangle the gap between neighbours")]
        public float size = 2f;
        public Transform rallyPoint;
        public float delayBefore;
        public float delayAfter;
    }
}
