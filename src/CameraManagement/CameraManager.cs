/*
 * Keeps one persistent instance that collects the CameraEntry objects in the loaded scenes, maps
 * them by Id and makes one Cinemachine camera live by giving it a higher priority than the rest.
 * Awake builds the map and switches to the first valid entry. SwitchTo changes the live camera,
 * and Register adds entries afterwards. ActiveCamera and ActiveNoise look up the stored active id
 * in the map.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;

namespace CameraManagement
{
    public class CameraManager : MonoBehaviour
    {
        public static CameraManager Instance { get; private set; }

        [SerializeField] private CameraEntry[] _entries;

        private Dictionary<string, CameraEntry> _cameraMap;
        private string _activeCameraId;

        public string ActiveCameraId => _activeCameraId;

        /// <summary>
        /// Returns null until a SwitchTo call has succeeded.
        /// </summary>
        public CinemachineCamera ActiveCamera =>
            _activeCameraId != null && _cameraMap.TryGetValue(_activeCameraId, out CameraEntry entry)
                ? entry.Camera
                : null;

        public CinemachineBasicMultiChannelPerlin ActiveNoise =>
            _activeCameraId != null && _cameraMap.TryGetValue(_activeCameraId, out CameraEntry entry)
                ? entry.Noise
                : null;

        /// <summary>
        /// The chosen camera gets 10 and every other mapped camera gets 0, so it outranks each of
        /// them.
        /// </summary>
        private const int ActivePriority = 10;
        private const int InactivePriority = 0;

        private void Awake()
        {
            // A later manager destroys itself, so the first one keeps the static reference and its
            // map.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);

            // The scene search replaces the serialized array and includes inactive objects. With
            // no sort order, the first camera picked below is the first valid one it returns.
            _entries = FindObjectsByType<CameraEntry>(FindObjectsInactive.Include, FindObjectsSortMode.None);

            _cameraMap = new Dictionary<string, CameraEntry>(_entries.Length);
            string firstId = null;

            foreach (CameraEntry entry in _entries)
            {
                // Entries with no Id or no camera are skipped. For a duplicate Id, the first entry
                // mapped is kept and the others are only logged.
                if (entry == null || string.IsNullOrEmpty(entry.Id) || entry.Camera == null)
                    continue;

                if (!_cameraMap.TryAdd(entry.Id, entry))
                    Debug.LogWarning($"CameraManager: duplicate camera id '{entry.Id}'");
                else if (firstId == null)
                    firstId = entry.Id;
            }

            if (firstId != null)
                SwitchTo(firstId);
        }

        public void SwitchTo(string id)
        {
            // An unknown id leaves the active id and all priorities as they were.
            if (!_cameraMap.TryGetValue(id, out CameraEntry targetEntry))
            {
                Debug.LogWarning($"CameraManager: camera with id '{id}' not found");
                return;
            }

            _activeCameraId = id;

            foreach (var kvp in _cameraMap)
            {
                kvp.Value.Camera.Priority = kvp.Key == id ? ActivePriority : InactivePriority;
            }
        }

        public void Register(CameraEntry entry)
        {
            if (entry == null || string.IsNullOrEmpty(entry.Id))
            {
                Debug.LogWarning("CameraManager: cannot register null entry");
                return;
            }

            // Registering does not change any priority; the new camera goes live only after
            // SwitchTo is called with its id.
            if (_cameraMap.TryGetValue(entry.Id, out CameraEntry _))
            {
                Debug.LogWarning($"CameraManager: camera with id '{entry.Id}' already registered");
                return;
            }

            _cameraMap.Add(entry.Id, entry);
        }

        private void OnDestroy()
        {
            // Only the registered instance clears Instance, so destroying a duplicate leaves the
            // first manager in place.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
