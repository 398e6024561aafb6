using System;
using System.Linq;
using SharpBrimeTix;

namespace Mellero.Engine
{
    /// <summary>
    /// Pictures of a graphic rendered into a texture of a given size, for menus: the graphic is
    /// shown in a view of its own whose capture is the thumbnail, ready as soon as it is asked for.
    /// </summary>
    public static class ThumbnailManager
    {
        public class ThumbnailInfo
        {
            internal Common.Resource.Texture texture;
            // The view the graphic is rendered in, and what shows the graphic there.
            internal GameView view;
            internal object drawable;

            public bool IsCreated => texture != null;

            public Common.Resource.Texture GetTexture()
            {
                return texture;
            }
        }

        public static ThumbnailInfo CreateThumbnail(int width, int height, Guid graphic, bool isAnimation)
        {
            var info = new ThumbnailInfo { view = new GameView(), texture = new Common.Resource.Texture() };
            SetNormalBaseRenderingEnviroment(info.view);
            info.view.setViewportSize(width, height);
            info.view.addCaptureFrame(width, height);
            GameMain.instance.gameView.addSubGameView(info.view, SubGameViewDrawTrigger.SYSTEM);
            var grp = Common.Catalog.sInstance?.getItemFromGuid(graphic) as Common.Resource.GfxResourceBase;
            info.drawable = EventEngine.loadGraphicImpl(grp, null);
            // A 2D character shows its first motion.
            (info.drawable as MapBillboard)?.play((grp.gfxResourceId.getResource() as Common.Resource.SliceAnimationSet).items.FirstOrDefault()?.name ?? "");
            info.texture.attachTexture(info.view.getCaptureColorTexture());
            return info;
        }

        public static void ReleaseThumbnail(ThumbnailInfo info)
        {
            GameMain.instance.gameView.removeSubGameView(info.view);
            (info.drawable as MapBillboard)?.finalize();
            (info.drawable as ModelInstance)?.Dispose();
            (info.drawable as ParticleInstance)?.Release();
            info.texture?.getTexture()?.Release();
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
