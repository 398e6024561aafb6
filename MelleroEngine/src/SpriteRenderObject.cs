/*
 * Animates a menu sprite's position, alpha and scale from sprite-set motions, using a small state
 * machine that moves through show, looping draw, hide, not-focused, decision and end phases.
 * ResetSpriteProperty records the resting transform and builds one EffectDrawer per phase from the
 * motion ids. UpdateCallback updates the resting position from game variables or the hero's screen
 * position, then advances the drawer for the current state. The private Update copies the drawer's
 * first image node onto the transform. DrawAll picks the same drawer to mask the base drawing, so
 * the state value is shared by updating and drawing.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;
using static Mellero.Common.Rom.MenuSettings;
using Mellero.Common.Resource;
using static Mellero.Common.Rom.GameContentParser;
using static Mellero.Engine.MapScene;

namespace Mellero.Engine
{
    /// <summary>
    /// 描画クラス
    /// </summary>
    public abstract class SpriteRenderObject : AbstractRenderObject
    {
        /// <summary>
        /// アニメーション状態
        /// </summary>
        public enum AnimationState
        {
            ShowPlaying,            // 表示開始アニメーション
            DrawPlaying,            // 表示アニメーション
            HidePlaying,            // 非表示アニメーション
            DrawPlayingWhenNotFocsing,      // 表示アニメーション（フォーカス外れ状態）
            DecisionPlaying,        // 決定アニメーション
            /// <summary>
            /// Resting state: no drawer moves the transform, and position sources write straight to
            /// Position.
            /// </summary>
            End
        }

        protected Catalog catalog;
        protected GameMain gameMain;

        /// <summary>
        /// Chooses both which drawer UpdateCallback advances and which drawer's mask DrawAll
        /// applies.
        /// </summary>
        protected AnimationState animationState;
        /// <summary>
        /// Anchor read by CalculateOriginOffset; it shifts the render position by a fraction of the
        /// scaled size.
        /// </summary>
        protected MenuItem.Origin origin;
        /// <summary>
        /// Added to the base position in CalcRenderPosition, and multiplied by a MenuSubContainer
        /// parent's scale only when useScaleOffset is set.
        /// </summary>
        protected Vector2 offset;

        /// <summary>
        /// One drawer per animation phase; a null drawer makes that phase fall back to the default
        /// transform or end at once.
        /// </summary>
        protected EffectDrawer appearSpriteDrawer;
        protected EffectDrawer drawSpriteDrawer;
        protected EffectDrawer drawWhenNotFocsingSpriteDrawer;
        protected EffectDrawer disappearSpriteDrawer;
        protected EffectDrawer decisionSpriteDrawer;

        /// <summary>
        /// Resting position that motion node offsets are added to; the variable and hero tracking
        /// in UpdateCallback overwrite it.
        /// </summary>
        public Vector2 defaultPosition;
        /// <summary>
        /// Snapshots taken in ResetSpriteProperty/ResetDecisionAnimation and restored whenever a
        /// phase finishes without a drawer.
        /// </summary>
        protected Vector2 defaultScale;
        protected float defaultAlpha;
        protected Vector2 defaultOffset;
        /// <summary>
        /// Half the scaled size plus the origin offset. Update uses it to keep the sprite's centre
        /// fixed while a node scales: with TopLeft origin and size 100, centerOffset is 50, so at
        /// node scale 50% Position shifts by 25, and the 50-wide sprite is still centred at 50.
        /// </summary>
        protected Vector2 centerOffset;

        /// <summary>
        /// Set once the not-focused motion reports its end; while true, UpdateCallback stops
        /// advancing that drawer, so its last frame holds.
        /// </summary>
        protected bool isEndNotFocsingMotion;

        /// <summary>
        /// The first hero sample seeds defaultPosition, so smoothing does not glide in from the
        /// constructor position.
        /// </summary>
        private bool playerPositionInitialized;
        /// <summary>
        /// Last smoothed hero position applied; it starts at (0,0) and is replaced only on moves of
        /// 2 or more pixels.
        /// </summary>
        private Vector2 playerPosition;

        /// <summary>
        /// Counts the appear, disappear, draw and not-focused drawers; the decision drawer alone
        /// does not make this true.
        /// </summary>
        protected bool useEffectDrawer
        {
            get { return appearSpriteDrawer != null || disappearSpriteDrawer != null || drawSpriteDrawer != null || drawWhenNotFocsingSpriteDrawer != null; }
        }

        public override bool IsInOutAnimating { get { return animationState == AnimationState.ShowPlaying || animationState == AnimationState.HidePlaying; } }
        /// <summary>
        /// During show/hide it reports the resting scale, so callers do not see the animated scale;
        /// otherwise it reports the current scale.
        /// </summary>
        protected override Vector2 GetScaleWithoutInOutAnimation()
        {
            // スケールもこれに任せる
            if (!IsInOutAnimating)
            {
                return new Vector2(scale.X, scale.Y);
            }
            return new Vector2(defaultScale.X, defaultScale.Y);
        }

        public bool IsEndOfAnimation
        {
            get { return animationState == AnimationState.End; }
        }

        /// <summary>
        /// On false to true, drawable is set first and then Show starts the appear phase. On true
        /// to false, Hide starts the disappear phase. drawable is cleared only if the state is no
        /// longer Show/Hide afterwards. While the hide is running, drawable stays true, and a later
        /// call with false clears it once the state has left HidePlaying.
        /// </summary>
        protected void ApplyDrawableWithAnimation(bool newDrawable)
        {
            if (drawable != newDrawable)
            {
                if (newDrawable)
                {
                    // falseからtrueになる場合、Showするまでは描かれない
                    drawable = newDrawable;
                    Show();
                }
                else
                {
                    // trueからfalseになる場合、非表示アニメーションが終わるまでは描く
                    if (IsVisible && animationState != AnimationState.HidePlaying)
                    {
                        Hide();

                        if (!IsInOutAnimating)
                        {
                            drawable = newDrawable;
                        }
                    }
                    else
                    {
                        // 非表示アニメーション中は描くので、drawableをfalseにしない
                        if (!IsInOutAnimating)
                        {
                            drawable = newDrawable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unpacks a RenderProperty into the full constructor below.
        /// </summary>
        internal SpriteRenderObject(GameMain gameMain, Catalog catalog, Guid guid, AbstractRenderObject parent, int insertIndex, RenderProperty renderProperty, MenuItem menuItem, bool isPreview, bool isThumbnail) :
            this(gameMain, catalog, guid, parent, insertIndex, renderProperty.Drawable, renderProperty.Position, renderProperty.Offset, renderProperty.Size, renderProperty.Scale, renderProperty.Alpha, menuItem, isPreview, isThumbnail)
        {
        }

        /// <summary>
        /// With a MenuItem, the origin and the appear, disappear, draw and decision ids come from
        /// it, and no not-focused motion is given. Without one, the origin field's current value is
        /// kept and every id is empty. ResetSpriteProperty runs after base construction, so the
        /// snapshots hold the constructor's position, scale and alpha.
        /// </summary>
        internal SpriteRenderObject(GameMain gameMain, Catalog catalog, Guid guid, AbstractRenderObject parent, int insertIndex, bool drawable, Vector2 position, Vector2 offset, Vector2 size, Vector2 scale, float alpha,
            MenuItem menuItem, bool isPreview, bool isThumbnail) :
            base(menuItem, guid, parent, insertIndex, drawable, position, size, scale, alpha, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;
            this.offset = offset;

            if (menuItem != null)
            {
                ResetSpriteProperty(menuItem.origin, menuItem.animationSpriteId, menuItem.appearAnimationMotionId, menuItem.disappearAnimationMotionId, menuItem.drawAnimationMotionId, Guid.Empty, menuItem.decisionAnimationMotionId);
            }
            else
            {
                ResetSpriteProperty(this.origin, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty, Guid.Empty);
            }
        }

        /// <summary>
        /// Takes every motion id and the origin explicitly, including the not-focused motion that
        /// the MenuItem path leaves empty.
        /// </summary>
        internal SpriteRenderObject(GameMain gameMain, Catalog catalog, Guid guid, AbstractRenderObject parent, int insertIndex, MenuItem menuItem, bool drawable, Vector2 position, Vector2 offset, Vector2 size, Vector2 scale, float alpha,
            Guid animationSpriteId, Guid appearAnimationMotionId, Guid disappearAnimationMotionId, Guid drawAnimationMotionId, Guid drawWhenNotFocsingAnimationMotionId, Guid decisionAnimationMotionId,
            MenuItem.Origin origin, bool isPreview, bool isThumbnail) :
            base(menuItem, guid, parent, insertIndex, drawable, position, size, scale, alpha, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;
            this.offset = offset;

            ResetSpriteProperty(origin, animationSpriteId, appearAnimationMotionId, disappearAnimationMotionId, drawAnimationMotionId, drawWhenNotFocsingAnimationMotionId, decisionAnimationMotionId);
        }

        /// <summary>
        /// Uses the unscaled offset; callers that need the offset scaled by the parent call
        /// CalcRenderPosition with true.
        /// </summary>
        public override Vector2 GetRenderPosition()
        {
            return CalcRenderPosition(Position, false);
        }

        // SpriteRenderObjectは、Initializeなどがbase.Initializeそのままであれば、基本的にnot null
        public override bool ContainsRenderContent()
        {
            return useEffectDrawer || base.ContainsRenderContent();
        }

        /// <summary>
        /// Records the state locally before passing it to the base class.
        /// </summary>
        public override void ChangeAnimationState(AnimationState animationState)
        {
            this.animationState = animationState;

            // ここからSetAnimationStateをやるとstackoverflow
            base.ChangeAnimationState(animationState);
        }

        /// <summary>
        /// Sums the base position, the offset, the parent's render position, the parent render
        /// offset and the origin offset. Example: offset (10,0) under a MenuSubContainer whose
        /// scale is 0.5 gives an offset of (5,0) when useScaleOffset is true. A Center origin on a
        /// 100x40 scaled size then adds (-50,-20).
        /// </summary>
        public Vector2 CalcRenderPosition(Vector2 inBasePosition, bool useScaleOffset = false)
        {
            Vector2 resultOffset = offset;
            // JavaScriptにて、offsetはカレントのscaleで乗じて値が保存されている。
            // なのでレンダリング時にも反映させる
            if (useScaleOffset)
            {
                var additionalOffsetScale = Vector2.One;
                // MenuSubContainerの場合は、0.5を乗じたposがstackされてるのでその分を乗じる
                if (Parent != null && Parent is MenuSubContainer)
                {
                    additionalOffsetScale = additionalOffsetScale * Parent.GetRenderScaleWithoutParent();
                }

                resultOffset = resultOffset * additionalOffsetScale;
            }

            Vector2 result = inBasePosition + resultOffset;
            if (Parent != null)
            {
                result = result + Parent.GetRenderPosition();
            }
            result += GetParentRenderPositionOffset();
            result = result + CalculateOriginOffset();

            return result;
        }

        // メモリキャッシュに画像が登録されていると画像がDisposeされず残ってしまう
        public override void Release()
        {
            // Finalizes and drops every drawer before the base release; each field is nulled, so a
            // second call skips it.
            if (appearSpriteDrawer != null)
            {
                appearSpriteDrawer.finalize();
                appearSpriteDrawer = null;
            }
            if (disappearSpriteDrawer != null)
            {
                disappearSpriteDrawer.finalize();
                disappearSpriteDrawer = null;
            }
            if (drawSpriteDrawer != null)
            {
                drawSpriteDrawer.finalize();
                drawSpriteDrawer = null;
            }
            if (drawWhenNotFocsingSpriteDrawer != null)
            {
                drawWhenNotFocsingSpriteDrawer.finalize();
                drawWhenNotFocsingSpriteDrawer = null;
            }
            if (decisionSpriteDrawer != null)
            {
                decisionSpriteDrawer.finalize();
                decisionSpriteDrawer = null;
            }

            base.Release();
        }

        /// <summary>
        /// The appear phase starts only when IsVisibleBySwitch; otherwise the state is kept.
        /// UpdateCallback runs at once, so without an appear drawer the transform snaps to defaults
        /// and moves to DrawPlaying or End in this same call.
        /// </summary>
        public override void Show()
        {
            if (IsVisibleBySwitch)
            {
                animationState = AnimationState.ShowPlaying;
            }

            IsVisible = true;

            // ローラーなどUpdateオーバーライドしてる系は実装してる子クラスで更新するように
            // こちらではアニメが切り替わるタイミングの更新とドロワーが無いなどの更新のみ
            UpdateCallback();

            base.Show();
        }

        /// <summary>
        /// Skips every motion: it restores the resting transform and goes straight to End.
        /// </summary>
        public override void ShowWithNotAnimation()
        {
            IsVisible = true;
            Position = defaultPosition;
            alpha = defaultAlpha;
            scale = defaultScale;
            animationState = AnimationState.End;

            base.ShowWithNotAnimation();
        }

        /// <summary>
        /// The state is set before base.Hide and Update, so the update that follows already
        /// processes HidePlaying.
        /// </summary>
        public override void Hide()
        {
            animationState = AnimationState.HidePlaying;

            base.Hide();

            Update();
        }

        /// <summary>
        /// Drives the disappear drawer until Update returns false; the loop also stops when
        /// GameMain.getRelativeParam60FPS() returns 0. An ended drawer is rewound by Update, so it
        /// is ready to replay.
        /// </summary>
        public override void HideWithNotAnimation()
        {
            IsVisible = false;
            if (disappearSpriteDrawer != null)
            {
                // アニメーション終了までUpdateする
                // Updateの戻り値で判定
                while (Update(disappearSpriteDrawer) && GameMain.getRelativeParam60FPS() != 0)
                {
                }
            }
            animationState = AnimationState.End;

            base.HideWithNotAnimation();
        }

        /// <summary>
        /// 決定演出を再生する
        /// </summary>
        internal void PlayDecisionAnimation()
        {
            // Restarts the decision motion from its first frame. It is ignored without a decision
            // drawer or during show/hide, so it cannot cut into an in/out animation.
            if (decisionSpriteDrawer != null && !IsInOutAnimating)
            {
                decisionSpriteDrawer.initialize();
                animationState = AnimationState.DecisionPlaying;
            }
        }

        /// <summary>
        /// Position sources run first and change only defaultPosition while a motion plays, because
        /// the motion is applied relative to it. They write Position directly only in End. The
        /// state machine then advances at most one drawer per call.
        /// </summary>
        protected override void UpdateCallback()
        {
            if (useVariablePosition)
            {
                // Both variables are read as numbers and converted to float for x and y.
                float x = (float)gameMain.data.system.GetVariable(variableNames.Item1);
                float y = (float)gameMain.data.system.GetVariable(variableNames.Item2);

                defaultPosition = new Vector2(x, y);
                if (animationState == AnimationState.End)
                {
                    Position = new Vector2(x, y);
                }
            }
            if (variableParserResult != null)
            {
                // The parsed VARIABLE_VECTOR2 content supplies x and y as attrs[0] and attrs[1],
                // read after UpdateVariable refreshes them from the game data.
                var position = variableParserResult.GetContent(GameContentParser.ContentType.VARIABLE_VECTOR2);
                if (position != null)
                {
                    variableParserResult.UpdateVariable(gameMain.data);
                    int x = position.attrs[0];
                    int y = position.attrs[1];

                    defaultPosition = new Vector2(x, y);
                    if (animationState == AnimationState.End)
                    {
                        Position = new Vector2(x, y);
                    }
                }
            }

            if (usePlayerPosition && gameMain.mapScene != null)
            {
                // MapScene用
                var hero = gameMain.mapScene.hero;
                if (hero != null)
                {
                    int x, y;
                    // The hero's head screen position plus MenuItem.pos is the target position.
                    gameMain.mapScene.GetCharacterScreenPos(hero, out x, out y, EffectPosType.Head);
                    float an_x = x;
                    float an_y = y;

                    an_x += MenuItem.pos.X;
                    an_y += MenuItem.pos.Y;

                    if (!playerPositionInitialized)
                    {
                        defaultPosition = new Vector2(an_x, an_y);
                        playerPositionInitialized = true;
                    }

                    const float rateSmooth = 0.2f;

                    // Exponential smoothing at rate 0.2 toward the target. Example: target 100
                    // from default 0 gives 20, then 36, then 48.8, approaching 100 over later
                    // calls.
                    an_x = an_x * rateSmooth + defaultPosition.X * (1f - rateSmooth);
                    an_y = an_y * rateSmooth + defaultPosition.Y * (1f - rateSmooth);

                    // Changes under 2 pixels on both axes are ignored, which stops small jitter
                    // near the target; the smoothed value is then dropped for this call.
                    if (Math.Abs(playerPosition.X - an_x) >= 2 || Math.Abs(playerPosition.Y - an_y) >= 2)
                    {
                        playerPosition.X = an_x;
                        playerPosition.Y = an_y;

                        defaultPosition = new Vector2(an_x, an_y);
                        if (animationState == AnimationState.End)
                        {
                            Position = new Vector2(an_x, an_y);
                        }
                    }
                }
            }

            if (animationState == AnimationState.End)
            {
                return;
            }

            switch (animationState)
            {
                case AnimationState.ShowPlaying:
                    {
                        //inなしも対応する
                        if (appearSpriteDrawer == null || !Update(appearSpriteDrawer))
                        {
                            Position = defaultPosition;
                            alpha = defaultAlpha;
                            scale = defaultScale;

                            animationState = (drawSpriteDrawer != null) ? AnimationState.DrawPlaying : AnimationState.End;
                        }
                        break;
                    }
                case AnimationState.DrawPlaying:
                    {
                        if (drawSpriteDrawer == null)
                        {
                            Position = defaultPosition;
                            alpha = defaultAlpha;
                            scale = defaultScale;
                        }
                        else
                        {
                            // The return value is ignored because Update rewinds an ended draw
                            // motion, which makes this phase loop until the state changes.
                            Update(drawSpriteDrawer, false);
                        }
                        break;
                    }
                case AnimationState.HidePlaying:
                    {
                        // outなしも対応する
                        if (disappearSpriteDrawer == null || !Update(disappearSpriteDrawer))
                        {
                            // モーション終了時にVisible状態にしておく
                            IsVisible = false;

                            animationState = AnimationState.End;
                        }
                        break;
                    }
                case AnimationState.DrawPlayingWhenNotFocsing:
                    {
                        if (drawWhenNotFocsingSpriteDrawer != null)
                        {
                            // returnEndPlaying true makes Update hold the final frame instead of
                            // rewinding; when it returns false, the latch stops further updates so
                            // the motion stays on its last pose.
                            if (isEndNotFocsingMotion || Update(drawWhenNotFocsingSpriteDrawer, true))
                            {
                                // 継続
                            }
                            else
                            {
                                // 終了したのでここで止める
                                isEndNotFocsingMotion = true;
                            }
                        }
                        else
                        {
                            // Without a not-focused motion this phase behaves like DrawPlaying.
                            if (drawSpriteDrawer == null)
                            {
                                Position = defaultPosition;
                                alpha = defaultAlpha;
                                scale = defaultScale;
                            }
                            else
                            {
                                Update(drawSpriteDrawer, false);
                            }
                        }
                        break;
                    }
                case AnimationState.DecisionPlaying:
                    {
                        // アニメだけ専用で持つが無い場合はなしで
                        if (decisionSpriteDrawer == null || !Update(decisionSpriteDrawer))
                        {
                            Position = defaultPosition;
                            alpha = defaultAlpha;
                            scale = defaultScale;

                            animationState = (drawSpriteDrawer != null) ? AnimationState.DrawPlaying : AnimationState.End;
                        }
                        break;
                    }
            }
        }

        protected override void DrawAll()
        {
            // An invisible object draws nothing, and base.DrawAll is never reached.
            if (!IsVisible)
            {
                return;
            }

            EffectDrawer effectDrawer;
            switch (animationState)
            {
                case AnimationState.ShowPlaying: effectDrawer = appearSpriteDrawer; break;
                case AnimationState.DrawPlaying: effectDrawer = drawSpriteDrawer; break;
                case AnimationState.HidePlaying: effectDrawer = disappearSpriteDrawer; break;
                case AnimationState.DrawPlayingWhenNotFocsing: effectDrawer = drawWhenNotFocsingSpriteDrawer; break;
                case AnimationState.DecisionPlaying: effectDrawer = decisionSpriteDrawer; break;
                default: effectDrawer = null; break;
            }
            // End, or a phase without a drawer, draws plainly with no mask.
            if (effectDrawer == null)
            {
                base.DrawAll();
                return;
            }

            // The drawer calls back with a mask action, which may be null. The mask is pushed only
            // around this object's base drawing and popped right after, so it does not leak to
            // later draws.
            effectDrawer.applyMaskForUi(defaultPosition, (Action<Action<Vector2>>)((Action<Vector2> applyMask) =>
            {
                if (applyMask != null)
                {
                    PushMaskUseSprite(applyMask);
                }

                base.DrawAll();

                if (applyMask != null)
                {
                    PopMask();
                }
            }));
        }

        /// <summary>
        /// Turns the anchor into a shift of the top-left corner by fractions of the scaled size.
        /// Example: Right with size (80,20) gives (-80,-10). TopLeft and any value not listed give
        /// zero.
        /// </summary>
        protected Vector2 CalculateOriginOffset()
        {
            var resultOffset = Vector2.Zero;
            var originSize = GetScaledSize();
            switch (origin)
            {
                case MenuItem.Origin.TopCenter:
                    resultOffset.X -= originSize.X * 0.5f;
                    break;
                case MenuItem.Origin.TopRight:
                    resultOffset.X -= originSize.X;
                    break;
                case MenuItem.Origin.Left:
                    resultOffset.Y -= originSize.Y * 0.5f;
                    break;
                case MenuItem.Origin.Center:
                    resultOffset.X -= originSize.X * 0.5f;
                    resultOffset.Y -= originSize.Y * 0.5f;
                    break;
                case MenuItem.Origin.Right:
                    resultOffset.X -= originSize.X;
                    resultOffset.Y -= originSize.Y * 0.5f;
                    break;
                case MenuItem.Origin.BottomLeft:
                    resultOffset.Y -= originSize.Y;
                    break;
                case MenuItem.Origin.BottomCenter:
                    resultOffset.X -= originSize.X * 0.5f;
                    resultOffset.Y -= originSize.Y;
                    break;
                case MenuItem.Origin.BottomRight:
                    resultOffset.X -= originSize.X;
                    resultOffset.Y -= originSize.Y;
                    break;
                // origin none
                case MenuItem.Origin.TopLeft:
                default:
                    break;
            }
            return resultOffset;
        }
        /// <summary>
        /// Returns to End, snapshots the current transform as defaults, and finalizes any old
        /// drawers. It then scans the sprite set's motions: each id is filled by the first matching
        /// motion. The same motion can fill several slots, each with its own EffectDrawer. The scan
        /// stops early once all five are set.
        /// </summary>
        protected void ResetSpriteProperty(MenuItem.Origin origin, Guid animationSpriteId, Guid appearAnimationMotionId, Guid disappearAnimationMotionId, Guid drawAnimationMotionId, Guid drawWhenNotFocsingAnimationMotionId, Guid decisionAnimationMotionId)
        {
            animationState = AnimationState.End;
            this.origin = origin;

            // Computed after origin is assigned, so centerOffset uses the new anchor.
            var originOffset = CalculateOriginOffset();

            defaultPosition = Position;
            defaultOffset = offset;
            defaultScale = scale;
            defaultAlpha = alpha;

            centerOffset = GetScaledSize() * 0.5f + originOffset;

            if (appearSpriteDrawer != null)
            {
                appearSpriteDrawer.finalize();
                appearSpriteDrawer = null;
            }
            if (disappearSpriteDrawer != null)
            {
                disappearSpriteDrawer.finalize();
                disappearSpriteDrawer = null;
            }
            if (drawSpriteDrawer != null)
            {
                drawSpriteDrawer.finalize();
                drawSpriteDrawer = null;
            }
            if (drawWhenNotFocsingSpriteDrawer != null)
            {
                drawWhenNotFocsingSpriteDrawer.finalize();
                drawWhenNotFocsingSpriteDrawer = null;
            }
            if (decisionSpriteDrawer != null)
            {
                decisionSpriteDrawer.finalize();
                decisionSpriteDrawer = null;
            }

            // If the set cannot be found, every drawer stays null and each phase falls back to the
            // default transform.
            var sprite = catalog.getItemFromGuid<NSpriteSet>(animationSpriteId);
            if (sprite != null)
            {
                foreach (var motion in sprite.motions)
                {
                    // Motions whose resource is not an NSprite are skipped.
                    var spriteData = (motion.sprite.getResource(null)) as NSprite;
                    if (spriteData != null)
                    {
                        if (appearSpriteDrawer == null && spriteData.guId == appearAnimationMotionId)
                        {
                            appearSpriteDrawer = new EffectDrawer(spriteData, catalog);
                        }
                        if (disappearSpriteDrawer == null && spriteData.guId == disappearAnimationMotionId)
                        {
                            disappearSpriteDrawer = new EffectDrawer(spriteData, catalog);
                        }
                        if (drawSpriteDrawer == null && spriteData.guId == drawAnimationMotionId)
                        {
                            drawSpriteDrawer = new EffectDrawer(spriteData, catalog);
                        }
                        if (drawWhenNotFocsingSpriteDrawer == null && spriteData.guId == drawWhenNotFocsingAnimationMotionId)
                        {
                            drawWhenNotFocsingSpriteDrawer = new EffectDrawer(spriteData, catalog);
                        }
                        if (decisionSpriteDrawer == null && spriteData.guId == decisionAnimationMotionId)
                        {
                            decisionSpriteDrawer = new EffectDrawer(spriteData, catalog);
                        }

                        // 全部セット完了したら終了
                        if (appearSpriteDrawer != null && disappearSpriteDrawer != null && drawSpriteDrawer != null && drawWhenNotFocsingSpriteDrawer != null && decisionSpriteDrawer != null)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same snapshot as ResetSpriteProperty, but only the decision drawer is rebuilt; the other
        /// drawers and their progress are kept.
        /// </summary>
        protected void ResetDecisionAnimation(Guid animationSpriteId, Guid decisionAnimationMotionId)
        {
            animationState = AnimationState.End;

            var originOffset = CalculateOriginOffset();

            defaultPosition = Position;
            defaultOffset = offset;
            defaultScale = scale;
            defaultAlpha = alpha;

            centerOffset = GetScaledSize() * 0.5f + originOffset;

            if (decisionSpriteDrawer != null)
            {
                decisionSpriteDrawer.finalize();
                decisionSpriteDrawer = null;
            }

            var sprite = catalog.getItemFromGuid<NSpriteSet>(animationSpriteId);
            if (sprite != null)
            {
                foreach (var motion in sprite.motions)
                {
                    var spriteData = (motion.sprite.getResource(null)) as NSprite;
                    if (spriteData != null)
                    {
                        if (decisionSpriteDrawer == null && spriteData.guId == decisionAnimationMotionId)
                        {
                            decisionSpriteDrawer = new EffectDrawer(spriteData, catalog);
                        }

                        // 全部セット完了したら終了
                        if (decisionSpriteDrawer != null)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the first Image-layer node to the transform, then advances the drawer. Node pos
        /// is an offset from defaultPosition, scale is a percentage, and colour alpha runs 0-255.
        /// Example: scale 50 on defaultScale (1,1) gives 0.5, and alpha 128 gives about 0.502. The
        /// transform is applied before update(), so it shows the node state from before this step.
        /// Returns true while playing; a NullReferenceException returns false, which callers treat
        /// as the end.
        /// </summary>
        private bool Update(EffectDrawer inSpriteDrawer, bool returnEndPlaying = false)
        {
            try
            {
                var mainNode = inSpriteDrawer.NodeList.FirstOrDefault(x => inSpriteDrawer.sprite.getLayerInfo((int)x.index).type == NSprite.LayerSettings.LayerType.Image);
                if (mainNode != null)
                {
                    // A missing pos or scale is replaced by a freshly constructed PosDef/ScaleDef.
                    var nodePos = mainNode.pos != null ? mainNode.pos : new NSprite.PosDef();
                    var nodeScale = mainNode.scale != null ? mainNode.scale : new NSprite.ScaleDef();

                    Position = defaultPosition + new Vector2(nodePos.x, nodePos.y) + centerOffset * new Vector2(1 - nodeScale.x / 100, 1 - nodeScale.y / 100);
                    alpha = mainNode.color.a / 255f;
                    scale = defaultScale * new Vector2(nodeScale.x / 100, nodeScale.y / 100);
                }
                bool bEndPlaying = inSpriteDrawer.isEndPlaying;
                // Effects are updated only while the engine is playing and this object and its
                // parents are visible by switch.
                bool bEnableUpdateEffect = GameMain.sIsPlayEngine && IsVisibleBySwitchWithParents;

                // Hold mode: one more step is taken at the ended position without rewinding, and
                // false is returned.
                if (returnEndPlaying && bEndPlaying)
                {
                    inSpriteDrawer.update(bEnableUpdateEffect, -1);
                    return !bEndPlaying;
                }

                // Drawは最初から再生させたいのでendPlayingだったら最初からにしておく
                if (bEndPlaying)
                {
                    // Loop mode: an ended drawer is rewound and stepped once with effects off, and
                    // false still reports the end of this cycle.
                    inSpriteDrawer.initialize();
                    inSpriteDrawer.update(false, 0);
                }
                else
                {
                    inSpriteDrawer.update(bEnableUpdateEffect, -1);
                }
                return !bEndPlaying;
            }
            catch (NullReferenceException)
            {
                return false;
            }
        }

        /// <summary>
        /// Rewinds only the draw motion's frame counter; other drawers keep their progress.
        /// </summary>
        public void ResetAnimationProgress()
        {
            if (drawSpriteDrawer != null)
            {
                drawSpriteDrawer.nowFrame = 0.0f;
            }
        }
    }
}
