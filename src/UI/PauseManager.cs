/*
 * Toggles a pause panel on the always-on ESC action and disables both the Player and UI input maps
 * while paused. It records whether Player was enabled at pause time so that Resume re-enables just
 * that map.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Assets._EnemyIsYou.Scripts.Inputs;

namespace UI
{
    public class PauseManager : MonoBehaviour
    {
        [SerializeField] private GameObject _pausePanel;
        private bool _playerWasActive;

        public bool IsPaused => _pausePanel != null && _pausePanel.activeSelf;

        private void OnEnable()
        {
            InputManager.Instance.Actions.AllwaysOn.ESC.performed += OnESC;
        }

        private void OnDisable()
        {
            // The input manager may already be gone during teardown, so unsubscribing is skipped
            // in that case.
            if (InputManager.Instance == null) return;
            InputManager.Instance.Actions.AllwaysOn.ESC.performed -= OnESC;
        }

        private void OnESC(InputAction.CallbackContext ctx)
        {
            if (IsPaused)
                Resume();
            else
                Pause();
        }

        private void Pause()
        {
            if (_pausePanel == null) return;

            _playerWasActive = InputManager.Instance.Actions.Player.enabled;
            InputManager.Instance.Actions.Player.Disable();
            InputManager.Instance.Actions.UI.Disable();

            _pausePanel.SetActive(true);
        }

        public void Resume()
        {
            _pausePanel.SetActive(false);

            // If Player was off at pause time, the UI map is re-enabled instead.
            if (_playerWasActive)
                InputManager.Instance.Actions.Player.Enable();
            else
                InputManager.Instance.Actions.UI.Enable();
        }
    }
}
