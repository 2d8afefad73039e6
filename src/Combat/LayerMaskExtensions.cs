using UnityEngine;

namespace Combat
{
    public static class LayerMaskExtensions
    {
        /// <summary>
        /// True when the mask contains the layer; layers outside 0..31 are never in it.
        /// </summary>
        public static bool IsSameLayer(this LayerMask mask, int layer)
        {
            if (layer < 0 || layer > 31) return false;
            return (mask.value & (1 << layer)) != 0;
        }
    }
}
