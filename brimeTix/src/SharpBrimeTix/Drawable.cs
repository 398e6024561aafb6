/*
 * Base drawable with an empty virtual Draw that a subclass can override to draw onto a Render.
 */
namespace SharpBrimeTix
{
    public class Drawable
    {
        public System.Runtime.InteropServices.GCHandle handle;
        virtual public void Draw(Render scn) { }
        public void Release() { }
    }
}
