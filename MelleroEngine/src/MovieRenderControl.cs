namespace Mellero.Engine
{
	/// <summary>
	/// Class for easy decoding of VP8 video
	/// </summary>
	public class MovieDecoder : System.IDisposable
	{
		private const int FULL_RANGE = 2;
		private System.IO.Stream buf;
		private Sharplibsimplewebm.SharpTest test;
		private Mellero.Common.Resource.Movie sound3D;
		private SharpZalvabexMath.Vector3? lastPosition;

		/// <summary>
		/// Texture (owned by SharpTest)
		/// </summary>
		public Mellero.Common.Resource.Texture tex { get; private set; }
		public SharpBrimeTix.Texture nativeTex => test.tex;

		/// <summary>
		/// Shader (owned by this class)
		/// </summary>
		public SharpBrimeTix.Shader shd { get; private set; }

		/// <summary>
		/// Ready to start drawing: an initial frame was found and shader variable is non-null
		/// </summary>
		public bool IsReady { get; private set; }

		/// <summary>
		/// True if Y plane has [0,255] range and UV planes have [1,255] range, as opposed to [16,235] and [16,240]
		/// </summary>
		public bool IsFullRange { get; private set; }

		/// <summary>
		/// True if .webm file has a third alpha plane between its own UV planes
		/// </summary>
		public bool HasAlpha { get; private set; }

		/// <summary>
		/// True if file is stored in RGB as opposed to YUV
		/// </summary>
		public bool IsRgb { get; private set; }

		/// <summary>
		/// Get the scale to apply to height to emulate a packed texture encoding extra data
		/// </summary>
		public float PackedHeightScale
		{
			get
			{
				// RGB packs three planes and YUV packs two, plus one more for alpha. YUV without
				// alpha gives 1/2, and RGB with alpha gives 1/4.
				int denom = IsRgb ? 3 : 2;
				return 1f / (HasAlpha ? denom + 1 : denom);
			}
		}

		/// <summary>
		/// Gets the name of the shader to use for drawing this video.
		/// </summary>
		/// <param name="useLighting">Prefer the lighting-enabled version of the shader</param>
		public string GetBillboardShaderName(bool useLighting)
		{
			string lighting = (useLighting ? "_lit" : "");
			if (IsRgb)
			{
				return $"movie_2dchar{lighting}" + (HasAlpha ? "_rgba" : "_rgb");
			}
			else
			{
				string full_range = (IsFullRange ? "_full" : "");
				return $"movie_2dchar{lighting}" + full_range + (HasAlpha ? "_yuva" : "");
			}
		}

		/// <summary>
		/// Returns true if .webm stream has ended. The caller must handle deciding to loop.
		/// </summary>
		public bool IsEndPlaying => test.IsEndPlaying();

		/// <summary>
		/// Video width
		/// </summary>
		public int movieWidth => test.movieWidth;
		/// <summary>
		/// Video height
		/// </summary>
		public int movieHeight => test.movieHeight;

		/// <param name="buf">Stream holding the .webm data (owned by this class)</param>
		/// <param name="sound3D">Movie resource whose 3D sound settings are used, if enabled</param>
		public MovieDecoder(System.IO.Stream buf, Mellero.Common.Resource.Movie sound3D = null)
		{
			this.buf = buf;

			// The resource is kept only when 3D sound is enabled. A null here makes
			// SetAudioPosition() do nothing.
			this.sound3D = (sound3D != null && sound3D.use3DSound) ? sound3D : null;

			Open();
		}

		void Open()
		{
			test = new Sharplibsimplewebm.SharpTest();

			if (sound3D != null)
			{
				test.SetSoundSettings(2, (int)sound3D.SurroundMode, (int)sound3D.VolumeRollOffType, sound3D.MinimumDistance, sound3D.MaximumDistance);
			}

			test.Play(buf);

			tex = new Mellero.Common.Resource.Texture();
			tex.attachTexture(test.tex);

			shd = null;
			IsReady = false;
		}

		float lastVolume = 1f;
		public void Advance(float elapsedTime, float volume)
		{
			lastVolume = volume;
			test.SetAudioVolume(volume);
			test.Update(elapsedTime);
			UpdateReadyState();
		}

		/// <summary>
		/// Sets the audio position in terms of BrimeTix system.
		/// Has no effect unless the movie uses 3D sound.
		/// </summary>
		public void SetAudioPosition(SharpZalvabexMath.Vector3 pos)
		{
			if (sound3D == null)
			{
				return;
			}

			// The position is only remembered when 3D sound is on, so Restart() re-applies it only
			// in that case.
			lastPosition = pos;
			test.SetAudioPosition(pos.x, pos.y, pos.z);
		}

		/// <summary>
		/// Updates flags like IsReady and IsFullRange if possible
		/// </summary>
		void UpdateReadyState()
		{
			if (!IsReady)
			{
				if (MoviePlayer.WaitForReadyWebM(test))
				{
					// Waiting for container to buffer
					return;
				}
				else
				{
					// Both texture and container have a frame
					IsReady = true;
				}
			}

			if (shd == null)
			{
				int range = test.GetColorRange();
				IsFullRange = (range == FULL_RANGE);

				HasAlpha = test.movieHasAlpha;
				IsRgb = test.movieIsRgb;
				if (IsRgb)
				{
					shd = SharpBrimeTix.Shader.load(HasAlpha ? "rgba" : "rgb");
				}
				else
				{
					shd = SharpBrimeTix.Shader.load((HasAlpha ? "yuva" : "yuv") + (IsFullRange ? "_full" : ""));
				}

				shd.beginUse();
			}
		}

		void PrimeFirstFrame()
		{
			// Decodes at most 100 steps. It stops as soon as the frame size is known, the stream
			// has ended, or UpdateImpl() reports no progress.
			for (int i = 0; i < 100; ++i)
			{
				if (test.movieWidth != 0 ||
					test.IsEndPlaying() ||
					!test.UpdateImpl())
				{
					break;
				}
			}
		}

		public void Restart()
		{
			shd?.Release();
			test.Dispose();

			// Rewinding lets the new decoder read the same data from the start. This must happen
			// after the old decoder is disposed and before Open() starts playing from the stream
			// again.
			buf.Position = 0;

			// Open() clears shd and IsReady, so UpdateReadyState() below loads a fresh shader for
			// the restarted clip.
			Open();
			// The new decoder starts with no volume or 3D position, so the last values from
			// Advance() and SetAudioPosition() are applied again.
			test.SetAudioVolume(lastVolume);
			if (lastPosition.HasValue)
			{
				SetAudioPosition(lastPosition.Value);
			}

			PrimeFirstFrame();
			UpdateReadyState();
		}

		public void Dispose()
		{
			shd?.Release();
			test.Dispose();
			buf?.Dispose();
		}
	}

	public class MoviePlayer : System.IDisposable
	{
		public bool IsEmpty => isEmpty;
		public bool IsEnd => (decoder.IsEndPlaying || stopMovie);

		private int volume = 100;
		int priority;
		MapScene owner;
		bool stopMovie;
		bool isEmpty;
		MovieDecoder decoder;

		public MoviePlayer(Mellero.Common.Resource.Movie rom, MapScene owner, int priority = 0)
		{
			this.priority = priority;
			this.owner = owner;
			var romstrm = rom != null ? Mellero.Common.Util.getFileStream(rom.path) : null;
			// A missing resource, a missing file or zero-length data leaves the player empty, and
			// no decoder is created.
			isEmpty = romstrm == null || romstrm.Length == 0;

			if (isEmpty)
				return;

			decoder = new MovieDecoder(romstrm);
			volume = rom.volume;
			stopMovie = false;
		}

		public void Dispose()
		{
			decoder?.Dispose();
		}

		public bool Update()
		{
			decoder.Advance(GameMain.getElapsedTime(), owner.autoSkip.muteSound ? 0f : Audio.getMasterSeVolume() * volume / 100f);
			if (!decoder.IsReady)
			{
				// Still buffering, so the clip counts as playing but nothing is drawn yet.
				return true;
			}

			if (IsEnd)
			{
				// Finished
				return false;
			}

			int centeredX = 0;
			int centeredY = 0;
			int destW = 0;
			int destH = 0;
			float aspectDest = (float)Graphics.ScreenWidth / Graphics.ScreenHeight;
			float aspectSrc = (float)decoder.movieWidth / decoder.movieHeight;
			if (aspectSrc > aspectDest)
			{
				destW = Graphics.ScreenWidth;
				// Multiplying before dividing keeps integer precision. On a 1280x720 screen, a
				// 640x480 clip takes the other branch: destH = 720, destW = 960, centeredX = 160.
				destH = destW * decoder.movieHeight / decoder.movieWidth;
			}
			else if (decoder.movieHeight > 0)
			{
				destH = Graphics.ScreenHeight;
				destW = destH * decoder.movieWidth / decoder.movieHeight;
			}
			centeredX = (Graphics.ScreenWidth - destW) / 2;
			centeredY = (Graphics.ScreenHeight - destH) / 2;

			owner.PushMovieDrawEntry(decoder.tex, centeredX, centeredY, destW, destH, decoder.shd, priority);
			return true;
		}

		/// <summary>
		/// Returns true if a timeout occurs (suitable for Update())
		/// </summary>
		public static bool WaitForReadyWebM(Sharplibsimplewebm.SharpTest test)
		{
			// Don't wait for indefinitely long, otherwise the scene may seem to freeze
			int count = 0;
			// Each pass advances the decoder and sleeps 1 ms. After 101 passes it gives up for
			// this frame and returns true, so a frame is waited on for roughly 0.1 s at most.
			while (test.movieWidth == 0 && !test.IsEndPlaying())
			{
				test.Update(1);
				System.Threading.Thread.Sleep(1);
				count++;
				if (count > 100)
				{
					// Continue in next frame
					return true;
				}
			}
			return false;
		}

		public void Stop()
		{
			stopMovie = true;
		}
	}
}
