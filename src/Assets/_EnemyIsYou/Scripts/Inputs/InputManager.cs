/*
 * Keeps one persistent InputManager that owns the InputSystem_Actions, leaves AllwaysOn enabled,
 * and toggles between the Player and UI maps.
 */
using UnityEngine;

namespace Assets._EnemyIsYou.Scripts.Inputs
{
    public class InputManager : MonoBehaviour
    {
        InputSystem_Actions _actions;
        public static InputManager Instance { get; private set; }
        public InputSystem_Actions Actions
        {
            get { return _actions; }
        }
        private void Awake()
        {
            // A later copy destroys itself before building actions, so the first instance keeps
            // the live bindings.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            _actions = new InputSystem_Actions();
            Instance = this;
            _actions.AllwaysOn.Enable();
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            // A destroyed duplicate is never registered, so this check keeps it from clearing the
            // surviving Instance.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void EnablePlayerActions()
        {
            _actions.UI.Disable();
            _actions.Player.Enable();
        }

        public void EnableUIActions()
        {
            _actions.Player.Disable();
            _actions.UI.Enable();
        }
    }
}
