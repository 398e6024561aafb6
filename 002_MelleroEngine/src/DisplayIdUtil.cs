namespace Mellero.Engine
{
    /// <summary>
    /// Which scene the game view is showing; the map and the battle draw under their own display.
    /// </summary>
    public static class DisplayIdUtil
    {
        // Unnamed 0 is the map.
        public enum SceneType
        {
            BATTLE = 1,
        }

        public static SceneType sCurrentScene;

        public static void changeScene(SceneType scene, bool immediate)
        {
            sCurrentScene = scene;
        }
    }
}
