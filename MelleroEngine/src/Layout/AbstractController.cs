/*
 * Base for controllers that drive one render object, given at construction, and that subclasses
 * update through Update.
 */
using Microsoft.Xna.Framework;
using SharpZalvabexMath;
using SharpBrimeTix;
namespace Mellero.Engine.Layout
{
    public abstract class AbstractController
    {
        protected AbstractRenderObject renderObject;

        public AbstractController(AbstractRenderObject renderObject)
        {
            this.renderObject = renderObject;
        }

        public abstract void Update();
    }
}
