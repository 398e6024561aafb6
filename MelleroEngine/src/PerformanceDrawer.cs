/*
 * Shows an on-screen timing overlay built from ProcessingTimer's logs. Update samples the total
 * time and the per-category update times once per interval. Draw prints those cached values in
 * milliseconds, colored against a 60 fps frame, along with two PercentGraph bars and the camera
 * values held in public static fields. Draw can run every frame, but the numbers it shows change
 * only when Update passes the interval.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using Mellero.Common;

namespace Mellero.Engine
{
    public class PerformanceDrawer
    {
        // ペンディングするY座標オフセット
        private static readonly Vector2 OFFSET_HEIGHT = new Vector2( 0, 20 );
        // グラフのサイズ
        private static readonly Vector2 GRAPGH_SIZE = new Vector2( 120, 15 );
        // テキストの色
        private static readonly Color STRING_COLOR = Color.White;

        private const int OFFSET_GRAPH_POSITION_X = 10;
        // 処理速度用の文字がてんこ盛りなので少し横幅を広げてやるヨ
        private const int OFFSET_WIDTH_TIME_STRING = 70; 

        // 名前の再描画インターバル( 秒で指定する )
        private const float DEFAULT_INTERVAL = 0.33f;

        private const float STRING_SCALE = 0.5f;
        private const float DISTANECE_X_BETWEEN_SENTENCE = 3;   // 文字列と数字で使用した文字列のx座標の位置(微妙に狂うため)
        private const float DISTANECE_FROM_TIME_2_MILLI_SECOND = 150;
        private const string MILLI_SECOND = "ms";
        private const string TOTAL_TIME = "total";
        private const string TOTAL_UPDATE_TIME = "update";
        private const string TOTAL_DRAW_TIME = "draw";

        private TextDrawer textDrawer = new TextDrawer( 0 );
        private PercentGraph percentGraph = new PercentGraph( new Vector2( 100, 100 ), GRAPGH_SIZE );
        private Vector2 position;
        private float elapsedTime;
        private float interval;

        /// <summary>
        /// Milliseconds per UpdateCategoly name; the constructor fills it with every member at
        /// zero, so Update can add into any category key.
        /// </summary>
        private Dictionary<string, float> updateTimes = new Dictionary<string, float>();
        private double totalTime;
        private double totalUpdateTime;

        /// <summary>
        /// Only read here, in Draw's two camera lines.
        /// </summary>
        public static float camX, camY, fovy, dist;

        public static float x, y, z;

        private PerformanceDrawer()
        {
            position = new Vector2( 0, 0 );
            elapsedTime = 0;
            interval = DEFAULT_INTERVAL;
            totalTime = 0;
            totalUpdateTime = 0;

            updateTimes = new Dictionary<string, float>();
            foreach( ProcessingTimer.UpdateCategoly category in Enum.GetValues( typeof( ProcessingTimer.UpdateCategoly ) ) )
            {
                updateTimes.Add( category.ToString(), 0 );
            }
        }

        public PerformanceDrawer( Vector2 position )
            : this()
        {
            this.position = position;
        }

        public PerformanceDrawer( Vector2 position, float interval )
            : this( position )
        {
            this.interval = interval;
        }

        /// <summary>
        /// Time is added up until it reaches interval (0.33 s by default) and is then set to zero
        /// rather than reduced, so any time past the interval is dropped.
        /// </summary>
        public void Update( float elapsedTime )
        {
            this.elapsedTime += elapsedTime;
            if( this.elapsedTime < interval )
            {
                return;
            }
            // 再描画時間を経過した場合のみ以下の処理を有効にしている
            this.elapsedTime = 0;

            // トータル処理時間を取得しておく
            if (ProcessingTimer.GetTotalTimeAsMilliSecond().Count > 0)
            {
                // Only the first entry of the total-time log is shown; the previous value stays
                // when the log is empty.
                totalTime = ProcessingTimer.GetTotalTimeAsMilliSecond()[0].Time;
            }

            // updte処理トータル時間を求める
            totalUpdateTime = 0;
            // Every category is zeroed before summing, so one with no entries this time shows 0
            // rather than an old value.
            foreach ( ProcessingTimer.UpdateCategoly category in Enum.GetValues( typeof( ProcessingTimer.UpdateCategoly ) ) )
            {
                updateTimes[ category.ToString() ] = 0;
            }

            foreach (LogProperty prop in ProcessingTimer.GetUpdateTimeAsMilliSecond())
            {
                totalUpdateTime += prop.Time;
                // Entries with the same name add together. Each logged name must equal an
                // UpdateCategoly member name, since += on the indexer throws KeyNotFoundException
                // for any other key.
                updateTimes[prop.Name] += (float)prop.Time;
            }
        }

        public void Draw()
        {
            // The sprite offset and viewport size are saved here and passed back to SetViewport at
            // the end, undoing the full-screen viewport set by this method and by
            // PercentGraph.Draw.
            float backupX = Graphics.sInstance.mSpriteOffset.X;
            float backupY = Graphics.sInstance.mSpriteOffset.Y;

            int backupW = Graphics.ViewportWidth;
            int backupH = Graphics.ViewportHeight;
            Graphics.SetViewport( 0, 0, Graphics.ScreenWidth, Graphics.ScreenHeight);
            // ここからGUI描画処理の開始
            
            // 一般情報の描画
            Vector2 drawPosition = position;
            List<float> percentElements = new List<float>();
            Graphics.DrawString( 0, "general", drawPosition, STRING_COLOR, STRING_SCALE );
            // Lines step by OFFSET_HEIGHT times STRING_SCALE: 10 pixels for a plain line and 15
            // where the factor is 1.5.
            drawPosition += OFFSET_HEIGHT * 1.5f * STRING_SCALE;

            DrawTime( totalTime, TOTAL_TIME, drawPosition );
            drawPosition += OFFSET_HEIGHT * STRING_SCALE;

            DrawTime( totalUpdateTime, TOTAL_UPDATE_TIME, drawPosition );
            drawPosition += OFFSET_HEIGHT * STRING_SCALE;

            percentElements.Add( (float)totalUpdateTime );

            drawPosition.X = position.X + OFFSET_GRAPH_POSITION_X;
            drawPosition += OFFSET_HEIGHT * 1.5f * STRING_SCALE;
            percentGraph.Position = drawPosition;
            percentGraph.RegisterParameter( (float)totalTime, percentElements );
            percentGraph.Draw();

            drawPosition.X = position.X;
            drawPosition += OFFSET_HEIGHT * 2.0f * STRING_SCALE;
            Graphics.DrawString( 0, TOTAL_UPDATE_TIME, drawPosition, STRING_COLOR, STRING_SCALE );
            drawPosition += OFFSET_HEIGHT * 0.5f * STRING_SCALE;

            // The first graph has already been drawn, so the list can be cleared and reused for
            // the per-category graph.
            percentElements.Clear();
            // update処理の描画
            foreach ( string name in updateTimes.Keys )
            {
                drawPosition.X = position.X;
                drawPosition += OFFSET_HEIGHT * STRING_SCALE;

                float milliSecond = updateTimes[ name ];
                DrawTime( milliSecond, name, drawPosition );
                percentElements.Add( milliSecond );
            }

            drawPosition.X = position.X + OFFSET_GRAPH_POSITION_X;
            drawPosition += OFFSET_HEIGHT * 1.5f * STRING_SCALE;
            percentGraph.Position = drawPosition;
            // The seven UpdateCategoly members fit within the graph's eight default colors.
            percentGraph.RegisterParameter( (float)totalUpdateTime, percentElements );
            percentGraph.Draw();

            drawPosition.X = position.X + OFFSET_GRAPH_POSITION_X;
            // The camera lines step by OFFSET_HEIGHT without STRING_SCALE, so each one moves down
            // 30 pixels.
            drawPosition += OFFSET_HEIGHT * 1.5f;
            Graphics.DrawString( 0, $"Camera RotX:{camX}, RotY:{camY}, FOV:{fovy} DIST:{dist}", drawPosition, STRING_COLOR, STRING_SCALE );

            drawPosition += OFFSET_HEIGHT * 1.5f;
            Graphics.DrawString( 0, $"Camera X:{x:00.00}, Y:{y:00.00}, Z:{z:00.00}", drawPosition, STRING_COLOR, STRING_SCALE );

            // ここまで
            Graphics.SetViewport( (int)backupX, (int)backupY, backupW, backupH );
        }

        private Color CreateColorWithTime( double milliSecond )
        {
            // どの色でも値が小さいときは非常に合っていないように見えるため、
            // 値が大きければ色がはっきり見えるように変更を施す
            Color result = new Color( 0, 255, 0, 191 );
            // t measures the time against one 60 fps frame: about 16.67 ms gives 0, and t is
            // clamped to 0..3. Below t = 1, red rises with t over full green; from t = 1, green
            // drops by 255 * t / 3 and red stays at 255. So 8 ms shows green, 25 ms gives t = 0.5
            // and red 127, 50 ms gives t = 2 with red 255 and green 85, and 66.7 ms or more shows
            // pure red.
            double t = ( milliSecond * 60.0 * 0.001 ) - 1;
            // 1flame当りの時間をms単位で統一して、通常時間表示色変動幅を求める
            if( t < 0 )
            {
                t = 0;
            }
            else if( t > 3 )
            {
                t = 3;
            }

            if( t >= 1.0 )
            {
                result.G -= (byte)( 255.0 * ( t / 3.0 ) );
                t = 1;
            }
            result.R = (byte)( 255.0 * t );

            return result;
        }
     
        /// <summary>
        /// drawPosition is a struct copy, so moving it here leaves the caller's position unchanged.
        /// The value is drawn right-aligned with width OFFSET_WIDTH_TIME_STRING. "ms" goes (150 +
        /// 3) * 0.5 = 76.5 pixels to the right of the start, and the name follows after the
        /// measured width of "ms" plus 9, scaled by 0.5.
        /// </summary>
        private void DrawTime( double time, String timeName, Vector2 drawPosition)
        {
            string timeString = time.ToString("F4");
            Color timeColor = CreateColorWithTime( time );
            
            textDrawer.DrawString( timeString, drawPosition, OFFSET_WIDTH_TIME_STRING, TextDrawer.HorizontalAlignment.Right, timeColor, STRING_SCALE );
            drawPosition.X += ( DISTANECE_FROM_TIME_2_MILLI_SECOND + DISTANECE_X_BETWEEN_SENTENCE ) * STRING_SCALE;

            Graphics.DrawString( 0, MILLI_SECOND, drawPosition, STRING_COLOR, STRING_SCALE );
            drawPosition.X += ( ( Graphics.MeasureString( 0, MILLI_SECOND ).X + 9 ) * STRING_SCALE );
            Graphics.DrawString( 0, timeName, drawPosition, STRING_COLOR, STRING_SCALE );
        }
    }
}
