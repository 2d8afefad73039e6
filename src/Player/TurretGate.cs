using UnityEngine;

namespace Player
{
    /// <summary>
    /// Lets turrets fire at the player only while the player is under control. PlayerBrain opens
    /// it on Activate and closes it on Deactivate; turrets find it in the parents of their target.
    /// </summary>
    public class TurretGate : MonoBehaviour
    {
        public bool IsOpen { get; private set; }

        public void Activate() => IsOpen = true;

        public void Deactivate() => IsOpen = false;
    }
}
