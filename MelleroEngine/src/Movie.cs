/*
 * Plays a movie resource by wrapping a SharpTest decoder in MovieDecoder and drawing its frames
 * through the owning MapScene. The decoder texture is attached once to an engine texture. A YUV
 * conversion shader is chosen only after the decoder reports a frame size. Each frame
 * MoviePlayer.Update advances the decoder with elapsed time and volume, then pushes a letterboxed
 * draw entry until playback ends or Stop is called. Restart rewinds the same stream and rebuilds
 * the decoder, so the stream must be seekable.
 */
using Sharplibsimplewebm;
using System.Threading;
using System.IO;
using System;
using System.Drawing;
using Mellero.Common;
using Mellero.Common.Resource;
using SharpBrimeTix;
using Mellero.Common.GameData;
using Mellero.Engine;

namespace Mellero.Engine {
    // 動画デコーダ
    public class MovieDecoder : IDisposable {

        /// <summary>
        /// The value GetColorRange must return for the "yuv_full" shader to be chosen; any other
        /// value selects "yuv".
        /// </summary>
        private const int FULL_RANGE = 2;

        Stream buf;
        SharpTest test;

        // 動画Dot絵
        // 動画となっているがコンテナのようなもので、動画だからといってこの状態で用意されているわけではない
        public Mellero.Common.Resource.Texture tex { get; private set; } = null;

        // 上の変数のnative Ver.
        public SharpBrimeTix.Texture nativeTex { get { return test.tex; } }
        // カラーフォーマットを変換してくれるShader
        public SharpBrimeTix.Shader shd { get; private set; } = null;

        // 準備が完了したか？
        public bool IsReady { get; private set; }

        // フルレンジか？（SDR(TV)レンジに対する拡張ビデオレンジ）
        public bool IsFullRange { get; private set; }

        // 再生が終了したか？
        public bool IsEndPlaying { get { return test.IsEndPlaying(); } }

        // 動画の幅
        public int movieWidth { get { return test.movieWidth; } }
        // 動画の高さ
        public int movieHeight { get { return test.movieHeight; } }

        public MovieDecoder(Stream buf) {
            this.buf = buf;
            Open();
        }

        /// <summary>
        /// Resets the shader and ready flag, so UpdateReadyState picks a shader again for every new
        /// decoder.
        /// </summary>
        void Open() {
            test = new SharpTest();
            test.Play(buf);
            tex = new Mellero.Common.Resource.Texture();
            tex.attachTexture(test.tex);
            shd = null;
            IsReady = false;
        }

        /// <summary>
        /// Remembered so Restart can apply the volume to the new decoder before the next Advance.
        /// </summary>
        float lastVolume = 1;
        public void Advance(float elapsedTime, float volume) {
            lastVolume = volume;
            test.SetAudioVolume(volume);
            test.Update(elapsedTime);
            UpdateReadyState();
        }

        void UpdateReadyState() {
            if (!IsReady) {
                // WaitForReadyWebM returning true means it gave up, so this call stays not ready
                // and retries on the next Advance.
                if (MoviePlayer.WaitForReadyWebM(test))
                    return;
                IsReady = true;
            }
            // The shader is loaded once per Open, after the size is known, and stays bound by
            // beginUse.
            if (shd == null) {
                int range = test.GetColorRange();
                IsFullRange = (range == FULL_RANGE);
                shd = SharpBrimeTix.Shader.load(IsFullRange ? "yuv_full" : "yuv");
                shd.beginUse();
            }
        }

        /// <summary>
        /// Steps the decoder up to 100 times until a frame size appears, playback ends, or
        /// UpdateImpl returns false.
        /// </summary>
        void PrimeFirstFrame() {
            for (int k = 0; k < 100; k++) {
                if (test.movieWidth != 0) break;
                if (test.IsEndPlaying()) break;
                if (!test.UpdateImpl()) break;
            }
        }

        public void Restart() {
            if (shd != null) {
                // Released before the decoder is disposed because Open replaces it with null.
                shd.Release();
            }
            test.Dispose();
            // Rewinding lets the new SharpTest replay the same stream from its start.
            buf.Position = 0;
            Open();
            test.SetAudioVolume(lastVolume);
            PrimeFirstFrame();
            UpdateReadyState();
        }

        public void Dispose() {
            if (shd != null) {
                shd.Release();
            }
            test.Dispose();
            if (buf != null) {
                buf.Dispose();
            }
        }
    }

    public class MoviePlayer : IDisposable {
        private int priority;
        private MapScene owner;

        bool stopMovie;
        bool isEmpty;
        public bool IsEmpty { get { return isEmpty; } }
        /// <summary>
        /// True when the decoder reaches its end or when Stop was called.
        /// </summary>
        public bool IsEnd { get { return decoder.IsEndPlaying || stopMovie; } }
        MovieDecoder decoder;

        public MoviePlayer(Movie rom, MapScene owner, int priority = 0) {
            this.priority = priority;
            this.owner = owner;
			var buf = (rom == null) ? null : Util.getFileStream(rom.path);
			// A null resource or a zero-length stream makes the player empty, and no decoder is
			// created.
			isEmpty = (buf == null || buf.Length == 0);
            if (isEmpty)
                return;
            decoder = new MovieDecoder(buf);
			stopMovie = false;
		}

		public void Dispose() {
            if (decoder != null) {
                decoder.Dispose();
            }
        }

        public bool Update() {
            // 更新処理
            decoder.Advance(GameMain.getElapsedTime(), owner.autoSkip.muteSound ? 0 : Audio.getMasterSeVolume());

            // While the first frame size is unknown nothing is drawn, but true keeps the caller
            // updating.
            if (!decoder.IsReady) {
                return true;
            }

            // 終了してなかったら
            if (!IsEnd) {
                // Fill horizontally or vertically
                int movieWidth = 0, movieHeight = 0;
                // Wider movies fill the screen width. For example, with a 1280x720 screen and a
                // 1920x800 movie, the size is 1280x533 and ofsy is 93. Otherwise the height is
                // filled: a 640x480 movie gives 960x720 with ofsx 160.
                if (((float)decoder.movieWidth / decoder.movieHeight) > ((float)Graphics.ScreenWidth / Graphics.ScreenHeight)) {
                    movieWidth = Graphics.ScreenWidth;
                    movieHeight = movieWidth * decoder.movieHeight / decoder.movieWidth;
                } else if (decoder.movieHeight > 0) {
                    movieHeight = Graphics.ScreenHeight;
                    movieWidth = movieHeight * decoder.movieWidth / decoder.movieHeight;
                }
                int ofsx = (Graphics.ScreenWidth - movieWidth) / 2;
                int ofsy = (Graphics.ScreenHeight - movieHeight) / 2;

                // プライオリティを指定しても、なんか表示が動画の下敷きになることがあるので修正。
                owner.PushMovieDrawEntry(decoder.tex, ofsx, ofsy, movieWidth, movieHeight, decoder.shd, priority);

                return true;
            }
            // False tells the caller the movie has finished or was stopped.
            return false;
        }

        public static bool WaitForReadyWebM(SharpTest test) {
            int timeout = 0;
            // Polls with a 1 ms sleep. Returns true after more than 100 tries without a width, and
            // false once a width exists or playback has ended.
            while (test.movieWidth == 0 && !test.IsEndPlaying()) {
                test.Update(1);
                Thread.Sleep(1);
                timeout++;
                if (timeout > 100) {
                    return true;
                }
            }
            return false;
        }

        public void Stop() {
			stopMovie = true;
        }
	}
}
