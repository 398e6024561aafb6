/*
 * Represents a colour as hue in degrees plus saturation and value from 0 to 1, converts it to and
 * from System.Drawing.Color, and holds static bitmap filters. AdjustColorValue reads four static
 * tuning fields shared by every caller. InitializeAdjustColorValueParam overwrites those fields
 * and ResetAdjustColorValueParam restores their defaults. Each bitmap method locks the source and
 * a new 32bpp ARGB destination of equal size, walks each row from Scan0 at y times Stride, writes
 * bytes in B, G, R, A order, unlocks both and returns the new bitmap, leaving the source pixels as
 * they were. The Color and float MultiplyColor overloads and ReverseColor only build a ColorMatrix
 * and pass it to the matrix overload.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;

namespace ObvoNix.Util
{
    /// <summary>
    /// HSVデータクラス.
    /// </summary>
    public class HsvColor
    {
        /// <summary>
        /// H値
        /// (0°～360°)
        /// </summary>
        public float H { get; set; }
        /// <summary>
        /// S値
        /// (0以上1以下)
        /// </summary>
        public float S { get; set; }
        /// <summary>
        /// V値
        /// (0以上1以下)
        /// </summary>
        public float V { get; set; }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public HsvColor()
        {
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public HsvColor(float inH, float inS, float inV)
        {
            // Hue must stay below 360 because ToColor maps 360 to sector 6, which its switch
            // rejects; the parameterless constructor and the property setters skip these checks
            // entirely.
            if (inH < 0F || 360F <= inH) throw new ArgumentException("Rangr:0 <= H < 360");
            if (inS < 0F || 1F < inS) throw new ArgumentException("Rangr:0 <= S <= 1");
            if (inV < 0F || 1F < inV) throw new ArgumentException("Rangr:0 <= V <= 1");

            this.H = inH;
            this.S = inS;
            this.V = inV;
        }

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public HsvColor(Color inColor)
        {
            // Alpha is dropped here; only the RGB channels, scaled to 0..1, feed the conversion.
            var r = inColor.R / 255F;
            var g = inColor.G / 255F;
            var b = inColor.B / 255F;

            var max = Math.Max(r, Math.Max(g, b));
            var min = Math.Min(r, Math.Min(g, b));

            this.V = max;

            // Gray colours, with all channels equal, have no defined hue, so hue and saturation
            // are both fixed at 0 and only V carries the brightness; returning here also avoids
            // dividing by a zero abs below.
            if (max == min)
            {
                this.H = 0F;
                this.S = 0F;
                return;
            }

            var abs = max - min;

            // Hue is first measured in sixths, starting from the dominant channel: red gives
            // -1..1, green 1..3 and blue 3..5. Example (255, 128, 0): r=1, g≈0.502, b=0, so max=r
            // and abs=1, which gives H=0.502, times 60 about 30.1, and S = 1/1 = 1.
            if (max == r) this.H = (g - b) / abs;
            else if (max == g) this.H = (b - r) / abs + 2F;
            else this.H = (r - g) / abs + 4F;

            this.H *= 60F;
            // Red-dominant colours leaning toward blue come out negative; for (255, 0, 128) the
            // hue is about -30.1 and wraps to 329.9, keeping H in the range from 0 up to but
            // excluding 360.
            if (this.H < 0F) this.H += 360F;

            this.S = abs / max;
        }

        /// <summary>
        /// HSVデータをColorデータに変換.
        /// </summary>
        public Color ToColor()
        {
            // This is the sextant conversion: i is the 60-degree sector and f the position inside
            // it. x is the lowest channel and V the highest. y is the middle channel, which rises
            // through even sectors and falls through odd ones.
            float r, g, b;
            if (this.S == 0F)
            {
                r = this.V;
                g = this.V;
                b = this.V;
            }
            else
            {
                float ir = this.H / 60F;
                var i = (int)Math.Floor(ir);
                var f = ir - i;
                var x = this.V * (1F - this.S);
                float y;
                if ((i % 2) == 0)
                {
                    y = this.V * (1F - (1F - f) * this.S);
                }
                else
                {
                    y = this.V * (1F - f * this.S);
                }

                // Example H=30, S=1, V=1: ir=0.5, i=0, f=0.5, x=0 and y=1*(1-0.5)=0.5, so case 0
                // gives r=1, g=0.5, b=0, which rounds to (255, 128, 0). A hue of 360 or more gives
                // an i of 6 or more, and a negative hue gives a negative i; both reach the default
                // and throw.
                switch (i)
                {
                    case 0: r = this.V; g = y; b = x; break;
                    case 1: r = y; g = this.V; b = x; break;
                    case 2: r = x; g = this.V; b = y; break;
                    case 3: r = x; g = y; b = this.V; break;
                    case 4: r = y; g = x; b = this.V; break;
                    case 5: r = this.V; g = x; b = y; break;
                    default: throw new ArgumentException("Invalid Hue");
                };
            }

            // The three-argument FromArgb makes the result fully opaque and throws when V or S
            // outside 0..1 push a channel past 0..255. Math.Round rounds halves to even, so 127.5
            // becomes 128.
            return Color.FromArgb((int)Math.Round(r * 255F), (int)Math.Round(g * 255F), (int)Math.Round(b * 255F));
        }

        ///<summary>
        /// 明度色を調整する閾値と値をデフォルトの状態に戻す.
        /// </summary>
        public static void ResetAdjustColorValueParam()
        {
            // Reapplies the built-in defaults: value threshold 0.8, value 1, saturation difference
            // threshold 0.2 and saturation difference 0.5.
            InitializeAdjustColorValueParam(defaultValueThreshold, defaultValue, defaultSaturationDiffThreshold, defaultSaturationDiff);
        }

        /// <summary>
        /// 明度色を調整する閾値と値をセットする.
        /// </summary>
        /// <param name="inValueThreshold">明度色を調整する閾値(0～1)</param>
        /// <param name="inValue">明度を調整する際の値(0～1)</param>
        /// <param name="inSaturationDiffThreshold">彩度色を調整する閾値(0～1)</param>
        /// <param name="inSaturationDiff">彩度を調整する際の値(0～1)</param>
        public static void InitializeAdjustColorValueParam(float inValueThreshold, float inValue, float inSaturationDiffThreshold, float inSaturationDiff)
        {
            // The values are stored without range checks and apply to every later AdjustColorValue
            // call in the process, including the per-pixel calls made by the bitmap overload.
            valueThreshold = inValueThreshold;
            value = inValue;
            saturationDiffThreshold = inSaturationDiffThreshold;
            saturationDiff = inSaturationDiff;
        }

        /// <summary>
        /// 色を背景色に合わせて調整する.
        /// </summary>
        /// <param name="inColor">調整する色</param>
        /// <param name="inBackHsvColor">背景色</param>
        public static Color AdjustColorValue(Color inColor, HsvColor inBackHsvColor)
        {
            // The foreground is converted into a new HSV object; the background object passed in
            // is only read, so callers can reuse it across many pixels.
            HsvColor hsvColor = new HsvColor(inColor);
            bool isChanged = false;

            // A dark background, with V below the threshold (default 0.8), forces the foreground
            // brightness to the configured value. With the defaults, a foreground on a background
            // of V=0.3 is raised to full brightness V=1.
            if (inBackHsvColor.V < valueThreshold)
            {
                hsvColor.V = value;
                isChanged = true;
            }

            if (Math.Abs(inBackHsvColor.S - hsvColor.S) < saturationDiffThreshold)    // 背景が青の場合青の選択を薄くしたい
            {
                // When the two saturations are close, the smaller of the two minus saturationDiff,
                // floored at 0, becomes the new saturation. Example with the defaults: foreground
                // S=0.9 and background S=0.8 differ by 0.1, below 0.2, so S = max(0, min(0.4,
                // 0.3)) = 0.3. Two fully gray colours are skipped, since there is nothing to
                // desaturate.
                if (!(inBackHsvColor.S == 0F && hsvColor.S == 0F))
                {
                    hsvColor.S = Math.Max(0F, Math.Min(hsvColor.S - saturationDiff, inBackHsvColor.S - saturationDiff));
                    isChanged = true;
                }
            }

            // An untouched colour is returned exactly as given, alpha included; a changed colour
            // goes through ToColor and comes back opaque.
            if (!isChanged)
            {
                return inColor;
            }

            return hsvColor.ToColor();
        }

        /// <summary>
        /// 色を背景色に合わせて調整する.
        /// </summary>
        /// <param name="inColor">調整する色</param>
        /// <param name="inBackColor">背景色</param>
        public static Color AdjustColorValue(Color inColor, Color inBackColor)
        {
            // This overload converts the background on every call; the bitmap overload converts it
            // once and calls the HsvColor overload for each pixel.
            return AdjustColorValue(inColor, new HsvColor(inBackColor));
        }

        /// <summary>
        /// ビットマップの色を背景色に合わせて調整する.
        /// </summary>
        /// <param name="inSrcBitmap">調整元ビットマップ</param>
        /// <param name="inBackColor">背景色</param>
        public static unsafe Bitmap AdjustColorValue(Bitmap inSrcBitmap, Color inBackColor)
        {
            // Locking with Format32bppArgb makes GDI+ present the source in that layout whatever
            // its own pixel format, so the fixed 4-byte stepping below holds for any input.
            Bitmap destBitmap = new Bitmap(inSrcBitmap.Width, inSrcBitmap.Height, PixelFormat.Format32bppArgb);

            BitmapData srcBmpData = inSrcBitmap.LockBits(new Rectangle(Point.Empty, inSrcBitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData destBmpData = destBitmap.LockBits(new Rectangle(Point.Empty, destBitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            // The background is converted once and reused for every pixel.
            HsvColor srcHsv = new HsvColor(inBackColor);

            byte* src = (byte*)srcBmpData.Scan0.ToPointer();
            byte* dest = (byte*)destBmpData.Scan0.ToPointer();

            for (int y = 0; y < inSrcBitmap.Height; y++)
            {
                // Each row starts at y times Stride rather than y times width times 4, because
                // GDI+ may pad rows.
                byte* src2 = &src[y * srcBmpData.Stride];
                byte* dest2 = &dest[y * destBmpData.Stride];

                for (int x = 0; x < inSrcBitmap.Width; x++)
                {
                    // Format32bppArgb keeps the bytes in B, G, R, A order in memory; src2 moves
                    // past the alpha byte only when that byte is copied at the end of the inner
                    // loop.
                    byte b = *src2++;
                    byte g = *src2++;
                    byte r = *src2++;

                    var c = Color.FromArgb(r, g, b);

                    // AdjustColorValue returns an opaque colour whenever it changes something, so
                    // the source alpha byte is written back separately to keep transparency.
                    c = AdjustColorValue(c, srcHsv);

                    *dest2++ = c.B;
                    *dest2++ = c.G;
                    *dest2++ = c.R;
                    *dest2++ = *src2++; // アルファ値
                }
            }

            inSrcBitmap.UnlockBits(srcBmpData);
            destBitmap.UnlockBits(destBmpData);

            return destBitmap;
        }

        /// <summary>
        /// ビットマップの色を指定の色に変更する.
        /// </summary>
        /// <param name="inSrcBitmap">調整元ビットマップ(調整元ビットマップと結果ビットマップのアルファ値は同じになります)</param>
        /// <param name="inNewColor">新しい色</param>
        public static unsafe Bitmap ChangeColor(Bitmap inSrcBitmap, Color inNewColor)
        {
            // Every pixel's RGB becomes the RGB of inNewColor while the pixel keeps its own alpha,
            // so the outline of a transparent icon survives; the alpha of inNewColor is not used.
            Bitmap destBitmap = new Bitmap(inSrcBitmap.Width, inSrcBitmap.Height, PixelFormat.Format32bppArgb);

            BitmapData srcBmpData = inSrcBitmap.LockBits(new Rectangle(Point.Empty, inSrcBitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData destBmpData = destBitmap.LockBits(new Rectangle(Point.Empty, destBitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            byte* src = (byte*)srcBmpData.Scan0.ToPointer();
            byte* dest = (byte*)destBmpData.Scan0.ToPointer();

            for (int y = 0; y < inSrcBitmap.Height; y++)
            {
                byte* src2 = &src[y * srcBmpData.Stride];
                byte* dest2 = &dest[y * destBmpData.Stride];

                for (int x = 0; x < inSrcBitmap.Width; x++)
                {
                    byte b = *src2++;
                    byte g = *src2++;
                    byte r = *src2++;

                    *dest2++ = inNewColor.B;
                    *dest2++ = inNewColor.G;
                    *dest2++ = inNewColor.R;
                    *dest2++ = *src2++; // アルファ値
                }
            }

            inSrcBitmap.UnlockBits(srcBmpData);
            destBitmap.UnlockBits(destBmpData);

            return destBitmap;
        }

        /// <summary>
        /// ビットマップの色を掛ける.
        /// </summary>
        /// <param name="inSrcBitmap">調整元ビットマップ</param>
        /// <param name="inColorMatrix">掛ける色</param>
        /// <param name="inGrayScaleOnly">グレースケールのみ有効にするか</param>
        public static unsafe Bitmap MultiplyColor(Bitmap inSrcBitmap, ColorMatrix inColorMatrix, bool inGrayScaleOnly = false)
        {
            // The matrix is applied to raw byte values 0..255, not 0..1 fractions. Each output
            // channel is [r, g, b, a, 1] times one matrix column: column 0 gives red, 1 green, 2
            // blue and 3 alpha, and row 4 adds an offset in byte units. Results are cast straight
            // to byte.
            Bitmap destBitmap = new Bitmap(inSrcBitmap.Width, inSrcBitmap.Height, PixelFormat.Format32bppArgb);

            BitmapData srcBmpData = inSrcBitmap.LockBits(new Rectangle(Point.Empty, inSrcBitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData destBmpData = destBitmap.LockBits(new Rectangle(Point.Empty, destBitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            byte* src = (byte*)srcBmpData.Scan0.ToPointer();
            byte* dest = (byte*)destBmpData.Scan0.ToPointer();

            for (int y = 0; y < inSrcBitmap.Height; y++)
            {
                byte* src2 = &src[y * srcBmpData.Stride];
                byte* dest2 = &dest[y * destBmpData.Stride];

                for (int x = 0; x < inSrcBitmap.Width; x++)
                {
                    byte b = *src2++;
                    byte g = *src2++;
                    byte r = *src2++;
                    byte a = *src2++;
                    
                    // With inGrayScaleOnly set, only pixels whose three colour channels are equal
                    // are transformed; coloured pixels are copied unchanged.
                    if (!inGrayScaleOnly || (r == g && r == b))
                    {
                        // one is the constant fifth vector component that picks up the translation
                        // row.
                        int one = 1;

                        *dest2++ = (byte)(r * inColorMatrix.Matrix02 + g * inColorMatrix.Matrix12 + b * inColorMatrix.Matrix22 + a * inColorMatrix.Matrix32 + one * inColorMatrix.Matrix42); // 青
                        *dest2++ = (byte)(r * inColorMatrix.Matrix01 + g * inColorMatrix.Matrix11 + b * inColorMatrix.Matrix21 + a * inColorMatrix.Matrix31 + one * inColorMatrix.Matrix41); // 緑
                        *dest2++ = (byte)(r * inColorMatrix.Matrix00 + g * inColorMatrix.Matrix10 + b * inColorMatrix.Matrix20 + a * inColorMatrix.Matrix30 + one * inColorMatrix.Matrix40); // 赤
                        *dest2++ = (byte)(r * inColorMatrix.Matrix03 + g * inColorMatrix.Matrix13 + b * inColorMatrix.Matrix23 + a * inColorMatrix.Matrix33 + one * inColorMatrix.Matrix43); // アルファ
                    }
                    else
                    {
                        *dest2++ = b;
                        *dest2++ = g;
                        *dest2++ = r;
                        *dest2++ = a; // アルファ値
                    }
                }
            }

            inSrcBitmap.UnlockBits(srcBmpData);
            destBitmap.UnlockBits(destBmpData);

            return destBitmap;
        }

        /// <summary>
        /// ビットマップの色を掛ける.
        /// </summary>
        /// <param name="inSrcBitmap">調整元ビットマップ</param>
        /// <param name="inColor">掛ける色</param>
        public static Bitmap MultiplyColor(Bitmap inSrcBitmap, Color inColor)
        {
            // Builds a diagonal matrix that scales each channel by the colour's fraction. Example:
            // inColor (255, 128, 0, 255) gives factors 1, about 0.502, 0 and 1, so pixel (200,
            // 200, 200) becomes (200, 100, 0) after byte truncation, with alpha unchanged.
            var r = inColor.R / 255F;
            var g = inColor.G / 255F;
            var b = inColor.B / 255F;
            var a = inColor.A / 255F;

            var cm = new ColorMatrix(
                new float[][]
                {
                    new float[] { r, 0, 0, 0, 0 },
                    new float[] { 0, g, 0, 0, 0 },
                    new float[] { 0, 0, b, 0, 0 },
                    new float[] { 0, 0, 0, a, 0 },
                    new float[5], // 移動行
                });

            return MultiplyColor(inSrcBitmap, cm, false);
        }

        /// <summary>
        /// ビットマップの色を掛ける.
        /// </summary>
        /// <param name="inSrcBitmap">調整元ビットマップ</param>
        /// <param name="inRGB">掛ける色</param>
        public static Bitmap MultiplyColor(Bitmap inSrcBitmap, float inRGB)
        {
            // Scales red, green and blue by the same factor and keeps alpha at factor 1; for
            // example, 0.5 turns (200, 100, 40) into (100, 50, 20).
            var cm = new ColorMatrix(
                new float[][]
                {
                    new float[] { inRGB, 0     , 0     , 0, 0 },
                    new float[] { 0     , inRGB, 0     , 0, 0 },
                    new float[] { 0     , 0    , inRGB, 0, 0 },
                    new float[] { 0     , 0    , 0     , 1, 0 },
                    new float[5], // 移動行
                });

            return MultiplyColor(inSrcBitmap, cm, false);
        }

        /// <summary>
        /// ビットマップの色を反転.
        /// </summary>
        /// <param name="inSrcBitmap">反転元ビットマップ</param>
        public static Bitmap ReverseColor(Bitmap inSrcBitmap)
        {
            // Computes -c + 255 on byte values, so channel 200 becomes 200 x -1 + 255 = 55, which
            // is the 255 - c inversion.
            var cm = new ColorMatrix(
                new float[][]
                {
                    new float[] { -1F  , 0   , 0   , 0, 0 },
                    new float[] {  0   , -1F , 0   , 0, 0 },
                    new float[] {  0   , 0   , -1F , 0, 0 },
                    new float[] {  0   , 0   , 0   , 1F, 0 },
                    new float[] { 255F , 255F, 255F, 0, 0 }, // 移動行
                });

            return MultiplyColor(inSrcBitmap, cm, false);
        }

        /// <summary>
        /// ビットマップの色を置き換え.
        /// </summary>
        /// <param name="inSrcBitmap">置き換え元ビットマップ</param>
        /// <param name="inSrcColor">置き換えたい色</param>
        /// <param name="inReplaceColor">置き換わった色</param>
        public static unsafe Bitmap ReplaceColor(Bitmap inSrcBitmap, Color inSrcColor, Color inReplaceColor)
        {
            // A pixel is replaced only when all four channels, alpha included, equal inSrcColor
            // exactly. A pixel that differs only in alpha, or by one step in any channel, is
            // copied as is.
            Bitmap destBitmap = new Bitmap(inSrcBitmap.Width, inSrcBitmap.Height, PixelFormat.Format32bppArgb);

            BitmapData srcBmpData = inSrcBitmap.LockBits(new Rectangle(Point.Empty, inSrcBitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            BitmapData destBmpData = destBitmap.LockBits(new Rectangle(Point.Empty, destBitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            byte* src = (byte*)srcBmpData.Scan0.ToPointer();
            byte* dest = (byte*)destBmpData.Scan0.ToPointer();

            // The channels are taken out of the Color structs once, so the loop compares plain
            // bytes.
            byte srcR = inSrcColor.R;
            byte srcG = inSrcColor.G;
            byte srcB = inSrcColor.B;
            byte srcA = inSrcColor.A;

            byte replaceR = inReplaceColor.R;
            byte replaceG = inReplaceColor.G;
            byte replaceB = inReplaceColor.B;
            byte replaceA = inReplaceColor.A;


            for (int y = 0; y < inSrcBitmap.Height; y++)
            {
                byte* src2 = &src[y * srcBmpData.Stride];
                byte* dest2 = &dest[y * destBmpData.Stride];

                for (int x = 0; x < inSrcBitmap.Width; x++)
                {
                    byte b = *src2++;
                    byte g = *src2++;
                    byte r = *src2++;
                    byte a = *src2++;

                    // 1. 一致→置き換え
                    // 2. else→変化なし
                    if (r == srcR && g == srcG && b == srcB && a == srcA)
                    {
                        b = replaceB;
                        g = replaceG;
                        r = replaceR;
                        a = replaceA;
                    }

                    *dest2++ = b;
                    *dest2++ = g;
                    *dest2++ = r;
                    *dest2++ = a;
                }
            }

            inSrcBitmap.UnlockBits(srcBmpData);
            destBitmap.UnlockBits(destBmpData);

            return destBitmap;
        }

        /// <summary>
        /// 明度を調整する閾値のデフォルト値
        /// </summary>
        static private float defaultValueThreshold = 0.8F;
        /// <summary>
        /// 明度を調整する際の値のデフォルト値
        /// </summary>
        static private float defaultValue = 1F;
        /// <summary>
        /// 彩度色を調整する閾値のデフォルト値
        /// </summary>
        static private float defaultSaturationDiffThreshold = 0.2F;
        /// <summary>
        /// 彩度を調整する時の値のデフォルト値
        /// </summary>
        static private float defaultSaturationDiff = 0.5F;

        /// <summary>
        /// 明度を調整する閾値
        /// </summary>
        static private float valueThreshold = defaultValueThreshold;
        /// <summary>
        /// 明度を調整する際の値
        /// </summary>
        static private float value = defaultValue;
        /// <summary>
        /// 彩度色を調整する閾値
        /// </summary>
        static private float saturationDiffThreshold = defaultSaturationDiffThreshold;
        /// <summary>
        /// 彩度を調整する時の値
        /// </summary>
        static private float saturationDiff = defaultSaturationDiff;
    }
}
