namespace Mellero.Engine
{
    /// <summary>
    /// Switches the game view between the map's display and the battle's.
    /// </summary>
    public static class DisplayIdUtil
    {
        // Unnamed 0 is the map.
        public enum SceneType
        {
            BATTLE = 1,
        }

        // The renderer has one display, so there is nothing to switch.
        public static void changeScene(SceneType scene, bool immediate)
        {
        }
    }
}
