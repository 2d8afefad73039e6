using System.Collections.Generic;
using UnityEngine;

namespace Systems
{
	public class LevelGateManager : MonoBehaviour
	{
		[SerializeField] private LevelGate[] _gates;
		private Dictionary<string, LevelGate> _map;

		public static LevelGateManager Instance { get; private set; }

		private void Awake()
		{
			// The first manager to wake wins; later ones remove themselves.
			if (Instance != null)
			{
				Destroy(gameObject);
				return;
			}

			Instance = this;

			// Grab all gates in the scene at startup
			_gates = FindObjectsByType<LevelGate>(FindObjectsInactive.Include, FindObjectsSortMode.None);

			// Build a lookup
			_map = new Dictionary<string, LevelGate>(_gates.Length);
			foreach (var gate in _gates)
			{
				// Gates with no Name stay in _gates for gizmos but can never be looked up.
				if (gate == null || string.IsNullOrEmpty(gate.Name)) continue;
				// TryAdd keeps the first gate seen under a name and only warns for later ones.
				// With FindObjectsSortMode.None the order is not guaranteed, so which duplicate
				// wins is unpredictable.
				if (!_map.TryAdd(gate.Name, gate))
				{
					Debug.LogWarning($"Duplicate LevelGate Name: {gate.Name}", this);
				}
			}
		}

		private void OnDestroy()
		{
			// Only clear Instance if it is this one, so a destroyed duplicate does not unset the
			// live manager.
			if (Instance == this)
				Instance = null;
		}

		/// <summary>
		/// Raise a gate by its Name.
		/// </summary>
		public void Raise(string name)
		{
			if (_map.TryGetValue(name, out var gate))
			{
				gate.Raise();
			}
			else
			{
				Debug.LogWarning($"[LevelGateManager] No gate found with name '{name}'");
			}
		}

		/// <summary>
		/// Lower a gate by its Name.
		/// </summary>
		public void Lower(string name)
		{
			if (_map.TryGetValue(name, out var gate))
			{
				gate.Lower();
			}
			else
			{
				Debug.LogWarning($"[LevelGateManager] No gate found with name '{name}'");
			}
		}

		public bool TryGetGate(string name, out LevelGate gate)
		{
			return _map.TryGetValue(name, out gate);
		}

		/// <summary>
		/// Draws all gates in the scene with gizmos
		/// </summary>
		void OnDrawGizmos()
		{
			if (_gates == null) return;

			Color gateColor = new Color(0f, 1f, 0.5f, 0.1f);
			Color wireColor = new Color(0f, 1f, 0.5f, 0.5f);

			foreach (var gate in _gates)
			{
				if (gate == null) continue;

				Vector3 pos = gate.transform.position;

				Gizmos.color = gateColor;
				Gizmos.DrawCube(pos, Vector3.one * 0.4f);
				Gizmos.color = wireColor;
				Gizmos.DrawWireCube(pos, Vector3.one * 0.4f);
			}
		}


		/// <summary>
		/// Draw extra gizmos around all gates when this manager is selected
		/// </summary>
		void OnDrawGizmosSelected()
		{
			if (_gates == null) return;

			foreach (var gate in _gates)
			{
				if (gate == null) continue;
				Gizmos.DrawWireCube(gate.transform.position, Vector3.one * 0.4f);
			}
		}
	}
}
