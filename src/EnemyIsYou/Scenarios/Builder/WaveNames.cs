namespace EnemyIsYou.Scenarios.Builder
{
    /// <summary>
    /// Names of the scene's SpawnScenarios; the levels pass them through nameof.
    /// </summary>
    public static class WaveNames
    {
        public const string lvl1_w1 = "lvl1_w1";
        public const string lvl1_w2 = "lvl1_w2";
        public const string lvl1_w3 = "lvl1_w3";
        public const string lvl1_w4 = "lvl1_w4";

        public const string lvl2_w1 = "lvl2_w1";
        public const string lvl2_w2 = "lvl2_w2";
        public const string lvl2_w3 = "lvl2_w3";
    }
}
