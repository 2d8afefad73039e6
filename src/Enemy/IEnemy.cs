using Movement;
using UnityEngine;

namespace Enemy
{
    /// <summary>
    /// Common surface of the enemy brains, used by spawners, squads, the catch ability and the
    /// debug panel.
    /// </summary>
    public interface IEnemy
    {
        BaseMovementController Movement { get; }
        bool IsDead { get; }

        void SetPlayerTarget(Transform playerTarget);
        void SetCatchState(bool value);
    }
}
