/*
 * Wraps a SliderRenderer and forwards lifecycle, content, visibility and value calls to it, and
 * also passes the content and container-status calls on to its own children. The constructor and
 * SetParent both build a SliderProperty from the parent chain and create the renderer with it.
 * When a parent exists, the renderer is attached to that parent one depth level deeper. Update and
 * Draw reach the renderer only while the panel is drawable and visible. Release leaves
 * sliderRender null, and most forwarding methods dereference it without a check.
 */
using Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    public class SliderPanel : AbstractRenderObject
    {

        GameMain gameMain;
        Mellero.Common.Catalog catalog;

        /// <summary>
        /// Replaced whenever SetParent runs and set to null by Release.
        /// </summary>
        public SliderRenderer sliderRender = null;
        internal SliderPanel(GameMain gameMain, Mellero.Common.Catalog catalog, AbstractRenderObject parent, int insertIndex, Mellero.Common.Rom.MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail)
            : base(menuItem, menuItem.guid, parent, insertIndex, menuItem.drawable, menuItem.pos, menuItem.size, menuItem.scale, 1, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;

            var property = CreateSliderProperty(parent);
            // The renderer gets no parent and an insert index of -1 here. Parent and Depth are set
            // just below, and only when a parent was given.
            sliderRender = new SliderRenderer(gameMain, catalog, null, -1, menuItem, isPreview, isThumbnail, property);
            if (parent != null)
            {
                sliderRender.Parent = parent;
                sliderRender.Depth = parent.Depth + 1;
            }
        }

        public override Vector2 GetRenderPosition() { return base.GetRenderPosition(); }
        public override Vector2 GetRenderScale() { return base.GetRenderScale(); }

        public override void SetPositionForPreview(Vector2 position)  // With offsetted
        {
            // Uses a null check, so a released panel still repositions itself through base.
            sliderRender?.SetPositionForPreview(position);
            base.SetPositionForPreview(position);
        }

        public override LayoutObjectType GetRenderObjectType() { return LayoutObjectType.SliderPanel; }
        public override void CreateBattleContent()
        {
            sliderRender.CreateBattleContent();
        }

        public override void EnableCanUse(bool enable)
        {
            base.EnableCanUse(enable);

            // Passes the canUse field as base left it rather than the raw argument, so the
            // renderer follows the panel's stored state.
            sliderRender.EnableCanUse(this.canUse);
        }

        public override void SetParent(AbstractRenderObject parent)
        {
            base.SetParent(parent);

            // The renderer is rebuilt rather than re-parented because the container lookup depends
            // on the new parent. The old renderer is released before it is replaced.
            var property = CreateSliderProperty(parent);
            sliderRender?.Release();
            sliderRender = new SliderRenderer(gameMain, catalog, null, -1, MenuItem, isPreview, isThumbnail, property);
            if (parent != null)
            {
                sliderRender.Parent = parent;
                sliderRender.Depth = parent.Depth + 1;
            }
        }

        public override float GetRenderAlpha() { return base.GetRenderAlpha(); }


        public override void ConfigureContentProperty(int maximumContent)
        {
            sliderRender.ConfigureContentProperty(maximumContent);

            // The renderer is configured first, then each child with the same maximum.
            foreach (var child in Children)
                child.ConfigureContentProperty(maximumContent);
        }

        public override void UpdateGameContent(GameContent gameContent, bool skipBattleReplace = false)
        {
            sliderRender.UpdateGameContent(gameContent, skipBattleReplace);

            foreach (var child in Children)
                child.UpdateGameContent(gameContent, skipBattleReplace);
        }

        public override void ChangeSubMenuContainerRenderStatus(RenderStatus renderStatus, bool overrride)
        {
            sliderRender.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);

            foreach (var child in Children)
                child.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);
        }

        public float GetValue()
        {
            return sliderRender.Value;
        }
        public void SetValue(float value)
        {
            sliderRender.SetValue(value);
        }
        public void AddValue(float addedValue)
        {
            sliderRender.AddValue(addedValue);
        }
        public float GetMaximumValue()
        {
            return sliderRender.MaximumValue;
        }

        #region Cyclic functions
        protected override void UpdateCallback()
        {
            // Both checks gate the renderer's update; a hidden or non-drawable panel does no
            // update work.
            if (!drawable) return;

            if (!IsVisible)
                return;

            sliderRender.Update();
        }
        protected override bool DrawCallback()
        {
            if (!drawable) return false;

            if (!IsVisible)
                return false;

            sliderRender.Draw();

            // Returns false whether or not the renderer drew.
            return false;
        }
        public override void Release()
        {
            // The renderer is released and cleared before base releases the panel itself.
            sliderRender.Release();
            sliderRender = null;

            base.Release();
        }
        #endregion

        public override void Show()
        {
            sliderRender.Show();
            // The renderer is shown before IsVisible flips and base shows the panel.
            IsVisible = true;

            base.Show();
        }
        public override void Hide()
        {
            sliderRender.Hide();
            IsVisible = false;

            base.Hide();
        }
        /// <summary>
        /// Starts with all three references null and fills at most one container kind from the
        /// parent chain. For example, if the parent is a plain object whose parent is a
        /// MenuContainer, the sub-container checks fail, MenuContainer is set from the grandparent,
        /// and RenderContainer stays null.
        /// </summary>
        private SliderRenderer.SliderProperty CreateSliderProperty(AbstractRenderObject parent)
        {
            var property = new SliderRenderer.SliderProperty(null, null, null);

            if (parent == null)
                return property;

            MenuSubContainer menuSubContainer = parent as MenuSubContainer;
            property.MenuSubContainer = menuSubContainer;
            if (menuSubContainer == null)
            {
                menuSubContainer = parent.Parent as MenuSubContainer;
                property.MenuSubContainer = menuSubContainer;
            }
            // When a MenuSubContainer is found at the parent or grandparent, MenuContainer and
            // RenderContainer are left null.
            if (menuSubContainer != null)
                return property;

            MenuContainer menuContainer = parent as MenuContainer;
            property.MenuContainer = menuContainer;
            if (menuContainer == null)
            {
                menuContainer = parent.Parent as MenuContainer;
                property.MenuContainer = menuContainer;
                // The grandparent check guards the third level, so a MenuContainer can be found up
                // to the great-grandparent.
                if (menuContainer == null && parent.Parent != null)
                {
                    menuContainer = parent.Parent.Parent as MenuContainer;
                    property.MenuContainer = menuContainer;
                }
            }

            // Only the direct parent is tested here, and only once no MenuSubContainer was found;
            // MenuContainer may also be set by then.
            RenderContainer renderContainer = parent as RenderContainer;
            property.RenderContainer = renderContainer;

            return property;
        }
    }
}
