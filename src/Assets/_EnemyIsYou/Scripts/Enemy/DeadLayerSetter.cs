/*
 * Moves this object onto the layer chosen in deadMask by taking the index of the mask's highest
 * set bit.
 */
using UnityEngine;

namespace Assets._EnemyIsYou.Scripts.Enemy
{
    public class DeadLayerSetter : MonoBehaviour
    {
        public LayerMask deadMask;
        public void Apply()
        {
            int mask = deadMask.value;
            int layer = 0;
            // Each shift drops one bit: a mask of 256 shifts eight times and gives layer 8, while
            // 0 or 1 gives layer 0.
            while (mask > 1)
            {
                mask >>= 1;
                layer++;
            }
            gameObject.layer = layer;
        }
    }
}
