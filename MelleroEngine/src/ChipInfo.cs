/*
 * Builds file names for a map chip's normal and mask images, loads chip sheets and resamples them.
 * rescale walks a sheet in srcUnit-sized chips. It shrinks each chip with an area average
 * (scaledChip) or enlarges it with bilinear sampling (scaledChipZoom), then writes it into a grid
 * of padded cells through copy. Each pixel is a packed uint whose channels are split per byte,
 * handled one at a time and repacked in the same byte order. ChipInfo and StairInfo only pass
 * their constructor arguments on to ChipInfoBase.
 */
using System.IO;
using SharpBrimeTix;

namespace Mellero.Engine
{
    public class ChipUtil
    {
        /// <summary>
        /// With forStair, a non-empty stairsNormalMap wins. Otherwise the chip's normalMap is used,
        /// even for stairs. When both are empty, a name is built beside the image file.
        /// </summary>
        public static string getNormalImageName(Common.Resource.MapChip mc, bool forStair = false)
        {
            if (forStair && !string.IsNullOrEmpty(mc.stairsNormalMap))
                return mc.stairsNormalMap;

            if (!string.IsNullOrEmpty(mc.normalMap))
                return mc.normalMap;

            // Example: "chips/grass.png" gives "chips", the platform separator, then
            // "grass_normal.png". The stairs file path is used instead when forStair is set.
            var path = forStair ? mc.stairsFilePath : mc.path;
            return Path.GetDirectoryName(path)
                + Path.DirectorySeparatorChar
                + Path.GetFileNameWithoutExtension(path)
                + "_normal"
                + Path.GetExtension(path);
        }

        /// <summary>
        /// Same lookup order as getNormalImageName, using the mask fields and a "_mask" suffix.
        /// </summary>
        public static string getMaskImageName(Common.Resource.MapChip mc, bool forStair = false)
        {
            if (forStair && !string.IsNullOrEmpty(mc.stairsMaskMap))
                return mc.stairsMaskMap;

            if (!string.IsNullOrEmpty(mc.maskMap))
                return mc.maskMap;

            var path = forStair ? mc.stairsFilePath : mc.path;
            return Path.GetDirectoryName(path)
                + Path.DirectorySeparatorChar
                + Path.GetFileNameWithoutExtension(path)
                + "_mask"
                + Path.GetExtension(path);
        }

        /// <summary>
        /// When the file is absent, the method returns null and width and height stay 0. Otherwise
        /// Texture.getColor fills the array and both sizes.
        /// </summary>
        public static uint[] getImage(string path, out int width, out int height)
        {
            width = 0;
            height = 0;

            if (!Common.FileUtil.Exists(path))
                return null;
            
            uint[] ret = null;
            Texture.getColor(path, ref ret, ref width, ref height);

            return ret;
        }

        /// <summary>
        /// Clamps a channel to 0..255; values in between are truncated, not rounded.
        /// </summary>
        static byte tobyte(float b)
        {
            if (b >= 255.0f) return 255;
            if (b <= 0) return 0;
            return (byte)b;
        }

        /// <summary>
        /// Box filter: averages every source pixel from truncated x0 up to truncated x1
        /// (exclusive), and likewise for y, offset by origin. Each channel adds value times 1/area,
        /// so the sum is the mean. Example: with zoom 2, output pixel (1,0) reads x 2..3 and y
        /// 0..1, four pixels each weighted 0.25.
        /// </summary>
        static uint scaledChipZoomInSub(uint[] src, int stride, int origin, int srcUnit, float x0, float x1, float y0, float y1)
        {
            float num = ((int)x1 - (int)x0) * ((int)y1 - (int)y0);
            var rgba = new float[4];
            var numReverse = 1.0f / num;
            for (int y = (int)y0; y < (int)y1; ++y)
            {
                for (int x = (int)x0; x < (int)x1; ++x)
                {
                    uint color = src[y * stride + x + origin];
                    rgba[0] += ((color >> 0) & 0xff) * numReverse;
                    rgba[1] += ((color >> 8) & 0xff) * numReverse;
                    rgba[2] += ((color >> 16) & 0xff) * numReverse;
                    rgba[3] += ((color >> 24) & 0xff) * numReverse;
                }
            }
            return (uint)tobyte(rgba[0]) | ((uint)tobyte(rgba[1]) << 8) | ((uint)tobyte(rgba[2]) << 16) | ((uint)tobyte(rgba[3]) << 24);
        }

        /// <summary>
        /// Shrinks one srcUnit-square chip, starting at origin in a sheet of width stride, to a
        /// dstUnit square. Output pixel x covers the source span x*zoom to (x+1)*zoom.
        /// </summary>
        public static uint[] scaledChip(uint[] src, int stride, int origin, int dstUnit, int srcUnit)
        {
            uint[] ret = new uint[dstUnit * dstUnit];
            var zoom = (float)srcUnit / (float)dstUnit;

            for (int y = 0; y < dstUnit; ++y)
            {
                var y1 = y * zoom;
                var y2 = (y + 1) * zoom;
                for (int x = 0; x < dstUnit; ++x)
                {
                    var x1 = x * zoom;
                    var x2 = (x + 1) * zoom;
                    ret[y * dstUnit + x] = scaledChipZoomInSub(src, stride, origin, srcUnit, x1, x2, y1, y2);
                }
            }

            return ret;
        }

        /// <summary>
        /// Blends one channel: mixes the top pair and the bottom pair by u, then the two results by
        /// v, truncates, and keeps the low 8 bits.
        /// </summary>
        static uint mixCore(uint _r0, uint _r1, uint _r2, uint _r3, float u, float v)
        {
            var r0 = _r0 * (1 - u) + _r1 * u;
            var r1 = _r2 * (1 - u) + _r3 * u;
            return ((uint)(r0 * (1 - v) + r1 * v)) & 0xff;
        }

        static uint scaledChipZoomSub(uint[] src, int srcUnit, float x0, float y0, int origin, int srcStride)
        {
            // At the chip's last column or row, the right or lower neighbour falls back to the
            // same pixel, so sampling stays inside the chip.
            int ex = 1, ey = 1;
            if (x0 >= srcUnit - 1) ex = 0;
            if (y0 >= srcUnit - 1) ey = 0;

            uint col0 = src[(int)y0 * srcStride + (int)x0 + origin];
            uint col1 = src[(int)y0 * srcStride + ((int)x0 + ex) + origin];
            uint col2 = src[((int)y0 + ey) * srcStride + (int)x0 + origin];
            uint col3 = src[((int)y0 + ey) * srcStride + ((int)x0 + ex) + origin];

            // The fractional parts are the weights toward the right and lower neighbours.
            var u = x0 % 1.0f;
            var v = y0 % 1.0f;

            var r = mixCore(col0 & 0xff, col1 & 0xff, col2 & 0xff, col3 & 0xff, u, v);
            var g = mixCore(col0 >> 8 & 0xff, col1 >> 8 & 0xff, col2 >> 8 & 0xff, col3 >> 8 & 0xff, u, v);
            var b = mixCore(col0 >> 16 & 0xff, col1 >> 16 & 0xff, col2 >> 16 & 0xff, col3 >> 16 & 0xff, u, v);
            var a = mixCore(col0 >> 24 & 0xff, col1 >> 24 & 0xff, col2 >> 24 & 0xff, col3 >> 24 & 0xff, u, v);

            return r | (g << 8) | (b << 16) | (a << 24);
        }

        /// <summary>
        /// Enlarges a chip, or copies it when the units are equal; output pixel x samples at
        /// x*zoom. Example: srcUnit 16 and dstUnit 32 give zoom 0.5, so x = 3 samples at 1.5, an
        /// even mix of source columns 1 and 2.
        /// </summary>
        public static uint[] scaledChipZoom(uint[] src, int stride, int origin, int dstUnit, int srcUnit)
        {
            uint[] ret = new uint[dstUnit * dstUnit];
            var zoom = (float)srcUnit / (float)(dstUnit);

            for (int y = 0; y < dstUnit; ++y)
            {
                var y0 = y * zoom;
                for (int x = 0; x < dstUnit; ++x)
                {
                    var x0 = x * zoom;
                    ret[y * dstUnit + x] = scaledChipZoomSub(src, srcUnit, x0, y0, origin, stride);
                }
            }

            return ret;
        }

        /// <summary>
        /// Writes a size-square block from src, read from index 0 with stride sStride, into dst at
        /// origin with stride dStride.
        /// </summary>
        static void copy(uint[] dst, int dStride, int origin, int size, uint[] src, int sStride)
        {
            for (int y = 0; y < size; ++y)
            {
                for (int x = 0; x < size; ++x)
                {
                    dst[y * dStride + x + origin] = src[y * sStride + x];
                }
            }
        }

        public static uint[] rescale(uint[] src, int width, int height, int dstUnit, int srcUnit)
        {
            if (src == null)
                return null;

            // Integer division drops any partial chip at the right or bottom edge.
            var numW = width / srcUnit;
            var numH = height / srcUnit;
            // Each cell is dstUnit plus 2 pixels wide. Example: dstUnit 16 with 4 chips across
            // gives 18-pixel cells and an imgWidth of 72.
            const int pad = 2;
            int unit = dstUnit + pad;
            int imgWidth = numW * unit;
            int imgHeight = numH * unit;

            var ret = new uint[imgWidth * imgHeight];

            for (int y = 0; y < numH; ++y)
            {
                for (int x = 0; x < numW; ++x)
                {
                    uint[] chip = null;
                    // Shrinking uses the area average; equal or larger sizes use bilinear
                    // sampling.
                    if (srcUnit > dstUnit)
                        chip = scaledChip(src, width, y * srcUnit * width + x * srcUnit, dstUnit, srcUnit);
                    else
                        chip = scaledChipZoom(src, width, y * srcUnit * width + x * srcUnit, dstUnit, srcUnit);

                    int sorigin = y * unit * imgWidth + x * unit;

                    // Nine copies at (x,y) offsets from 0 to 2 fill the cell. The last copy, at
                    // (1,1), centres the chip, leaving a one-pixel ring that repeats each edge
                    // pixel outward, with the corners taken from the chip's corners. The (1,1)
                    // copy must stay last, or a later shifted copy would overwrite part of the
                    // centre.
                    copy(ret, imgWidth, sorigin, dstUnit, chip, dstUnit);
                    copy(ret, imgWidth, sorigin + pad, dstUnit, chip, dstUnit);
                    copy(ret, imgWidth, sorigin + pad * imgWidth, dstUnit, chip, dstUnit);
                    copy(ret, imgWidth, sorigin + pad * imgWidth + pad, dstUnit, chip, dstUnit);
                    copy(ret, imgWidth, sorigin + 1, dstUnit, chip, dstUnit);
                    copy(ret, imgWidth, sorigin + imgWidth, dstUnit, chip, dstUnit);
                    copy(ret, imgWidth, sorigin + imgWidth + pad, dstUnit, chip, dstUnit);
                    copy(ret, imgWidth, sorigin + pad * imgWidth + 1, dstUnit, chip, dstUnit);
                    copy(ret, imgWidth, sorigin + imgWidth + 1, dstUnit, chip, dstUnit);
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Adds no members; the chip, index and unit go straight to ChipInfoBase.
    /// </summary>
    public class ChipInfo : ChipInfoBase
    {
        public ChipInfo(Common.Resource.MapChip i, int idx, int unit)
            : base(i, idx, unit)
        { }
    }

    /// <summary>
    /// Forwards its arguments the same way as ChipInfo, but as a separate type.
    /// </summary>
    public class StairInfo : ChipInfoBase
    {
        public StairInfo(Common.Resource.MapChip i, int idx, int unit)
            : base(i, idx, unit)
        { }
    }
}
