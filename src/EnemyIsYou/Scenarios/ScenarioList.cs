/*
 * Asset holding the array of scenarios that Bootstrapp registers with ServiceLocator.
 */
using UnityEngine;

namespace EnemyIsYou.Scenarios
{
    [CreateAssetMenu(menuName = "Game/Scenario List", fileName = "ScenarioList")]
    public class ScenarioList : ScriptableObject
    {
        public GameScenario[] Scenarios;
    }
}
