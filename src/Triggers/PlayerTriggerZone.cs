/*
 * Raises player-entry events when a collider on the chosen layers enters this trigger. The first
 * instance to wake becomes the static Instance, and any later copy destroys its own GameObject.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace Triggers
{
    /// <summary>
    /// Attach to any GameObject with a Collider (Is Trigger = true) to raise events
    /// when the player enters the zone.
    /// </summary>
    public class PlayerTriggerZone : MonoBehaviour
    {
        [SerializeField] private LayerMask _playerMask;
        [SerializeField] private UnityEvent _onPlayerEntered;

        public event Action PlayerEntered;
        public event Action<GameObject> PlayerEnteredWithGameObject;
        
        public static PlayerTriggerZone Instance
        {
            get;
            private set;
        }
        
        private void Awake()
        {
            // The return stops a duplicate from overwriting Instance; the destroyed copy never
            // registers.
            if (Instance != null)
            {
                Object.Destroy(gameObject);
                return;
            }
			
            Instance = this;
        }
        
        private void OnDestroy()
        {
            // Clears the reference only when the registered object is destroyed, so removing a
            // duplicate leaves Instance intact.
            if (Instance == this)
                Instance = null;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!IsInLayerMask(other.gameObject.layer))
                return;
            
            // Listeners fire in this order: the parameterless event, the event carrying the
            // entering GameObject, then the Inspector-wired UnityEvent.
            PlayerEntered?.Invoke();
            PlayerEnteredWithGameObject?.Invoke(other.gameObject);
            _onPlayerEntered?.Invoke();
        }
        
        private bool IsInLayerMask(int layer)
        {
            // Tests the layer's bit: layer 8 gives 1 << 8 = 256, so the check passes only if the
            // mask value includes 256.
            return (_playerMask.value & (1 << layer)) != 0;
        }
    }
}
