/*
 * Wraps a single ImageRenderer as a layout node that can also hold children. The constructor
 * builds the renderer from the same MenuItem and links it to this panel's parent one depth level
 * deeper. After that, most overrides forward position, size, angle, flip, visibility, animation
 * and render-status changes to the renderer, and several also walk Children. Touch hit testing is
 * sized from the image's own position and size, not from the panel's Size. After Release,
 * GetScaledSize and GetRenderPosition return Vector2.Zero.
 */
using Mellero.Common.Rom;
using Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    /// <summary>
    /// 画像コンテナ
    /// </summary>
    class ImagePanel : AbstractRenderObject
    {
        /// <summary>
        /// Kept, with catalog, so Copy can build an identical panel.
        /// </summary>
        private GameMain gameMain;
        private Mellero.Common.Catalog catalog;
        /// <summary>
        /// The one image this panel shows; Release sets it to null.
        /// </summary>
        private ImageRenderer imageRenderObject;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="gameMain">GameMainのインスタンス</param>
        /// <param name="parent">ParentObject</param>
        /// <param name="insertIndex">Parent内の挿入先のインデックス</param>
        /// <param name="menuItem">MenuItem</param>
        /// <param name="isPreview">プレビュー画面として使用しているか</param>
        /// <param name="isThumbnail">ゲームプレイ用のサムネイルとして使用しているか</param>
        internal ImagePanel(GameMain gameMain, Mellero.Common.Catalog catalog, AbstractRenderObject parent, int insertIndex, MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail) :
            base(menuItem, menuItem.guid, parent, insertIndex, menuItem.drawable, menuItem.pos, menuItem.size, menuItem.scale, 1, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;

            // The origin is forced to top-left on the shared MenuItem before the renderer is built
            // from it, so the image is laid out from its top-left corner whatever origin the item
            // was saved with.
            menuItem.origin = MenuSettings.MenuItem.Origin.TopLeft;
            // The renderer gets a null parent and index -1 here, and is linked below by assigning
            // Parent and Depth directly.
            imageRenderObject = new ImageRenderer(gameMain,
                                                  catalog,
                                                  menuItem.guid,
                                                  null,
                                                  -1, menuItem.drawable, menuItem.pos, menuItem.offset, menuItem.size,
                                                  menuItem.scale, menuItem.GetTextColor(), 1, menuItem, isPreview, isThumbnail);
            // With a parent, the renderer sits one depth level below it; with none it stays
            // unlinked until SetParent supplies one.
            if (parent != null)
            {
                imageRenderObject.Parent = parent;
                imageRenderObject.Depth = parent.Depth + 1;
            }
        }

        /// <summary>
        /// Size comes from the image, not from the panel's own Size field.
        /// </summary>
        public override Vector2 GetScaledSize()
        {
            if (imageRenderObject != null)
            {
                return imageRenderObject.GetScaledSize();
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Reports the image's position as the render position, so callers place things relative to
        /// the picture rather than the panel's stored Position.
        /// </summary>
        public override Vector2 GetRenderPosition()
        {
            if (imageRenderObject != null)
            {
                return imageRenderObject.GetImagePosition();
            }

            return Vector2.Zero;
        }

        /// <summary>
        /// Preview placement sets both positions directly, without the recalculation that
        /// SetRenderPosition runs.
        /// </summary>
        public override void SetPositionForPreview(Vector2 position)
        {
            Position = position;
            imageRenderObject.Position = position;
        }

        /// <summary>
        /// Base turns the global position into this panel's position; the renderer is then given
        /// the same value and recalculated so the image follows at once.
        /// </summary>
        public override Vector2 SetRenderPosition(Vector2 globalPosition)
        {
            Position = base.SetRenderPosition(globalPosition);
            imageRenderObject.Position = Position;
            imageRenderObject.ReCalculatePostion();
            return Position;
        }

        public override void SetSize(Vector2 size)
        {
            Size = size;
            imageRenderObject.Size = size;
        }

        public override void SetAngle(float angle)
        {
            imageRenderObject.SetAngle(angle);
        }

        public override void SetFlip(int flip)
        {
            imageRenderObject.SetFlip(flip);
        }

        /// <summary>
        /// 座標を再計算します
        /// </summary>
        public override void ReCalculatePostion()
        {
            // The renderer must receive Position before its own recalculation, or it would
            // recompute from the previous value.
            imageRenderObject.Position = Position;
            imageRenderObject.ReCalculatePostion();
            base.ReCalculatePostion();
        }

        public override LayoutObjectType GetRenderObjectType()
        {
            return LayoutObjectType.ImagePanel;
        }
        /// <summary>
        /// True if the image or any child has content; children are checked only when the image has
        /// none.
        /// </summary>
        public override bool ContainsRenderContent()
        {
            if (imageRenderObject.ContainsRenderContent()) return true;
            foreach (var obj in Children)
            {
                if (obj.ContainsRenderContent()) return true;
            }
            return false;
        }
        
        public override void ChangeAnimationState(SpriteRenderObject.AnimationState animationState)
        {
            imageRenderObject.ChangeAnimationState(animationState);
            base.ChangeAnimationState(animationState);
        }

        /// <summary>
        /// Base runs first and the renderer receives the canUse field, not the argument, so it
        /// follows whatever base stored.
        /// </summary>
        public override void EnableCanUse(bool enable)
        {
            base.EnableCanUse(enable);
            imageRenderObject.EnableCanUse(canUse);
        }

        public override void SetParent(AbstractRenderObject parent)
        {
            // Mirrors the constructor's linking; with a null parent the renderer's Parent is
            // cleared and its Depth is left as it was.
            base.SetParent(parent);
            if(parent != null)
            {
                imageRenderObject.Parent = parent;
                imageRenderObject.Depth = parent.Depth + 1;
            }
            else
            {
                imageRenderObject.Parent = null;
            }
        }

        /// <summary>
        /// The collider covers the drawn image; addtionalContainerSize is not used here and is only
        /// passed on to children.
        /// </summary>
        public override void UpdateTouchCollider(Vector2 addtionalContainerSize)
        {
            Vector2 pos = imageRenderObject.GetImagePosition();
            touchRectCollider.SetPositinAndLength(pos, imageRenderObject.GetImageSize());

            foreach (var child in Children)
            {
                child.UpdateTouchCollider(addtionalContainerSize);
            }
        }

        public override void DrawLineRect(Color color)
        {
            imageRenderObject.DrawLineRect(color);
        }

        /// <summary>
        /// 画像とコライダーを削除する
        /// </summary>
        public override void Release()
        {
            // The renderer is released before base and then dropped.
            imageRenderObject.Release();
            imageRenderObject = null;
            base.Release();
        }

        public override void Show()
        {
            imageRenderObject.Show();
            // IsVisible is what DrawCallback checks before drawing the image.
            IsVisible = true;
            base.Show();
        }

        public override void Hide()
        {
            imageRenderObject.Hide();
            IsVisible = false;
            base.Hide();
        }

        public override void ConfigureContentProperty(int maximumContent)
        {
            imageRenderObject.ConfigureContentProperty(maximumContent);
            foreach(var child in Children)
            {
                child.ConfigureContentProperty(maximumContent);
            }
        }

        public override void ConfigureContentProperty(int maximumContent, bool updateRenderPanel)
        {
            imageRenderObject.ConfigureContentProperty(maximumContent, updateRenderPanel);
            foreach (var child in Children)
            {
                child.ConfigureContentProperty(maximumContent, updateRenderPanel);
            }
        }

        /// <summary>
        /// Only children receive the game content; the image itself is not given it.
        /// </summary>
        public override void UpdateGameContent(AbstractRenderObject.GameContent gameContent, bool skipBattleReplace = false)
        {
            foreach(var child in Children)
            {
                child.UpdateGameContent(gameContent, skipBattleReplace);
            }
        }

        /// <summary>
        /// Base is reset before the renderer, while ChangeSubMenuContainerRenderStatus goes to the
        /// renderer first and then to each child.
        /// </summary>
        public override void ResetSubMenuContainerRenderStatus()
        {
            base.ResetSubMenuContainerRenderStatus();
            imageRenderObject.ResetSubMenuContainerRenderStatus();
        }

        public override void ChangeSubMenuContainerRenderStatus(AbstractRenderObject.RenderStatus renderStatus, bool overrride)
        {
            imageRenderObject.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);
            foreach (var child in Children)
            {
                child.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);
            }
        }
        public override void ChangeBattleResultVisible(GameContent gameContent)
        {
            foreach(var child in Children)
            {
                child.ChangeBattleResultVisible(gameContent);
            }
        }

        /// <summary>
        /// The new panel is built from the same MenuItem and flags under the given parent, then
        /// each child copies itself into it; the values returned by child.Copy are not kept, so the
        /// copied children are linked only through the parent they receive.
        /// </summary>
        public override AbstractRenderObject Copy(AbstractRenderObject parent)
        {
            var copeiedImagePanel = new ImagePanel(gameMain, catalog, parent, -1, MenuItem, isPreview, isThumbnail);
            foreach(AbstractRenderObject child in Children)
            {
                child.Copy(copeiedImagePanel);
            }

            return copeiedImagePanel;
        }

        /// <summary>
        /// The renderer updates first so the collider uses this frame's image position; in preview
        /// the Graphics sprite offset is added to that position.
        /// </summary>
        protected override void UpdateCallback()
        {
            imageRenderObject.Update();
            Vector2 imagePos = imageRenderObject.GetImagePosition();
            if (isPreview) imagePos += Graphics.sInstance.mSpriteOffset;
            touchRectCollider.SetPositinAndLength(imagePos, imageRenderObject.GetImageSize());
        }

        /// <summary>
        /// Draws only when both drawable and IsVisible are set, and returns false in every case.
        /// </summary>
        protected override bool DrawCallback()
        {
            if (!drawable) return false;
            if (!IsVisible) return false;

            imageRenderObject.Draw();

            return false;
        }
    }
}
