/*
 * Streams a movie resource onto a billboard plane, decoding it only when draw is called while
 * playback is on. The constructor opens the resource's file, builds a decoder only for a non-empty
 * stream and sets up a hidden billboard. Each instance is registered by weak reference in a static
 * list, so RefreshAllForMovie can reapply billboard mode and shader to live instances using a
 * given movie guid. Once the decoder reports ready, draw attaches its texture, shows the plane,
 * rebinds when the decoder's texture object changes and pushes the local-to-world matrix. finalize
 * unregisters the instance and disposes the plane and decoder.
 */
using System;
using System.IO;
using Mellero.Common;
using Mellero.Common.Resource;
using SharpBrimeTix;
using SharpZalvabexMath;

namespace Mellero.Engine
{
	/// <summary>
	/// Movieを必要時のみのデコードしつつビルボードに流す.
	/// </summary>
	public class MapMovie : Drawable
	{
		/// <summary>
		/// Billboard resolution, also used as the fallback width and height in getBound when the
		/// plane reports no positive size.
		/// </summary>
		private readonly uint	RESOLUTION = 48;

		private MovieDecoder	_decoder;
		private Movie			_movieRes;
		private BillboardChar	_plane;
		private bool			_isPlaying = true;
		private uint			_displayID = GameMain.sDefaultDisplayID;
		private bool			_isVisible = true;
		private bool			_textureApplied = false;
		private float			_scaleX = 1.0f;
		private float			_scaleY = 1.0f;
		private SharpBrimeTix.Texture	_appliedNativeTex = null;
		/// <summary>
		/// Null until the first playing draw; once the audio listener count differs from this
		/// snapshot, the audio position is updated on every later draw.
		/// </summary>
		private int?			_listenerUpdateCountAtFirstDraw = null;
		private Matrix4			_matLocalToWorld = Matrix4.identity();

		// 動画設定を再反映するための生存インスタンス登録
		private static readonly System.Collections.Generic.List<WeakReference<MapMovie>> s_instances = new System.Collections.Generic.List<WeakReference<MapMovie>>();

		public MapMovie(ushort inPickupID, Movie inMovieRes)
		{
			_movieRes = inMovieRes;
			Stream file = inMovieRes != null ? Util.getFileStream(inMovieRes.path) : null;
			// With no resource, no file or an empty file, the decoder stays null and draw returns
			// at once; the resource is handed to the decoder only in standalone mode.
			_decoder = (file != null && file.Length > 0) ? new MovieDecoder(file, IsStandalone() ? inMovieRes : null) : null;
			_plane = new BillboardChar(RESOLUTION, null, System.Guid.Empty);
			InitializePlane(inPickupID);

			lock (s_instances)
			{
				s_instances.Add(new WeakReference<MapMovie>(this));
			}
		}

		private static bool IsStandalone()
		{
			return GameMain.isStandalone();
		}

		public static void RefreshAllForMovie(System.Guid movieGuid)
		{
			lock (s_instances)
			{
				// Dead references are pruned first so the static list does not keep growing as
				// instances are collected.
				s_instances.RemoveAll(w => !w.TryGetTarget(out _));
				foreach (var weak in s_instances)
				{
					if (weak.TryGetTarget(out var inst)
					 && inst._movieRes != null
					 && inst._movieRes.guId == movieGuid)
					{
						inst.RefreshSettings();
					}
				}
			}
		}

		public void finalize()
		{
			lock (s_instances)
			{
				// Drops this instance along with any references whose targets are already
				// collected.
				s_instances.RemoveAll(w => !w.TryGetTarget(out var inst) || inst == this);
			}
			_plane?.removeTexture("movie");
			_plane?.Dispose();
			_decoder?.Dispose();
		}

		private void RefreshSettings()
		{
			if (_plane == null) return;
			_plane.setBillboardMode((uint)(_movieRes != null ? (int)_movieRes.billboardType : 2));
			// Before the first texture is attached, the shader is not set here; draw applies it on
			// the first ready frame.
			if (_textureApplied) ApplyShader();
		}

		private void InitializePlane(ushort pickupID)
		{
			if (_plane == null) return;

			_plane.setColor(1.0f, 1.0f, 1.0f, 1.0f);
			_plane.setPickupID(pickupID);
			_plane.setDisplayID(_displayID);

			int mode = _movieRes != null ? (int)_movieRes.billboardType : 2;
			_plane.setBillboardMode((uint)mode);
			// Hidden until draw attaches the decoder texture.
			_plane.setVisibility(false);
		}

		public void setDisplayID(uint id)
		{
			_displayID = id;
			_plane?.setDisplayID(_displayID);
		}

		public void setScale(float scale)
		{
			_scaleX = scale;
			_scaleY = scale;
		}

		public void setScale(float scaleX, float scaleY)
		{
			_scaleX = scaleX;
			_scaleY = scaleY;
		}

		public void setL2W(Matrix4 mat)
		{
			_matLocalToWorld = mat;
		}

		public void setVisibility(bool isVisible)
		{
			_isVisible = isVisible;
			// The requested flag is kept, but the plane shows only after a texture is attached.
			_plane?.setVisibility(_isVisible && _textureApplied);
		}

		public void setOverrideColor(Color c)
		{
			_plane?.setOverrideColor(c.r, c.g, c.b, c.a);
		}

		public void setOpacityMultiplier(float v)
		{
			_plane?.setOpacityMultiplier(v);
		}

		public void SetPlaying(bool isPlaying)
		{
			_isPlaying = isPlaying;
		}

		public void draw(Render scn = null)
		{
			if (_decoder == null) return;
			if (!_isPlaying) return;

			// The volume field is treated as a percentage of master SE volume, with 100 when there
			// is no resource; for example, master 0.8 with volume 50 gives 0.4, and it is 0
			// outside standalone.
			float movieVolume = IsStandalone() ? (Audio.getMasterSeVolume() * (_movieRes?.volume ?? 100) / 100f) : 0f;
			_decoder.Advance(GameMain.getElapsedTime(), movieVolume);

			// リスナーが更新された時に、オーディオソースの位置を随時更新
			if (_listenerUpdateCountAtFirstDraw == null) _listenerUpdateCountAtFirstDraw = Audio.ListenerUpdateCount;
			else if (Audio.ListenerUpdateCount != _listenerUpdateCountAtFirstDraw) _decoder.SetAudioPosition(_matLocalToWorld.translation());
			if (!_decoder.IsReady) return;

			// Height is multiplied by the decoder's packed height scale.
			_plane?.setScale(_scaleX, _scaleY * _decoder.PackedHeightScale);

			if (!_textureApplied)
			{
				ApplyShader();
				_plane?.setTexture(_decoder.nativeTex, "movie");
				_plane?.play("");
				_textureApplied = true;
				_plane?.setVisibility(_isVisible);
			}

			if (_decoder.IsEndPlaying)
			{
				// Loops by default when there is no resource.
				if (_movieRes?.loop ?? true) _decoder.Restart();
			}

			// _appliedNativeTex is set only here, so this block also runs on the frame the texture
			// is first attached.
			if (_decoder.IsReady && _appliedNativeTex != _decoder.nativeTex)
			{
				_plane?.removeTexture("movie");
				_plane?.setTexture(_decoder.nativeTex, "movie");
				_plane?.play("");
				_appliedNativeTex = _decoder.nativeTex;
			}

			_plane?.getPhysicsObject().setLocalMatrix(_matLocalToWorld);
		}

		public SharpZalvabexPhysics.PhysicsObject getPhysicsObject()
		{
			return _plane?.getPhysicsObject();
		}

		private void ApplyShader()
		{
			bool useLighting = _movieRes?.useLighting ?? true;
			string shaderName = _decoder.GetBillboardShaderName(useLighting);
			var mi = _plane?.getMaterialInstance();
			if (mi != null)
			{
				using (var mat = mi.getBaseMaterial())
				{
					// With no base material the shader is left unchanged; the using block disposes
					// the material either way.
					if (mat == null) return;
					mat.setShader(shaderName);
				}
			}
		}

		public void getBound(ref Vector3 refMin, ref Vector3 refMax)
		{
			SharpZalvabexMath.Vector2 size = new SharpZalvabexMath.Vector2();
			if (_plane != null)
			{
				_plane.getSize(ref size);

				if (size.x <= 0.0f || size.y <= 0.0f)
				{
					size.x = RESOLUTION;
					size.y = RESOLUTION;
				}

				// The box is centred on x, with its base at y=0 and no depth; a 48x48 plane gives
				// min (-24,0,0) and max (24,48,0), and the refs stay untouched when there is no
				// plane.
				refMin.x = -size.x / 2.0f;
				refMin.y = 0.0f;
				refMin.z = 0.0f;
				refMax.x = size.x / 2.0f;
				refMax.y = size.y;
				refMax.z = 0.0f;
			}
		}
	}
}
