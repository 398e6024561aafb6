using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Mellero.Common.Resource
{
    public class Texture : ResourceItem
    {
        // Unnamed 0 of Shape, Filter and Wrap is the ordinary plane, linear filter, repeat.
        public enum Slice { Free, Cut, Slice9, WINDOW, Slice, X2Slice, L12_1_vertically, L12_2_horizontally }
        public enum Shape { Cube = 1, LUT }
        public enum Filter { Nearest = 1 }
        public enum Wrap { Clamp = 1 }
        public enum FillType { none }
        public enum SpriteOrigin { CENTER }

        // The system textures every game can use without adding them.
        public enum CommonTexture
        {
            TITLE, MESSAGE_WINDOW, MESSAGE_ICON, MENU_WINDOW, MENU_CURSOR, MENU_CLOSE, MENU_NEW,
            MENU_LEFT_ARROW, MENU_RIGHT_ARROW, CHOICE, GAUGE, GAUGE_BG, PROGRESS, ITEM_NEW, EQUIP_ICON,
            EquipIcons, PageBack, PageForward, DAMAGEAREA, CHARACTERSBOARDSURFACE, MAP_GIMMICK_ICON,
            REPORT_PANEL, REPORT_PANEL_GREEN, REPORT_PANEL_WHITE,
            BATTLE_3D_COMMMAND, BATTLE_3D_STATUS, BATTLE_CMD_CHOICE, BATTLE_CMD_RUNAWAY, BATTLE_NAME,
            BATTLE_NAMEPANEL, BATTLE_NUMBER, BATTLE_SELECT_CHR,
            INPUT_BG, INPUT_CANCEL_BUTTON, INPUT_CHOICE, INPUT_DEL_BUTTON, INPUT_EXIT_BUTTON, INPUT_SNKAKU,
            INPUT_TEREFON,
            VR_PART01, VR_PART02, VRPAD_A, VRPAD_B, VRPAD_X, VRPAD_Y, VRPAD_UP, VRPAD_DOWN, VRPAD_LEFT,
            VRPAD_RIGHT, VRPAD_LB, VRPAD_RB, VRPAD_LT, VRPAD_RT, VRPAD_LSTICK, VRPAD_LSTICK_BASE,
            VRPAD_LTHUMB, VRPAD_RSTICK, VRPAD_RSTICK_BASE, VRPAD_RTHUMB, VRPAD_START, VRPAD_BACK, VRPAD_HOME,
        }

        public Slice slice;
        public int hsliceParam = 1;
        public int vsliceParam = 1;
        public bool Srgb = true;
        public Shape shape;
        public int sliderMargin;
        public Filter magFilter;
        public Filter minFilter;
        public Wrap wrapU, wrapV, wrapW;
        public FillType fillType;

        // The size of the loaded image, 0 while it is not loaded.
        public int Width => getTexture()?.getWidth() ?? 0;
        public int Height => getTexture()?.getHeight() ?? 0;

        // The size of one cell when the image is cut into hsliceParam by vsliceParam.
        public int GetDivWidth()
        {
            return Width / Math.Max(1, hsliceParam);
        }

        public int GetDivHeight()
        {
            return Height / Math.Max(1, vsliceParam);
        }

        static readonly Dictionary<CommonTexture, Texture> sCommonTextures = new Dictionary<CommonTexture, Texture>();

        // The renderer's texture while the image is loaded (Graphics.LoadImage) or one is attached.
        SharpBrimeTix.Texture texture;

        public void attachTexture(SharpBrimeTix.Texture tex)
        {
            texture = tex;
        }

        public SharpBrimeTix.Texture getTexture()
        {
            return texture;
        }

        // Hands this item's settings to the renderer's texture.
        public void applyToEntity()
        {
            texture?.setSrgb(Srgb);
        }

        // A common texture's Guid follows from its name, so every game refers to it the same way.
        public static Guid GetCommonTextureGuid(CommonTexture type)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("CommonTexture." + type)));
        }

        // The built-in texture item, read from the system resource folder.
        public static Texture getDefaultCommonTexture(CommonTexture type)
        {
            if (!sCommonTextures.TryGetValue(type, out var texture))
            {
                texture = new Texture
                {
                    guId = GetCommonTextureGuid(type),
                    name = type.ToString(),
                    source = ResourceSource.SYSTEM,
                    path = Path.Combine(BinaryReaderWrapper.getExecDir(false), "lib", "sysresource", "common", type + ".png"),
                };
                sCommonTextures[type] = texture;
            }
            return texture;
        }
    }
}
