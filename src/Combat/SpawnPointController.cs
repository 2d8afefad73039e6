/*
 * When it wakes, builds a name lookup of every spawn point in the loaded scenes, including
 * inactive ones, and draws all of them as editor gizmos. Lookups go through the map. When two
 * points share a name, the one added first keeps the name and the later one is only logged.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Combat
{
    public class SpawnPointController : MonoBehaviour
    {
        public static SpawnPointController Instance { get; private set; }

        [SerializeField] private SpawnPoint[] _points;
        private Dictionary<string, SpawnPoint> _map;

        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;

            // Replaces whatever was assigned in the inspector with the result of a scene-wide
            // search.
            _points = FindObjectsByType<SpawnPoint>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            _map = new Dictionary<string, SpawnPoint>(_points.Length);

            foreach (var point in _points)
            {
                if (!_map.TryAdd(point.Name, point))
                {
                    Debug.LogWarning($"Duplicate SpawnPoint Name: {point.Name}", this);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing. TryGetPoint gives the same answer
        /// together with a success flag.
        /// </summary>
        public SpawnPoint GetPoint(string name)
        {
            _map.TryGetValue(name, out var point);
            return point;
        }

        public bool TryGetPoint(string name, out SpawnPoint point)
        {
            return _map.TryGetValue(name, out point);
        }
        
        private void OnDrawGizmos()
        {
            // Until Awake fills it, the array holds only the inspector assignment, which may be
            // empty or null.
            if (_points == null) return;
            
            Color fillColor = new Color(0f, 0.7f, 1f, 0.15f);
            Color wireColor = new Color(0f, 0.7f, 1f, 0.8f);
            
            foreach (var sp in _points)
            {
                if (sp.transform == null) continue;
                
                Vector3 pos = sp.transform.position;
                Vector3 size = sp.area.size;
                
                Gizmos.color = fillColor;
                Gizmos.DrawCube(pos, size);
                
                Gizmos.color = wireColor;
                Gizmos.DrawWireCube(pos, size);
                
                Gizmos.color = Color.white;
                Gizmos.DrawSphere(pos, 0.1f);
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (_points == null) return;
            
            foreach (var sp in _points)
            {
                // This pass skips points whose GameObject name is empty; it checks that name, not
                // the Name field.
                if (sp.transform == null || string.IsNullOrEmpty(sp.name)) continue;
                
                Vector3 pos = sp.transform.position;
                Vector3 size = sp.area.size;
                
                Gizmos.DrawWireCube(pos, size);
            }
        }
    }
}
