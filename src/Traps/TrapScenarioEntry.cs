using System;
using Turret;

namespace Traps
{
    /// <summary>
    /// One step of a TrapScenario: after Time seconds every Activable is activated.
    /// </summary>
    [Serializable]
    public class TrapScenarioEntry
    {
        public float Time;
        public Activable[] Activables;
    }
}
