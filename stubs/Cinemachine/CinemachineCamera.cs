// Stand-in for Unity.Cinemachine.CinemachineCamera: a prioritised virtual camera; the live one is reported.
using UnityEngine;

namespace Unity.Cinemachine
{
    /// <summary>
    /// A virtual camera. Cinemachine shows the enabled, active camera with the highest Priority;
    /// between equal priorities the one enabled most recently.
    /// </summary>
    public class CinemachineCamera : MonoBehaviour
    {
        private static int s_enableCounter;

        public int Priority;

        [System.NonSerialized] private int _enabledOrder;

        /// <summary>The camera Cinemachine would show now, or null when none is enabled.</summary>
        public static CinemachineCamera Active
        {
            get
            {
                CinemachineCamera best = null;
                foreach (CinemachineCamera cam in Engine.Components<CinemachineCamera>())
                {
                    if (!cam.enabled)
                    {
                        continue;
                    }
                    if (best == null || cam.Priority > best.Priority
                        || (cam.Priority == best.Priority && cam._enabledOrder > best._enabledOrder))
                    {
                        best = cam;
                    }
                }
                return best;
            }
        }

        private void OnEnable()
        {
            _enabledOrder = ++s_enableCounter;
        }
    }
}
