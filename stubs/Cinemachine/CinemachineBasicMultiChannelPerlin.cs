// Stand-in for Unity.Cinemachine.CinemachineBasicMultiChannelPerlin: the camera noise gains, stored.
using UnityEngine;

namespace Unity.Cinemachine
{
    /// <summary>Noise on a virtual camera; the game drives shake through its two gains.</summary>
    public class CinemachineBasicMultiChannelPerlin : MonoBehaviour
    {
        public float AmplitudeGain = 1f;

        public float FrequencyGain = 1f;
    }
}
