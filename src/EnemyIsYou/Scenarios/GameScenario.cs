/*
 * Base asset whose subclasses implement a cancellable async ExecuteAsync routine, each paired with
 * a LevelConfig assigned in the inspector.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;


namespace EnemyIsYou.Scenarios
{
    public abstract class GameScenario : ScriptableObject
    {
        [SerializeField] private LevelConfig levelConfig;
        public LevelConfig LevelConfig => levelConfig;

        public abstract UniTask ExecuteAsync(CancellationToken token = default);
    }
}
