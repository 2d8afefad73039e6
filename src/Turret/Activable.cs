using System;
using UnityEngine;

namespace Turret
{
    /// <summary>
    /// Something a trap scenario or the player's impulse can switch on: traps and turrets.
    /// Subclasses lock CanBeActivated while a cycle runs and unlock it when it ends.
    /// </summary>
    public abstract class Activable : MonoBehaviour
    {
        [Tooltip("The player's impulse may not target this object")]
        [SerializeField] private bool blockRaycastActivation;

        // Stored inverted so a fresh instance can be activated without an initializer.
        private bool activationLocked;

        public event Action Activated;
        public event Action Deactivated;

        public bool CanBeActivated
        {
            get => !activationLocked;
            protected set => activationLocked = !value;
        }

        public bool BlockRaycastActivation => blockRaycastActivation;

        /// <summary>
        /// Refused while locked, so a running cycle is not restarted.
        /// </summary>
        public void Activate()
        {
            if (!CanBeActivated) return;

            OnActivate();
            Activated?.Invoke();
        }

        /// <summary>
        /// Always runs, so a scenario stop can wind down whatever state the object is in.
        /// </summary>
        public void Deactivate()
        {
            OnDeactivate();
            Deactivated?.Invoke();
        }

        protected abstract void OnActivate();
        protected abstract void OnDeactivate();
    }
}
