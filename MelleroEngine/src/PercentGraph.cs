/*
 * Draws a horizontal stacked bar: a white frame, one filled segment per registered value sized by
 * its share of a total, and grey marks at a quarter, half and three quarters of the width. Values
 * and colors come in through RegisterParameter and are used by every later Draw until replaced.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Mellero.Common;

namespace Mellero.Engine
{
    public class PercentGraph
    {
        // 色はデフォルトでこの配列順に用いるよ
        private static readonly Color[] DEFAULT_COLORS =
            {
                Color.Red, new Color( 0,255,0,255 ),
                Color.Blue, Color.Yellow,
                Color.Aqua, new Color( 255,0,255,255 ),
                Color.Beige, Color.Crimson
            };
        // 枠線の色
        private static readonly Color FRAME_COLOR = new Color( 255, 255, 255, 255 );
        // 25%の倍数のところに引かれるであろう線
        private static readonly Color LINE_COLOR = new Color( 160, 160, 160, 255 );
        // 枠の線の太さ
        private const int FRAME_WIDTH = 2;


        public Vector2 Position{ get; set; }

        /// <summary>
        /// Inner width and height of the bar; the frame adds FRAME_WIDTH on the left, right and
        /// top, so the outer box is size.X + 4 wide and size.Y + 2 tall.
        /// </summary>
        private Vector2 size;
        private float totalValue;
        private List<float> elements;
        private List<Color> colors;
        

        /// <summary>
        /// Copies the eight default colors into a fresh list, so a graph given no colors can show
        /// up to eight segments.
        /// </summary>
        private PercentGraph()
        {
            totalValue = 0f;
            elements = new List<float>();
            colors = new List<Color>();
            foreach( Microsoft.Xna.Framework.Color c in DEFAULT_COLORS )
            {
                colors.Add( c );
            }
        }

        public PercentGraph( Vector2 position, Vector2 size )
            : this()
        {
            this.Position = position;
            this.size = size;
        }
        
        /// <summary>
        /// Keeps the given lists themselves rather than copies, so a caller's later changes show at
        /// the next Draw; passing no colors keeps the current palette. colors needs at least as
        /// many entries as elements, since Draw indexes it by segment number.
        /// </summary>
        public void RegisterParameter( float totalValue, List<float> elements, List<Color> colors = null  )
        {
            this.totalValue = totalValue;
            this.elements = elements;
            if (colors != null)
            {
                this.colors = colors;
            }
        }

        public void Draw()
        {
            // Switches to the full-screen viewport and does not restore it; PerformanceDrawer
            // saves and restores its own around this call.
            Graphics.SetViewport( 0, 0, Graphics.ScreenWidth, Graphics.ScreenHeight);
            // ここからGUI描画処理の開始

            // 枠を描く
            Graphics.DrawFillRect( (int)Position.X + FRAME_WIDTH, (int)Position.Y,
                                   (int)size.X, FRAME_WIDTH,
                                   FRAME_COLOR.R, FRAME_COLOR.G, FRAME_COLOR.B, FRAME_COLOR.A );
            Graphics.DrawFillRect( (int)Position.X, (int)Position.Y,
                                   FRAME_WIDTH, (int)size.Y + FRAME_WIDTH,
                                   FRAME_COLOR.R, FRAME_COLOR.G, FRAME_COLOR.B, FRAME_COLOR.A );
            Graphics.DrawFillRect( (int)Position.X + (int)size.X + FRAME_WIDTH, (int)Position.Y,
                                   FRAME_WIDTH, (int)size.Y + FRAME_WIDTH,
                                   FRAME_COLOR.R, FRAME_COLOR.G, FRAME_COLOR.B, FRAME_COLOR.A );
            Graphics.DrawFillRect( (int)Position.X + FRAME_WIDTH, (int)Position.Y + (int)size.Y,
                                   (int)size.X, FRAME_WIDTH,
                                   FRAME_COLOR.R, FRAME_COLOR.G, FRAME_COLOR.B, FRAME_COLOR.A );

            // 要素を描く
            int startX = (int)Position.X;
            int c = 0;
            foreach( float d in elements )
            {
                // The total is shrunk by 0.982 before dividing, so segments come out slightly
                // wider than their plain share: with size.X 120, total 10 and a value of 5, the
                // width is (int)(120 * 5 / 9.82) = 61 instead of 60. Widths are truncated, and
                // each segment starts where the last one ended.
                int width = (int)(size.X * (d / (totalValue * 0.982f)));
                Graphics.DrawFillRect( startX + FRAME_WIDTH, (int)Position.Y + FRAME_WIDTH,
                                       width, (int)size.Y - FRAME_WIDTH,
                                       colors[c].R, colors[c].G, colors[c].B, colors[c].A );
                startX += width;
                c++;
            }

            // 目盛線を引く
            Graphics.DrawFillRect( (int)Position.X + (int)(size.X * 0.25f), (int)Position.Y + FRAME_WIDTH,
                                   1, (int)size.Y - FRAME_WIDTH,
                                   LINE_COLOR.R, LINE_COLOR.G, LINE_COLOR.B, LINE_COLOR.A );
            // The middle mark is FRAME_WIDTH pixels wide and the quarter marks are one pixel; all
            // three are placed from Position.X without the frame offset the segments use.
            Graphics.DrawFillRect( (int)Position.X + (int)(size.X * 0.5f), (int)Position.Y + FRAME_WIDTH,
                                   FRAME_WIDTH, (int)size.Y - FRAME_WIDTH,
                                   LINE_COLOR.R, LINE_COLOR.G, LINE_COLOR.B, LINE_COLOR.A );
            Graphics.DrawFillRect( (int)Position.X + (int)(size.X * 0.75f), (int)Position.Y + FRAME_WIDTH,
                                   1, (int)size.Y - FRAME_WIDTH,
                                   LINE_COLOR.R, LINE_COLOR.G, LINE_COLOR.B, LINE_COLOR.A );
        }
    }
}
