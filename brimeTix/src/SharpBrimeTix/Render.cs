/*
 * Holds a projection and view matrix pair and an owned flag; most other members do nothing or
 * return fixed values. setViewMatrix and getViewMatrix store and copy the matrices, addDrawable
 * calls the drawable's Draw at once with this render, and the static getters each build a new
 * unowned Render.
 */
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;

namespace SharpBrimeTix
{
    public class Render
    {
        public bool owned;
        public Matrix4 proj, view;

        /// <summary>
        /// priority, width and height are ignored; only owned is set.
        /// </summary>
        public Render(int priority, int width, int height)
        {
            owned = true;
        }
        public Render()
        {
            owned = false;
        }
        public void Release()
        {
        }
        /// <summary>
        /// Both texture getters return null, so callers must handle a missing texture.
        /// </summary>
        public Texture getColorTexture()
        {
            return null;
        }
        public Texture getDepthTexture()
        {
            return null;
        }
        public void setClearMask(uint mask)
        {

        }
        public void setClearColor(float r, float g, float b, float a)
        {

        }
        public void setViewport(int x, int y, int width, int height)
        {

        }
        public void getColor(int x, int y, int w, int h, uint[] buffer)
        {

        }
        /// <summary>
        /// Returns opaque white (every channel 1) and leaves depth unchanged.
        /// </summary>
        public Color getColor(int x, int y, ref float depth)
        {
            Color c;
            c.r = 1.0f;
            c.g = 1.0f;
            c.b = 1.0f;
            c.a = 1.0f;
            return c;
        }
        /// <summary>
        /// Each call builds a new object, so two calls never return the same instance.
        /// </summary>
        public static Render getDefaultRender()
        {
            return new Render();
        }
        public static Render getRender2D()
        {
            return new Render();
        }
        public static Render getRenderL()
        {
            return new Render();
        }
        public static Render getRenderR()
        {
            return new Render();
        }
        public void setViewMatrix(Matrix4 proj, Matrix4 view)
        {
            this.proj = proj;
            this.view = view;
        }
        /// <summary>
        /// Draws immediately instead of queuing; drawable must not be null.
        /// </summary>
        public void addDrawable(Drawable drawable)
        {
            drawable.Draw(this);
        }
        public void getViewMatrix(ref Matrix4 proj, ref Matrix4 view)
        {
            proj = this.proj;
            view = this.view;
        }
        public bool viewVolumeCheck(Vector3 pos, float radius)
        {
            return true; // always true
        }
        public void setAmbientColor(Vector3 color)
        {

        }
        public void makeBatchAndDrawCall()
        {

        }
        public static void makeBatchAndDrawCallAll()
        {

        }
        public virtual void draw()
        {
        }
        /// <summary>
        /// Returns true for any pair of arguments, null included.
        /// </summary>
        public static bool isSameScene(Render s1, Render s2)
        {
            return true;
        }
    }
}
