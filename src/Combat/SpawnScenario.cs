/*
 * A scene component holding a named, optionally looping sequence of spawn steps and the gate held
 * down while it runs.
 */
using Systems;
using UnityEngine;

namespace Combat
{
    public class SpawnScenario : MonoBehaviour
    {
        public string Name;
        public SpawnStep[] steps;
        public bool loop;
        
        [Tooltip("Ворота, которые открываются перед спауном и закрываются после завершения сценария")]
        public LevelGate gate;
    }
}
