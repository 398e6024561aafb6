namespace Mellero.Engine
{
    /// <summary>
    /// Switches the game view between the map's display and the battle's.
    /// </summary>
    public static class DisplayIdUtil
    {
        // The display id of each scene; the map's is the default display.
        public enum SceneType
        {
            MAP,
            BATTLE,
        }

        // The game view shows the scene's display, and 3D effects made from now on go to it. The
        // renderer has no transition, so immediate or not, the switch is at once.
        public static void changeScene(SceneType scene, bool immediate)
        {
            GameMain.instance.gameView.setDisplayID((uint)scene);
            EffectDrawer3D.sDisplayID = (uint)scene;
        }
    }
}
