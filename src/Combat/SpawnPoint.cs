/*
 * A named spawn location that draws its area's size as a yellow wire box when selected in the
 * editor.
 */
using UnityEngine;

namespace Combat
{
    [System.Serializable]
    public class SpawnPoint : MonoBehaviour
    {
        public string Name;
        public SpawnPointArea area;
        
        private void OnDrawGizmosSelected()
        {
            Vector3 center = transform.position;
            Vector3 size = area.size;
            
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(center, size);
        }
    }
}
