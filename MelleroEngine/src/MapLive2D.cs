/*
 * Shows a Live2D model on a billboard plane. The constructor builds the model instance and
 * advances it once by zero time. It reads optional draw scale, offsets, billboard mode and alpha
 * mode from the resource, falling back to defaults when the resource is null. It then creates the
 * plane and hands it the model's command buffer maker and texture; the plane starts hidden. Each
 * draw waits until the model has a texture, shows the plane on the first such call, then pushes
 * the offset matrix and combined scale. Motion and expression calls pass straight to the model
 * instance.
 */
using System;
using System.Linq;
using SharpBrimeTix;
using SharpZalvabexMath;
using Mellero.Common;
using Mellero.Common.Resource;
using Texture = SharpBrimeTix.Texture;

namespace Mellero.Engine
{
    /// <summary>
    /// Live2Dモデルの表示管理クラス
    /// </summary>
    public class MapLive2D : Drawable
    {
        /// <summary>
        /// Used both to build the plane and as the divisor that turns resource draw offsets into
        /// matrix translation units, so an offset of 24 becomes 0.5.
        /// </summary>
        readonly uint RESOLUTION = 48;

        /// <summary>
        /// Kept in a field so InitializePlane can apply it during construction; setDisplayID
        /// updates both this field and the plane.
        /// </summary>
        private uint _displayID = GameMain.sDefaultDisplayID;

        private Live2DInstance _live2DInstance;

        private bool _isVisible = true;
        private float _scale = 1;
        /// <summary>
        /// Taken from the resource and multiplied with _scale in draw, so a resource scale of 2
        /// with setScale(1.5f) gives a plane scale of 3.
        /// </summary>
        private float _drawScale = 1;
        /// <summary>
        /// Starts as identity, so a draw before any setL2W call places the plane using only the
        /// draw offsets.
        /// </summary>
        private SharpZalvabexMath.Matrix4 _matLocalToWorld = SharpZalvabexMath.Matrix4.identity();

        private BillboardChar _plane;
        private float _drawOffsetX;
        private float _drawOffsetY;
        private float _angle;
        /// <summary>
        /// Stays false until draw first finds a loaded texture; until then the plane keeps the
        /// hidden state set in InitializePlane.
        /// </summary>
        private bool _isLive2DReady;

        /// <summary>コンストラクタ</summary>
        public MapLive2D(ushort inPickupID, Mellero.Common.Resource.Live2D inLive2D = null, bool inAutoPlay = false)
        {
            // インスタンス生成


            // セットアップモデル管理
            _live2DInstance = new Live2DInstance(inLive2D, true);
            _live2DInstance.Initialize();
            // Runs before the plane is created and before the texture is read in InitializePlane.
            _live2DInstance.update(0);

            // プレーン生成
            // settingsから各種設定を取得
            var billboardMode = (SliceAnimationSet.BillboardType)(inLive2D?._billboardType ?? 0);
            // Each of these settings falls back to a neutral value when no resource is given:
            // scale 1, offsets 0 and alpha mode 0.
            _drawScale = inLive2D?.DrawScale ?? 1;
            _drawOffsetX = inLive2D?.DrawOffsetX ?? 0;
            // Stored negated, so a resource DrawOffsetY of 48 translates by -1 along Y in draw.
            _drawOffsetY = -(inLive2D?.DrawOffsetY ?? 0);
            var alphaMode = inLive2D?.AlphaMode ?? 0;
            _plane = new BillboardChar(RESOLUTION, "2dchar_lit", Guid.Empty);
            // Links the model's rendering commands to the plane's geometry; the texture is bound
            // separately in InitializePlane.
            _plane.getGeometryInstance().addLive2DCommandBufferMaker(_live2DInstance.getNativeCommandBufferMaker());
            // ピックアップID初期化
            InitializePlane(inPickupID, billboardMode, alphaMode);

            // AutoPlayが指定されている場合、最初のモーションを自動再生
            if (inAutoPlay)
            {
                var motionNames = _live2DInstance.GetMotionNames();
                if (motionNames.Count > 0)
                {
                    // Plays without force and with the default fade arguments of the two-argument
                    // overload.
                    playMotion(motionNames[0]);
                }
            }
        }
        #region finalize
        /// <summary>
        /// リソース解放
        /// </summary>
        public void finalize()
        {
            // Removes the texture under the same "live2D" slot name it was bound with, then
            // disposes the plane before the model instance that supplies the texture.
            _plane?.removeTexture("live2D");
            _plane?.Dispose();
            _live2DInstance?.Dispose();
        }
        #endregion
        #region InitializePlane
        /// <summary>
        /// billboardの初期化
        /// </summary>
        void InitializePlane(ushort pickupID, SliceAnimationSet.BillboardType billboardMode, int alphaMode)
        {
            if (_plane != null)
            {
                _plane.setColor(1, 1, 1, 1);
                _plane.setPickupID(pickupID);
                _plane.setDisplayID(_displayID);
                _plane.setBillboardMode((uint)billboardMode);
                // Live2D描画用テクスチャを取得
                Texture live2DTexture = _live2DInstance.GetTexture();
                // Binds whatever GetTexture returns now, which can be null; draw tests the same
                // GetTexture for null before doing anything.
                _plane.setTexture(live2DTexture, "live2D");
                _plane.setRenderingType(alphaMode);
                // 描画前の非表示を設定
                _plane.setVisibility(false);
                _plane.play("");
            }
        }
        #endregion
        #region set/get関数
        /// <summary>描画ディスプレイID設定</summary>
        public void setDisplayID(uint id)
        {
            _displayID = id;
            _plane?.setDisplayID(_displayID);
        }
        /// <summary>スケール設定</summary>
        public void setScale(float scale) { _scale = scale; }
        /// <summary>L2W変換行列設定</summary>
        public void setL2W(SharpZalvabexMath.Matrix4 mat, float angle = 0)
        {
            _matLocalToWorld = mat;
            _angle = Misc.ClampAngle360(angle);
        }
        /// <summary>描画有効無効設定</summary>
        public void setVisibility(bool isVisible)
        {
            _isVisible = isVisible;
            // Applies immediately, so calling this with true before the texture loads shows the
            // plane early; the first ready draw then reapplies the same value.
            _plane?.setVisibility(_isVisible);
        }
        /// <summary>
        /// 動きを止めるかどうか
        /// </summary>
        /// <param name="flag"></param>
        public void stopPickup(bool flag)
        {
            _plane?.stopPickup(flag);
        }
        /// <summary>描画強制非表示設定</summary>
        public void setDrawHidden(bool flag)
        {
            _plane?.setDrawHidden(flag);
        }
        /// <summary>描画色設定</summary>
        public void setOverrideColor(SharpBrimeTix.Color c)
        {
            _plane?.setOverrideColor(c.r, c.g, c.b, c.a);
        }
        /// <summary>不透明度乗算設定</summary>
        public void setOpacityMultiplier(float v)
        {
            _plane?.setOpacityMultiplier(v);
        }
        /// <summary>
        /// Live2D モーションを再生
        /// </summary>
        /// <param name="motionName">モーショングループ名</param>
        /// <param name="force">trueの場合、現在再生中のモーションを強制停止して再生</param>
        public void playMotion(string motionName, bool force = false)
        {
            // The third argument is always false here, and both fade values are -1.
            _live2DInstance?.PlayMotion(motionName, force, false, -1f, -1f);
        }
        /// <summary>
        /// Live2D モーションを再生（フェード時間指定）
        /// </summary>
        /// <param name="motionName">モーショングループ名</param>
        /// <param name="fadeTime">フェードイン/フェードアウト時間（秒）</param>
        public void playMotion(string motionName, float fadeTime)
        {
            // Uses one value for both fade-in and fade-out and never forces.
            _live2DInstance?.PlayMotion(motionName, false, false, fadeTime, fadeTime);
        }
        /// <summary>
        /// モーションが存在するか確認
        /// </summary>
        /// <param name="motionName">モーショングループ名</param>
        /// <returns>存在する場合 true</returns>
        public bool containsMotion(string motionName)
        {
            if (_live2DInstance == null) return false;
            var names = _live2DInstance.GetMotionNames();
            // Exact string match against the model's motion group names.
            return names.Contains(motionName);
        }
        /// <summary>
        /// モーションのループ回数を取得
        /// </summary>
        public int getMotionCycleCount()
        {
            // Returns 0 when there is no model instance.
            return _live2DInstance?.GetMotionCycleCount() ?? 0;
        }
        /// <summary>
        /// Live2D 表情を切り替え（即時）
        /// </summary>
        /// <param name="expressionName">表情名</param>
        public void setExpression(string expressionName)
        {
            _live2DInstance?.SetExpression(expressionName);
        }
        /// <summary>
        /// Live2D 表情を切り替え（フェード時間指定）
        /// </summary>
        /// <param name="expressionName">表情名</param>
        /// <param name="fadeInSeconds">フェードイン時間（秒）</param>
        /// <param name="fadeOutSeconds">フェードアウト時間（秒）</param>
        public void setExpression(string expressionName, float fadeInSeconds, float fadeOutSeconds)
        {
            _live2DInstance?.SetExpression(expressionName, fadeInSeconds, fadeOutSeconds);
        }
        /// <summary>
        /// Returns before touching the matrix or scale while the texture is null, so setL2W and
        /// setScale changes reach the plane only on the first draw after the texture loads.
        /// </summary>
        public void draw(Render scn = null)
        {
            // Live2Dのテクスチャが未ロードの間は描画しない
            if (_live2DInstance?.GetTexture() == null)
            {
                return;
            }

            // 描画設定
            _live2DInstance?.setDrawContext();

            // 初回フレームでビルボードを表示（初回描画時のちらつき防止）
            if (!_isLive2DReady)
            {
                _plane?.setVisibility(_isVisible);
                _isLive2DReady = true;
            }

            // 描画オフセットを反映した行列を設定
            Matrix4 mat = _matLocalToWorld;
            // Skips the extra matrix multiply when both offsets are zero.
            if (_drawOffsetX != 0f || _drawOffsetY != 0f)
            {
                // Offsets are divided by RESOLUTION, so X 96 and stored Y -48 become translate(2,
                // -1, 0), combined with the local-to-world matrix.
                mat = mat * Matrix4.translate(_drawOffsetX / RESOLUTION, _drawOffsetY / RESOLUTION, 0f);
            }
            _plane?.getPhysicsObject().setLocalMatrix(mat);

            // スケールのみ設定
            _plane?.setScale(_scale * _drawScale);
        }

        #endregion

        /// <summary>
        /// Builds a box centred on X, starting at Y 0 and flat in Z from the plane size alone, so a
        /// 64 by 128 size gives min (-32, 0, 0) and max (32, 128, 0). _scale and _drawScale are not
        /// applied, and the refs stay unchanged when there is no plane.
        /// </summary>
        public void getBound(ref SharpZalvabexMath.Vector3 refMin, ref SharpZalvabexMath.Vector3 refMax)
        {
            Vector2 texSize = new Vector2();
            if (_plane != null)
            {
                _plane.getSize(ref texSize); // テクスチャサイズ

                refMin.x = -texSize.x / 2.0f;
                refMin.y = 0.0f;
                refMin.z = 0.0f;

                refMax.x = texSize.x / 2.0f;
                refMax.y = texSize.y;
                refMax.z = 0.0f;
            }
        }
    }
}
