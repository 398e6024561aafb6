// Renderer stand-in: a game view (a scene the renderer draws into the screen or a capture).
// Draws nothing; keeps its sub views, its settings and the size of its capture.
using System.Collections.Generic;

namespace SharpBrimeTix
{
    public enum SubGameViewDrawTrigger
    {
        SYSTEM,
    }

    public class GameView
    {
        readonly List<GameView> subGameViews = new List<GameView>();
        Texture capture;
        public SharpZalvabexMath.Matrix4 projection, view;
        public Color backGroundColor, ambientLight, directionalLightColor;
        public float shadowMapScale = 1;
        public bool dynamicResolution = true;
        public int viewportWidth, viewportHeight;
        public uint displayID;

        public void addSubGameView(GameView gameView, SubGameViewDrawTrigger trigger)
        {
            subGameViews.Add(gameView);
        }

        public void removeSubGameView(GameView gameView)
        {
            subGameViews.Remove(gameView);
        }

        public void setCamera(SharpZalvabexMath.Matrix4 projection, SharpZalvabexMath.Matrix4 view)
        {
            this.projection = projection;
            this.view = view;
        }

        public void addCaptureFrame(int width, int height)
        {
            capture = new Texture();
            capture.create(width, height);
        }

        public Texture getCaptureColorTexture()
        {
            capture?.addRef();
            return capture;
        }

        public void setShadowMapScale(float scale) => shadowMapScale = scale;
        public void enableDynamicResolution(bool enable) => dynamicResolution = enable;
        public void setBackGroundColor(Color color) => backGroundColor = color;
        public void setAmbientLight(Color color) => ambientLight = color;
        public void setDirectionalLightColor(Color color) => directionalLightColor = color;
        public void setDisplayID(uint id) => displayID = id;

        // The physics world of the scene this view shows.
        readonly SharpZalvabexPhysics.PhysicsBase physics = new SharpZalvabexPhysics.PhysicsBase();
        public SharpZalvabexPhysics.PhysicsBase getPhysics() => physics;

        public void setViewportSize(int width, int height)
        {
            viewportWidth = width;
            viewportHeight = height;
        }
    }
}
