/*
 * Builds three action maps in code: Player with WASD movement, pointer look, both mouse buttons
 * and Space for jump; a UI map with no actions; and AllwaysOn, which holds only Escape. The access
 * structs keep nothing but a reference back to the wrapper, so all state lives in the wrapper's
 * private fields. Player callbacks go through AddCallbacks and RemoveCallbacks, which track
 * registered receivers. Maps start disabled; callers turn them on through each struct's Enable.
 */
using System.Collections.Generic;
using UnityEngine.InputSystem;

/// <summary>
/// Wrapper over the game's input actions in the shape Unity generates from an actions asset:
/// the maps Player, UI and AllwaysOn, with typed access to their actions and callback interfaces.
/// </summary>
public class InputSystem_Actions
{
    private readonly InputActionMap m_Player;
    private readonly InputAction m_Player_Move;
    private readonly InputAction m_Player_Look;
    private readonly InputAction m_Player_Attack;
    private readonly InputAction m_Player_AltAttack;
    private readonly InputAction m_Player_Jump;
    /// <summary>
    /// Receivers currently subscribed through AddCallbacks; this list prevents double subscription
    /// and makes removal of an unknown receiver a no-op.
    /// </summary>
    private readonly List<IPlayerActions> m_PlayerActionsCallbackInterfaces = new List<IPlayerActions>();

    private readonly InputActionMap m_UI;

    private readonly InputActionMap m_AllwaysOn;
    private readonly InputAction m_AllwaysOn_ESC;

    public InputSystem_Actions()
    {
        m_Player = new InputActionMap("Player");
        m_Player_Move = m_Player.AddAction("Move", InputActionType.Value);
        // The four keys combine into one Vector2; with the composite's default normalizing mode, W
        // and D held together read about (0.71, 0.71).
        m_Player_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");
        // Delta is how far the pointer moved since the last update, not where it is.
        m_Player_Look = m_Player.AddAction("Look", InputActionType.Value, "<Pointer>/delta");
        m_Player_Attack = m_Player.AddAction("Attack", InputActionType.Button, "<Mouse>/leftButton");
        m_Player_AltAttack = m_Player.AddAction("AltAttack", InputActionType.Button, "<Mouse>/rightButton");
        m_Player_Jump = m_Player.AddAction("Jump", InputActionType.Button, "<Keyboard>/space");

        // Nothing reads UI actions; the map is switched against Player so only one of them is on.
        m_UI = new InputActionMap("UI");

        m_AllwaysOn = new InputActionMap("AllwaysOn");
        // Escape sits in its own map so it can stay enabled while Player and UI are switched.
        m_AllwaysOn_ESC = m_AllwaysOn.AddAction("ESC", InputActionType.Button, "<Keyboard>/escape");
    }

    // Player
    public struct PlayerActions
    {
        private readonly InputSystem_Actions m_Wrapper;

        /// <summary>
        /// A copy costs one reference, and every copy reaches the same maps and receiver list.
        /// </summary>
        public PlayerActions(InputSystem_Actions wrapper) => m_Wrapper = wrapper;

        public InputAction @Move => m_Wrapper.m_Player_Move;
        public InputAction @Look => m_Wrapper.m_Player_Look;
        public InputAction @Attack => m_Wrapper.m_Player_Attack;
        public InputAction @AltAttack => m_Wrapper.m_Player_AltAttack;
        public InputAction @Jump => m_Wrapper.m_Player_Jump;
        public InputActionMap Get() => m_Wrapper.m_Player;
        public void Enable() => Get().Enable();
        public void Disable() => Get().Disable();
        public bool enabled => Get().enabled;

        public void AddCallbacks(IPlayerActions instance)
        {
            // A null or already registered receiver is ignored, so calling this twice never
            // doubles the handlers.
            if (instance == null || m_Wrapper.m_PlayerActionsCallbackInterfaces.Contains(instance)) return;
            m_Wrapper.m_PlayerActionsCallbackInterfaces.Add(instance);
            // Press, hold and release all go to one handler, which has to tell them apart by the
            // context's phase; for Move, canceled carries the zero vector.
            @Move.started += instance.OnMove;
            @Move.performed += instance.OnMove;
            @Move.canceled += instance.OnMove;
            @Look.started += instance.OnLook;
            @Look.performed += instance.OnLook;
            @Look.canceled += instance.OnLook;
            @Attack.started += instance.OnAttack;
            @Attack.performed += instance.OnAttack;
            @Attack.canceled += instance.OnAttack;
            @AltAttack.started += instance.OnAltAttack;
            @AltAttack.performed += instance.OnAltAttack;
            @AltAttack.canceled += instance.OnAltAttack;
            @Jump.started += instance.OnJump;
            @Jump.performed += instance.OnJump;
            @Jump.canceled += instance.OnJump;
        }

        /// <summary>
        /// Only RemoveCallbacks calls this, after the receiver was found in the list.
        /// </summary>
        private void UnregisterCallbacks(IPlayerActions instance)
        {
            @Move.started -= instance.OnMove;
            @Move.performed -= instance.OnMove;
            @Move.canceled -= instance.OnMove;
            @Look.started -= instance.OnLook;
            @Look.performed -= instance.OnLook;
            @Look.canceled -= instance.OnLook;
            @Attack.started -= instance.OnAttack;
            @Attack.performed -= instance.OnAttack;
            @Attack.canceled -= instance.OnAttack;
            @AltAttack.started -= instance.OnAltAttack;
            @AltAttack.performed -= instance.OnAltAttack;
            @AltAttack.canceled -= instance.OnAltAttack;
            @Jump.started -= instance.OnJump;
            @Jump.performed -= instance.OnJump;
            @Jump.canceled -= instance.OnJump;
        }

        public void RemoveCallbacks(IPlayerActions instance)
        {
            // Remove returns false for a receiver never added, so nothing is unsubscribed then.
            if (m_Wrapper.m_PlayerActionsCallbackInterfaces.Remove(instance))
                UnregisterCallbacks(instance);
        }
    }

    /// <summary>
    /// Each read makes a new struct over the same wrapper.
    /// </summary>
    public PlayerActions @Player => new PlayerActions(this);

    // UI
    public struct UIActions
    {
        private readonly InputSystem_Actions m_Wrapper;

        public UIActions(InputSystem_Actions wrapper) => m_Wrapper = wrapper;

        public InputActionMap Get() => m_Wrapper.m_UI;
        public void Enable() => Get().Enable();
        public void Disable() => Get().Disable();
    }

    public UIActions @UI => new UIActions(this);

    // AllwaysOn
    public struct AllwaysOnActions
    {
        private readonly InputSystem_Actions m_Wrapper;

        public AllwaysOnActions(InputSystem_Actions wrapper) => m_Wrapper = wrapper;

        public InputAction @ESC => m_Wrapper.m_AllwaysOn_ESC;
        public InputActionMap Get() => m_Wrapper.m_AllwaysOn;
        /// <summary>
        /// This map offers Enable but no Disable.
        /// </summary>
        public void Enable() => Get().Enable();
    }

    public AllwaysOnActions @AllwaysOn => new AllwaysOnActions(this);

    /// <summary>
    /// Implemented by whatever reads player input, then passed to AddCallbacks.
    /// </summary>
    public interface IPlayerActions
    {
        void OnMove(InputAction.CallbackContext context);
        void OnLook(InputAction.CallbackContext context);
        void OnAttack(InputAction.CallbackContext context);
        void OnAltAttack(InputAction.CallbackContext context);
        void OnJump(InputAction.CallbackContext context);
    }
}
