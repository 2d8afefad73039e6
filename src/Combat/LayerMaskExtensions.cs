using UnityEngine;

namespace Combat
{
    public static class LayerMaskExtensions
    {
        /// <summary>
        /// True when the mask contains the layer.
        /// </summary>
        public static bool IsSameLayer(this LayerMask mask, int layer)
        {
            return (mask.value & (1 << layer)) != 0;
        }
    }
}
