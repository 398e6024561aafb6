using System;
using SharpBrimeTix;

namespace Mellero.Engine
{
    /// <summary>
    /// Pictures of a graphic rendered into a texture of a given size, for menus. The renderer
    /// draws nothing, so a thumbnail is a texture of that size, ready as soon as it is asked for.
    /// </summary>
    public static class ThumbnailManager
    {
        public class ThumbnailInfo
        {
            internal Common.Resource.Texture texture;

            public bool IsCreated => texture != null;

            public Common.Resource.Texture GetTexture()
            {
                return texture;
            }
        }

        public static ThumbnailInfo CreateThumbnail(int width, int height, Guid graphic, bool isAnimation)
        {
            var native = new SharpBrimeTix.Texture();
            native.create(width, height);
            var texture = new Common.Resource.Texture();
            texture.attachTexture(native);
            return new ThumbnailInfo { texture = texture };
        }

        public static void ReleaseThumbnail(ThumbnailInfo info)
        {
            info.texture?.attachTexture(null);
            info.texture = null;
        }

        /// <summary>
        /// The lighting a thumbnail is rendered with: a clear background, white light.
        /// </summary>
        public static void SetNormalBaseRenderingEnviroment(GameView gv)
        {
            gv.setBackGroundColor(new Color());
            gv.setAmbientLight(new Color { r = 0.5f, g = 0.5f, b = 0.5f, a = 1 });
            gv.setDirectionalLightColor(new Color { r = 1, g = 1, b = 1, a = 1 });
        }
    }
}
