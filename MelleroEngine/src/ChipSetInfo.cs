using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Texture = SharpBrimeTix.Texture;

namespace Mellero.Engine
{
    /// <summary>
    /// A chip of the map's chip set: the chip and its slot in the chip textures.
    /// </summary>
    public class ChipInfoBase
    {
        public MapChip info;
        public int index;
        public int unit;
        // The frame shown of an animated chip (an image of frames stacked top to bottom).
        public int frame;

        public ChipInfoBase(MapChip i, int idx, int unit)
        {
            info = i;
            index = idx;
            this.unit = unit;
        }
    }

    /// <summary>
    /// The chips a map uses, laid out in the colour, normal and mask textures the terrain is drawn
    /// with: ATLAS_COLUMNS slots a row, each unit pixels plus a border of two.
    /// </summary>
    public class ChipSetInfo
    {
        const int ATLAS_COLUMNS = 16;
        const int PAD = 2;

        public List<ChipInfoBase> chipVariations = new List<ChipInfoBase>();
        int unit = 64;
        int atlasRows;
        Dictionary<Guid, Microsoft.Xna.Framework.Color> representativeColors = new Dictionary<Guid, Microsoft.Xna.Framework.Color>();

        public void setUnit(int unit)
        {
            this.unit = unit;
        }

        /// <summary>
        /// Lists the map's ground and stair chips and makes the three textures. Returns true when
        /// the textures have more rows than the last build, so the geometry's texture coordinates
        /// must be made again.
        /// </summary>
        public bool build(Map map, out Texture colTexture, out Texture nrmTexture, out Texture mskTexture, bool forEditor)
        {
            chipVariations.Clear();
            foreach (var entry in map.getChipList().OrderBy(x => x.Key))
            {
                var chip = Catalog.sInstance?.getItemFromGuid<MapChip>(entry.Value);
                if (chip != null)
                    chipVariations.Add(new ChipInfo(chip, entry.Key, unit));
            }
            foreach (var entry in map.getStairList().OrderBy(x => x.Key))
            {
                var chip = Catalog.sInstance?.getItemFromGuid<MapChip>(entry.Value);
                if (chip != null)
                    chipVariations.Add(new StairInfo(chip, entry.Key, unit));
            }

            int rows = Math.Max(1, (chipVariations.Count + ATLAS_COLUMNS - 1) / ATLAS_COLUMNS);
            bool expand = rows > atlasRows;
            atlasRows = rows;
            colTexture = createAtlas();
            nrmTexture = createAtlas();
            mskTexture = createAtlas();
            return expand;
        }

        Texture createAtlas()
        {
            var texture = new Texture();
            texture.create(ATLAS_COLUMNS * (unit + PAD), atlasRows * (unit + PAD));
            return texture;
        }

        /// <summary>
        /// Steps every animated ground chip to its next frame and writes that frame into its slot
        /// of the three textures (rows counted from the bottom, height being the textures' height).
        /// </summary>
        public void animateOne(int height, Texture colTexture, Texture nrmTexture, Texture mskTexture)
        {
            for (int slot = 0; slot < chipVariations.Count; slot++)
            {
                var chip = chipVariations[slot] as ChipInfo;
                if (chip == null)
                    continue;
                var pixels = ChipUtil.getImage(chip.info.path, out int width, out int imageHeight);
                int frames = width == 0 ? 0 : imageHeight / width;
                if (frames < 2)
                    continue;
                chip.frame = (chip.frame + 1) % frames;
                var images = new[] { chip.info.path, ChipUtil.getNormalImageName(chip.info), ChipUtil.getMaskImageName(chip.info) };
                var textures = new[] { colTexture, nrmTexture, mskTexture };
                for (int i = 0; i < textures.Length; i++)
                {
                    pixels = ChipUtil.getImage(images[i], out width, out imageHeight);
                    if (pixels == null || imageHeight / width != frames)
                        continue;
                    // The frames scaled to the unit, each with its border, one under the other.
                    var cells = ChipUtil.rescale(pixels, width, imageHeight, unit, width);
                    int x = slot % ATLAS_COLUMNS * (unit + PAD);
                    int y = height - (slot / ATLAS_COLUMNS + 1) * (unit + PAD);
                    textures[i].storeSubPixel2DDelay(x, y, unit + PAD, unit + PAD, cells, SharpBrimeTix.TEXTUREFFORMAT.TEXTUREFORMAT_A8R8G8B8_32, 0, chip.frame % frames * (unit + PAD), unit + PAD, 0);
                    textures[i].apply();
                }
            }
        }

        /// <summary>
        /// The average colour of the chip's image; black when it has none.
        /// </summary>
        public Microsoft.Xna.Framework.Color getTerrainReplesentativeColor(Guid chipGuid)
        {
            if (representativeColors.TryGetValue(chipGuid, out var color))
                return color;
            var chip = Catalog.sInstance?.getItemFromGuid<MapChip>(chipGuid);
            var pixels = chip == null ? null : ChipUtil.getImage(chip.path, out int width, out int height);
            long r = 0, g = 0, b = 0;
            if (pixels != null && pixels.Length > 0)
            {
                foreach (uint p in pixels)
                {
                    r += p & 0xff;
                    g += (p >> 8) & 0xff;
                    b += (p >> 16) & 0xff;
                }
                color = new Microsoft.Xna.Framework.Color((int)(r / pixels.Length), (int)(g / pixels.Length), (int)(b / pixels.Length));
            }
            else
            {
                color = new Microsoft.Xna.Framework.Color(0, 0, 0);
            }
            representativeColors[chipGuid] = color;
            return color;
        }

        /// <summary>
        /// The map as a picture, one pixel a cell in its chip's colour.
        /// </summary>
        public Bitmap exportMapTexture(Map map)
        {
            var bmp = new Bitmap(Math.Max(1, map.Width), Math.Max(1, map.Height));
            for (int z = 0; z < map.Height; z++)
            {
                for (int x = 0; x < map.Width; x++)
                {
                    if (!map.getChipList().TryGetValue(map.getTerrainAttrib(x, z), out var guid))
                        continue;
                    var c = getTerrainReplesentativeColor(guid);
                    bmp.SetPixel(x, z, System.Drawing.Color.FromArgb(c.R, c.G, c.B));
                }
            }
            return bmp;
        }

        public List<Bitmap> getMapTextures(Map map)
        {
            return new List<Bitmap> { exportMapTexture(map) };
        }

        public void Reset()
        {
            chipVariations.Clear();
            atlasRows = 0;
        }

        public void Release()
        {
            Reset();
            representativeColors.Clear();
        }
    }
}
