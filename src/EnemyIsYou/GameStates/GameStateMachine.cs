/*
 * Holds game states by type and switches between them, calling Exit on the old state before Enter
 * on the new one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EnemyIsYou.GameStates
{
    public class GameStateMachine
    {
        private readonly Dictionary<GameStateType, IGameState> _states = new();

        private IGameState _currentState;

        public GameStateType CurrentState { get; private set; }
        private bool _isTransitioning;

        public void Register(GameStateType type, IGameState state)
        {
            // Registering the same type again replaces the earlier state.
            _states[type] = state;
        }

        public void Initialize(GameStateType initialState)
        {
            ChangeState(initialState);
        }

        public void ChangeState(GameStateType newState)
        {
            // A ChangeState call made from inside Exit or Enter is dropped rather than nested, so
            // a state cannot switch again before its own entry has finished.
            if (_isTransitioning) return;

            if (CurrentState == newState) return;

            if (!_states.TryGetValue(newState, out var nextState))
            {
                Debug.LogError($"[GameStateMachine] State {newState} not registered");
                return;
            }
            
            _isTransitioning = true;
            
            _currentState?.Exit();

            CurrentState = newState;
            _currentState = nextState;

            _currentState.Enter();
            
            _isTransitioning = false;
        }

        public void ExitCurrentState()
        {
            // CurrentState and the stored state stay as they are, so a later ChangeState calls
            // Exit on this state again.
            _currentState?.Exit();
        }
    }
}
