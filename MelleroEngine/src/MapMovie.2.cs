/*
 * Shows a movie as a textured billboard plane on the map and advances playback on each draw call.
 * The constructor creates a decoder only for a non-empty resource stream, builds the plane hidden,
 * and adds a weak reference to a shared, locked registry. finalize removes that entry and disposes
 * the plane and decoder. draw attaches the texture and shader once the decoder first reports
 * ready. RefreshAllForMovie uses the registry to reapply billboard mode and shader to every live
 * instance of a given movie.
 */
using SharpBrimeTix;
using SharpZalvabexMath;
using SharpZalvabexPhysics;
using System.Collections.Generic;

namespace Mellero.Engine
{
    public class MapMovie : Drawable
    {
        /// <summary>
        /// Passed to the plane as its resolution, and used by getBound as the fallback width and
        /// height when the plane reports a non-positive size.
        /// </summary>
        private readonly uint RESOLUTION = 48;
        private bool m_isPlaying = true;

        public MapMovie(ushort inPickupID, Common.Resource.Movie inMovieRes)
        {
            _movieRes = inMovieRes;

            var stream = inMovieRes != null ? Common.Util.getFileStream(inMovieRes.path) : null;
            // With no resource, no file or a zero-length stream, the decoder stays null, so draw
            // returns at once and the plane is never shown.
            _decoder = (stream != null && stream.Length > 0) ? new MovieDecoder(stream) : null;

            _plane = new BillboardChar(RESOLUTION, null, System.Guid.Empty);
            InitializePlane(inPickupID);
            lock (s_instances)
            {
                // The weak reference keeps the registry from holding instances alive; collected
                // entries are purged in finalize and RefreshAllForMovie.
                s_instances.Add(new System.WeakReference<MapMovie>(this));
            }
        }

        public void finalize()
        {
            lock (s_instances)
            {
                // Drops this instance's entry and any already-collected entries in a single pass.
                s_instances.RemoveAll(
                    w => !w.TryGetTarget(out MapMovie mm) || mm == this);
            }
            _plane?.removeTexture("movie");
            _plane?.Dispose();
            _decoder?.Dispose();
        }

        /// <summary>
        /// 静的インスタンスリスト: BillboardType / BillboardShadingType が変更されたとき
        /// <see cref="RefreshAllForMovie"/> を呼び出すためのレジストリ
        /// </summary>
        private static readonly List<System.WeakReference<MapMovie>> s_instances =
            new List<System.WeakReference<MapMovie>>();

        /// <summary>
        /// 指定した movieGuid を参照する全インスタンスの設定を更新する。
        /// </summary>
        public static void RefreshAllForMovie(System.Guid movieGuid)
        {
            lock (s_instances)
            {
                // Dead entries are purged first, so the loop below only visits instances that were
                // still alive at that moment.
                s_instances.RemoveAll(w => !w.TryGetTarget(out _));

                foreach (var weak in s_instances)
                {
                    if (!weak.TryGetTarget(out MapMovie mm)) continue;
                    if (mm._movieRes != null && mm._movieRes.guId == movieGuid)
                        mm.RefreshSettings();
                }
            }
        }

        /// <summary>
        /// 描画プロパティ（視点モード・シェーダー）をムービーリソースから再読み込みして反映する
        /// </summary>
        private void RefreshSettings()
        {
            if (_plane == null) return;

            // 視点モード（BillboardType）の設定
            _plane.setBillboardMode((uint)(_movieRes?.billboardType ?? SharpBrimeTix.BillboardType.AlwaysFrontFacing));

            // シェーダー（BillboardShadingType）の変更には再適用が必要
            if (_textureApplied)
            {
                // _textureApplied is set only after a ready decoder existed, so ApplyShader can
                // read _decoder.IsFullRange here without a null decoder.
                ApplyShader();
            }
        }

        private BillboardChar _plane;
        private MovieDecoder _decoder;
        private Common.Resource.Movie _movieRes;
        private bool _textureApplied;
        private Texture _appliedNativeTex;

        private void InitializePlane(ushort pickupID)
        {
            if (_plane == null) return;
            _plane.setColor(1f, 1f, 1f, 1f);
            _plane?.setPickupID(pickupID);
            _plane?.setDisplayID(_displayID);

            // A null resource falls back to AlwaysFrontFacing, which is the same rule
            // RefreshSettings uses.
            _plane.setBillboardMode((uint)(_movieRes?.billboardType ?? SharpBrimeTix.BillboardType.AlwaysFrontFacing));

            // The plane stays hidden until draw attaches the first ready frame.
            _plane?.setVisibility(false);
        }

        #region Public API

        private uint _displayID = GameMain.sDefaultDisplayID;
        public void setDisplayID(uint id)
        {
            _displayID = id;
            _plane?.setDisplayID(_displayID);
        }
        private bool _isVisible = true;

        private float _scaleX = 1.0f;
        private float _scaleY = 1.0f;
        /// <summary>
        /// Only stored here; draw applies the scale to the plane on each ready frame.
        /// </summary>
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

        private Matrix4 _matLocalToWorld = Matrix4.identity();
        public void setL2W(Matrix4 mat)
        {
            _matLocalToWorld = mat;
        }

        public void setVisibility(bool isVisible)
        {
            _isVisible = isVisible;
            // Before the first texture is attached, this only records the request, and draw shows
            // the plane later if it is still wanted.
            _plane?.setVisibility(_isVisible && _textureApplied);
        }
        public void setOverrideColor(SharpBrimeTix.Color c)
        {
            _plane?.setOverrideColor(c.r, c.g, c.b, c.a);
        }


        public void setOpacityMultiplier(float v)
        {
            _plane?.setOpacityMultiplier(v);
        }

        public void SetPlaying(bool isPlaying)
        {
            m_isPlaying = isPlaying;
        }

        public void draw(Render scn = null)
        {
            if (_decoder == null)
            {
                return;
            }

            if (!m_isPlaying)
            {
                return;
            }

            // 音量はMasterSeVolumeから取得
            // ゲーム起動相当（isStandalone==true）で音量適用、それ以外は無音
            var masterSeVol = GameMain.isStandalone() ? Audio.getMasterSeVolume() : 0f;
            // The decoder advances by the frame's elapsed time; the volume is zero unless the game
            // runs standalone.
            _decoder.Advance(GameMain.getElapsedTime(), masterSeVol);
            if (!_decoder.IsReady)
            {
                return;
            }

            // Height is scaled to two thirds of the requested value; for example, setScale(3)
            // gives 3 by 2.
            _plane?.setScale(_scaleX, _scaleY * 2.0f / 3.0f);

            // The shader is set before the texture is attached, and visibility is restored only
            // after _textureApplied becomes true.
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
                // The movie restarts only when the resource's loop flag is set; a null resource
                // counts as looping.
                if (_movieRes?.loop ?? true)
                {
                    _decoder.Restart();
                }
            }

            // 準備完了時に nativeTex が適用済みのものと異なれば差し替える
            if (_decoder.IsReady && _appliedNativeTex != _decoder.nativeTex)
            {
                _plane?.removeTexture("movie");
                _plane?.setTexture(_decoder.nativeTex, "movie");
                _plane?.play("");
                _appliedNativeTex = _decoder.nativeTex;
            }

            _plane?.getPhysicsObject().setLocalMatrix(_matLocalToWorld);
        }

        public PhysicsObject getPhysicsObject()
        {
            return _plane?.getPhysicsObject();
        }

        #endregion

        private void ApplyShader()
        {
            // For example, lighting on with a full-range decoder gives "movie_2dchar_lit_full"; a
            // null resource counts as lit.
            string shaderName = (_movieRes?.useLighting ?? true ? "movie_2dchar_lit" : "movie_2dchar") + (_decoder.IsFullRange ? "_full" : "");
            var mi = _plane?.getMaterialInstance();
            if (mi != null)
            {
                using (var mat = mi.getBaseMaterial())
                {
                    // Without a base material, the shader is left unchanged.
                    if (mat == null) return;
                    mat.setShader(shaderName);
                }
            }
        }


        /// <summary>
        /// Gets the indication bounding box.
        /// </summary>
        /// <param name="refMin">The reference minimum.</param>
        /// <param name="refMax">The reference maximum.</param>
        public void getBound(ref Vector3 refMin, ref Vector3 refMax)
        {
            Vector2 size;
            size = new Vector2();
            if (_plane != null)
            {
                _plane.getSize(ref size);
                // A non-positive size falls back to 48 by 48.
                if (size.x <= 0f || size.y <= 0f)
                {
                    size.x = (float)RESOLUTION;
                    size.y = (float)RESOLUTION;
                }
                // The box is anchored at the bottom centre: a 48 by 48 plane gives x from -24 to
                // 24, y from 0 to 48, and z 0. When there is no plane, the refs are left
                // untouched.
                refMin.x = -size.x / 2;
                refMin.y = 0;
                refMin.z = 0;
                refMax.x = size.x / 2;
                refMax.y = size.y;
                refMax.z = 0;
            }
        }


    }
}
