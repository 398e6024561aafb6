// Live2D stand-in: no Live2D runtime, so a model never becomes ready: it has no texture to show,
// no motions and no expressions, and plays nothing.
using System;
using System.Collections.Generic;

namespace Mellero.Engine
{
    public class Live2DInstance : IDisposable
    {
        // live2D is the engine's Live2D resource.
        public Live2DInstance(object live2D, bool useCommandBuffer)
        {
        }

        public void Initialize()
        {
        }

        public void update(float elapsed)
        {
        }

        public IntPtr getNativeCommandBufferMaker() => IntPtr.Zero;

        public SharpBrimeTix.Texture GetTexture() => null;

        public List<string> GetMotionNames() => new List<string>();

        public void PlayMotion(string name, bool force, bool loop, float fadeIn, float fadeOut)
        {
        }

        public int GetMotionCycleCount() => 0;

        public void SetExpression(string name)
        {
        }

        public void SetExpression(string name, float fadeIn, float fadeOut)
        {
        }

        public void setDrawContext()
        {
        }

        public void Dispose()
        {
        }
    }
}
