namespace Mellero.Common.Rom
{
    // Test play switches: walk through heights, run no events, meet no enemies, draw the performance overlay.
    public class DebugSettings
    {
        public bool ignoreTerrainHeight;
        public bool ignoreEvent;
        public bool ignoreBattleEncount;
        public bool drawPerformance;
    }
}
