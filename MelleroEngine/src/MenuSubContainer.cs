/*
 * Builds and draws one cell of a menu grid: a background window, a selected-state window and a
 * cursor image, all owned by this object. When its parent is a MenuContainer, CreateWindow
 * registers the cell with that container, takes size, colours and cursor settings from the
 * container's sub-panel property, and places the cell by its index in rows or columns. With no
 * parent it builds the three renderers from default, zero-sized properties; a parent of another
 * type leaves them null. Show, hide, animation, update and release calls are passed on to the
 * three renderers. A RenderStatus whose indices hold this cell's paged index (index plus page
 * times cells per page) overrides its children's rendering and can force the cursor to stay shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Mellero.Common;
using Rom = Mellero.Common.Rom;

namespace Mellero.Engine
{
    public class MenuSubContainer : SpriteRenderObject
    {

        /// <summary>
        /// Background window, drawn on every frame the cell is drawable and visible; its visibility
        /// is copied into IsVisible on each update.
        /// </summary>
        private WindowRenderer windowRenderObject = null;
        /// <summary>
        /// Window drawn over the background while the cell is selected, or while ForceUseBlinker is
        /// on; its blinker is switched by Selected and ForceUseBlinker.
        /// </summary>
        private WindowRenderer selectedWindowRenderObject = null;
        /// <summary>
        /// Cursor image, drawn only while the cell is selected and the cursor is not hidden.
        /// </summary>
        private ImageRenderer cursorRenderObject = null;

        /// <summary>
        /// Parent cast to MenuContainer when the renderers are built; null means paging, layout and
        /// registration steps are skipped.
        /// </summary>
        private MenuContainer menuContainer = null;

        /// <summary>
        /// Backing flag for Selected; ChangeSubMenuContainerRenderStatus also writes it directly,
        /// which skips the setter's blinker update.
        /// </summary>
        private bool selected = false;
        /// <summary>
        /// Set by SetCursorVisible; in DrawCallback it suppresses both the cursor and the selected
        /// background, but only in the selected branch.
        /// </summary>
        private bool hideCursor = false;
        /// <summary>
        /// Copied from the sub-panel property in CreateWindow; the Selected setter touches the
        /// blinker only when this is true.
        /// </summary>
        private bool useBlinker = false;
        private bool forceUseBlinker = false;
        /// <summary>
        /// Sub-panel offset plus origin offset added to the menu item position; the preview getters
        /// and setters strip or re-add it.
        /// </summary>
        private Vector2 subMenuMargin = Vector2.Zero;
        

        /// <summary>
        /// Grid cell offset from CreateWindow or GetPositionAt, kept apart from Position and added,
        /// scaled, in GetRenderPosition.
        /// </summary>
        private Vector2 subMenuOffset = Vector2.Zero;

        /// <summary>
        /// Last RenderStatus whose indices held this cell's paged index; null when none matched or
        /// after a reset.
        /// </summary>
        private RenderStatus currentRenderStatus = null;

        internal Guid OpenMenuGuid
        {
            get { return MenuItem.openMenuGuid; }
        }

        /// <summary>
        /// With no cursor the getter returns a far-away point. The setter only sets the cursor's
        /// easing start position, and does nothing when there is no cursor.
        /// </summary>
        internal Vector2 CurosorPosition
        {
            get
            {
                if (cursorRenderObject == null)
                {
                    // 画面外の位置で返す
                    return new Vector2(10000, 10000);
                }

                return cursorRenderObject.GetRenderPosition();
            }
            set
            {
                if (cursorRenderObject != null)
                {
                    cursorRenderObject.StartEasingPosition = value;
                }
            }
        }

        /// <summary>
        /// Gives -1 when the parent is not a MenuContainer; the local variable reads Parent at call
        /// time and hides the field of the same name.
        /// </summary>
        public int PagedIndex {
            get {
                int res = -1;
                MenuContainer menuContainer = Parent as MenuContainer;

                if (menuContainer != null) {
                    if (menuContainer.UsePaging && !DisableAutoIndex) {
                        int childrenSubContainerCount = menuContainer.GetChildrenSubContainerCountWithOutDisableAutoIndex();
                        // With 6 auto-indexed cells per page, page 2 and MenuIndex 3, the result
                        // is 3 + 6 * 2 = 15. Cells with DisableAutoIndex keep their raw index.
                        res = MenuIndex + childrenSubContainerCount * menuContainer.Page;
                    }
                    else {
                        res = MenuIndex;
                    }
                }

                return res;
            }
        }

        internal bool IsAlwaysShowCursor {
            get {
                // True only when a status is stored, that status asks for an always-shown cursor,
                // and its indices hold this cell's current paged index.
                return currentRenderStatus != null && currentRenderStatus.alwaysShowCursor && currentRenderStatus.indices.Contains(PagedIndex);
            }
        }

        internal bool Selected
        {
            get { return selected; }
            set
            {
                // While the cursor must stay shown, any assignment becomes true, so deselecting
                // such a cell has no effect.
                if (IsAlwaysShowCursor) {
                    value = true;
                }

                selected = value;
                if (selectedWindowRenderObject != null && useBlinker)
                {
                    selectedWindowRenderObject.UseBlinker = value;
                }
            }
        }

        /// <summary>
        /// The getter is private; UpdateCallback and DrawCallback read it to keep the selected
        /// window blinking and drawn even when the cell is not selected.
        /// </summary>
        internal bool ForceUseBlinker
        {
            private get
            {
                return forceUseBlinker;
            }
            set
            {
                forceUseBlinker = value;

                if (forceUseBlinker)
                {
                    if (selectedWindowRenderObject != null)
                    {
                        selectedWindowRenderObject.UseBlinker = true;
                    }
                }
                else
                {
                    // Turning the flag off stops the blinker only on an unselected cell, so a
                    // selected cell keeps blinking.
                    if (!selected && selectedWindowRenderObject != null)
                    {
                        selectedWindowRenderObject.UseBlinker = false;
                    }
                }
            }
        }

        /// <summary>
        /// Set by EnableSubContainerWithChildern, only on the cell whose MenuIndex matches the
        /// given index.
        /// </summary>
        internal bool Enable { get; private set; }

        /// <summary>
        /// Page, PageSize and OnePageContentAmount are copies of the container's values, refreshed
        /// in ConfigureContentProperty, SetSelectIndexWithChildern and UpdateCallback.
        /// </summary>
        internal int Page { get; private set; }

        internal int PageSize { get; private set; }

        internal int OnePageContentAmount { get; private set; }

        internal bool HeadEdge { get; set; }

        internal bool TailEdge { get; set; }

        internal bool UseHideContainerOptionWhenOpen { get; set; }

        internal Rom.MenuSettings.MenuItem.OpenLayoutBehavior OpenLayoutBehavior { get; set; }

        internal Guid LayoutStateGuid { get; set; }

        /// <summary>
        /// Read from the menu item in ResetProperty; it picks the index method at the end of
        /// CreateWindow and keeps the page offset out of the paged index.
        /// </summary>
        internal bool DisableAutoIndex { get; private set; }

        internal MenuSubContainer(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, int insertIndex, Rom.MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail)
            : base(gameMain, catalog, menuItem.guid, parent, insertIndex, menuItem.drawable, menuItem.pos, new Vector2(0, 0), menuItem.size, menuItem.scale, 1, menuItem, isPreview, isThumbnail)
        {
            // Set to 0 first; CreateWindow later replaces it with the container's index for this
            // cell.
            MenuIndex = 0;

            Enable = true;
            HeadEdge = false;
            TailEdge = true;
            currentRenderStatus = null;
            // Must run before CreateWindow, which reads DisableAutoIndex and passes origin to the
            // cursor renderer.
            ResetProperty();

            if (parent != null)
            {
                menuContainer = parent as MenuContainer;
                // A parent that is not a MenuContainer gets no renderers, so every
                // renderer-forwarding method below skips them.
                if (menuContainer != null)
                {
                    MenuContainer.MenuSubPanelProperty menuSubPanelProperty = menuContainer.CreateMenuSubPanelProperty();
                    CreateWindow(catalog, parent, menuSubPanelProperty);
                }
            }
            else
            {
                // No parent: the renderers get zero position, offset and size, unit scale, and the
                // menu item's window colour.
                var renderProperty = new AbstractRenderObject.RenderProperty(false, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.One, menuItem.GetWindowColor(), 1);

                windowRenderObject = new WindowRenderer(gameMain, catalog, null, -1, renderProperty, menuItem.useAddWindowColor, isPreview, isThumbnail);
                windowRenderObject.Parent = parent;

                windowRenderObject.Parent = this;

                {
                    selectedWindowRenderObject = new WindowRenderer(gameMain, catalog, null, -1, renderProperty, menuItem.useAddWindowColor, isPreview, isThumbnail);
                    selectedWindowRenderObject.Parent = parent;

                    selectedWindowRenderObject.Parent = this;
                }

                cursorRenderObject = new ImageRenderer(gameMain, catalog, Guid.Empty, null, -1, menuItem.drawable, renderProperty.Position, renderProperty.Offset, renderProperty.Size, renderProperty.Scale, Color.White, 1, null, isPreview, isThumbnail);
                cursorRenderObject.Parent = parent;

                cursorRenderObject.Parent = this;
                // The cursor clips itself only when the menu item's useClipping is set.
                cursorRenderObject.UseClipping = IsClippingSelf();
            }

            // An insertion index of zero or more makes the parent container rebuild and reset its
            // sub-containers after this one has been added.
            if (insertIndex >= 0)
            {
                if (menuContainer != null)
                {
                    // 一時的な対処　本来は必要ない
                    menuContainer.CreateMenuSubContainers();
                    menuContainer.ResetSubContainers();
                }
            }
        }

        public override Vector2 GetRenderPosition()
        {
            var renderObjPosition = CalcRenderPosition(Position);
            var renderScale = GetRenderScale();

            // Example: cell offset (0, 48) at render scale 2 adds (0, 96) to the rendered
            // position.
            return renderObjPosition + subMenuOffset * renderScale;
        }

        public override void SetPositionForPreview(Vector2 position)
        {
            // Preview positions exclude subMenuMargin, so the margin is added here and stored as
            // defaultPosition; GetPositionForPreview subtracts it again, so a round trip returns
            // the same value.
            base.SetPositionForPreview(position + subMenuMargin);
            defaultPosition = position + subMenuMargin;
        }

        public override Vector2 GetPositionForPreview()
        {
            return Position - subMenuMargin;
        }

        public Vector2 GetDefaultDrawPosition()
        {
            // Leaves out the grid cell offset, which only GetRenderPosition adds.
            return MenuItem.pos + subMenuMargin;
        }

        public override LayoutObjectType GetRenderObjectType()
        {
            return LayoutObjectType.MenuSubContainer;
        }

        public override void ChangeAnimationState(AnimationState animationState)
        {
            // The three renderers change state before base, so they follow the same animation
            // state as the cell.
            if (windowRenderObject != null)
            {
                windowRenderObject.ChangeAnimationState(animationState);
            }

            if (selectedWindowRenderObject != null)
            {
                selectedWindowRenderObject.ChangeAnimationState(animationState);
            }

            if (cursorRenderObject != null)
            {
                cursorRenderObject.ChangeAnimationState(animationState);
            }
            
            base.ChangeAnimationState(animationState);
        }

        public override void ResetSubMenuContainerRenderStatus()
        {
            // Dropping the stored status also makes IsAlwaysShowCursor false.
            currentRenderStatus = null;

            base.ResetSubMenuContainerRenderStatus();
        }

        public override void SetParent(AbstractRenderObject parent)
        {
            base.SetParent(parent);

            // Uses the menuContainer recorded when the renderers were last built; this method does
            // not reassign the field.
            if (menuContainer != null)
            {
                // 一時的な対処　本来は必要ない
                menuContainer.CreateMenuSubContainers();
                menuContainer.ResetSubContainers();
            }
        }

        /// <summary>
        /// MenuSubContainer自体を消す場合はthisを、以外はnullを返す
        /// </summary>
        public override AbstractRenderObject Remove(Rom.MenuSettings.MenuItem menuItem)
        {
            AbstractRenderObject ret = base.Remove(menuItem);
            // Only when base removed this cell itself is it taken out of the container, and the
            // remaining siblings reset and the container's special render object updated.
            if (ret != null && ret == this)
            {
                if (menuContainer != null)
                {
                    menuContainer.RemoveMenuSubContainer(this);
                    menuContainer.ResetSubContainers();
                    menuContainer.UpdateSpecialRenderObject();
                }
            }

            return ret;
        }

        public override void Release()
        {
            // Each renderer is nulled after release, so the null checks in other methods skip it
            // from then on.
            if (windowRenderObject != null)
            {
                windowRenderObject.Release();
                windowRenderObject = null;
            }

            if (selectedWindowRenderObject != null)
            {
                selectedWindowRenderObject.Release();
                selectedWindowRenderObject = null;
            }

            if (cursorRenderObject != null)
            {
                cursorRenderObject.Release();
                cursorRenderObject = null;
            }

            base.Release();
        }

        public override void Show()
        {
            // Show, ShowWithNotAnimation, Hide and HideWithNotAnimation each pass the same call to
            // all three renderers before base.
            if (windowRenderObject != null)
            {
                windowRenderObject.Show();
            }

            if (selectedWindowRenderObject != null)
            {
                selectedWindowRenderObject.Show();
            }

            if (cursorRenderObject != null)
            {
                cursorRenderObject.Show();
            }


            base.Show();
        }
        public override void ShowWithNotAnimation()
        {
            if (windowRenderObject != null)
            {
                windowRenderObject.ShowWithNotAnimation();
            }

            if (selectedWindowRenderObject != null)
            {
                selectedWindowRenderObject.ShowWithNotAnimation();
            }

            if (cursorRenderObject != null)
            {
                cursorRenderObject.ShowWithNotAnimation();
            }

            base.ShowWithNotAnimation();
        }

        public override void Hide()
        {
            if (windowRenderObject != null)
            {
                windowRenderObject.Hide();
            }

            if (selectedWindowRenderObject != null)
            {
                selectedWindowRenderObject.Hide();
            }

            if (cursorRenderObject != null)
            {
                cursorRenderObject.Hide();
            }

            base.Hide();
        }

        public override void HideWithNotAnimation()
        {
            if (windowRenderObject != null)
            {
                windowRenderObject.HideWithNotAnimation();
            }

            if (selectedWindowRenderObject != null)
            {
                selectedWindowRenderObject.HideWithNotAnimation();
            }

            if (cursorRenderObject != null)
            {
                cursorRenderObject.HideWithNotAnimation();
            }

            base.HideWithNotAnimation();
        }

        internal void PlayWindowDecisionAnimation()
        {
            // Plays this cell's own decision animation from base, not one on the window renderers.
            PlayDecisionAnimation();
        }

        public override void Lock()
        {
            if (cursorRenderObject != null)
            {
                // Locking switches the cursor to its not-focused draw animation; UnLock switches
                // it back to the normal draw animation.
                cursorRenderObject.PlayDrawNotFocosingAnimation();
            }

            base.Lock();
        }

        public override void UnLock()
        {
            if (cursorRenderObject != null)
            {
                cursorRenderObject.PlayDrwaAnimation();
            }

            base.UnLock();
        }

        public override Rectangle GetClipRectangle(Rectangle? currentClipRectAngle)
        {
            // Own bounds truncated to int are the fallback when no window exists; otherwise the
            // window's clip rectangle is used.
            var windowRenderClipRectangle = new Rectangle((int)Position.X, (int)Position.Y, (int)Size.X, (int)Size.Y);

            if (windowRenderObject != null)
            {
                windowRenderClipRectangle = windowRenderObject.GetClipRectangle(null);
            }

            if (currentClipRectAngle.HasValue)
            {
                // An incoming clip is narrowed to the overlap with this cell's window. Example:
                // incoming (0,0,200,200) and window (150,150,100,100) give (150,150,50,50).
                currentClipRectAngle = CreateIntersectRectangle(currentClipRectAngle.Value, windowRenderClipRectangle);
            }
            else
            {
                currentClipRectAngle = windowRenderClipRectangle;
            }

            // With clippingWithParent, the narrowed rectangle is passed up so each ancestor can
            // narrow it further.
            if (MenuItem.clippingWithParent && Parent != null)
            {
                return Parent.GetClipRectangle(currentClipRectAngle);
            }

            return currentClipRectAngle.Value;
        }

        public override bool GetClipRectangleSolo(out Rectangle val)
        {
            // Always reports a rectangle: the window's clip rectangle when the window exists, else
            // own bounds.
            val = new Rectangle((int)Position.X, (int)Position.Y, (int)Size.X, (int)Size.Y);

            if (this.windowRenderObject != null) {
                val = windowRenderObject.GetClipRectangle(null);
            }

            return true;
        }

        public override Rectangle GetChildClipRectangle()
        {
            // The window's child clip rectangle is preferred; own bounds are used only when no
            // window exists.
            var childClipRectangle = new Rectangle((int)Position.X, (int)Position.Y, (int)Size.X, (int)Size.Y);

            if (windowRenderObject != null)
            {
                childClipRectangle = windowRenderObject.GetChildClipRectangle();
            }

            return childClipRectangle;
        }

        public override bool IsClipChildren()
        {
            // Cells always clip their children, whatever the menu item's flags say.
            return true;
        }

        public override bool IsClippingWithParent()
        {
            return MenuItem?.clippingWithParent ?? false;
        }
        public override bool IsClippingSelf()
        {
            return MenuItem?.useClipping ?? false;
        }
        public override bool IsClipRecursive()
        {
            // Reads the same clippingWithParent flag as IsClippingWithParent.
            return MenuItem.clippingWithParent;
        }

        public override Vector2 GetWindowPadding()
        {
            // Padding and render size come from the background window when it exists, else from
            // base.
            if (windowRenderObject != null)
            {
                return windowRenderObject.GetWindowPadding();
            }

            return base.GetWindowPadding();
        }

        public override Vector2 GetWindowRenderSize(Vector2 size)
        {
            if (windowRenderObject != null)
            {
                return windowRenderObject.GetWindowRenderSize(size);
            }

            return base.GetWindowRenderSize(size);
        }

        public override Rom.MenuSettings.MenuItem GetMenuItem()
        {
            Rom.MenuSettings.MenuItem ret = null;

            if (MenuItem != null)
            {
                ret = MenuItem;
            }

            return ret;
        }

        public override void ConfigureContentProperty(int maximumContent)
        {
            ConfigureContentProperty(maximumContent, false);
        }

        public override void ConfigureContentProperty(int maximumContent, bool updateRenderPanel)
        {
            // Without a MenuContainer only the children and base are configured; paging values and
            // drawable stay as they were.
            if (menuContainer != null)
            {
                Page = menuContainer.Page;
                OnePageContentAmount = menuContainer.GetChildrenSubContainerCountWithOutDisableAutoIndex();

                if (!isPreview)
                {
                    // Outside preview, whether the cell is drawn depends on the container's
                    // IsUsable check.
                    drawable = menuContainer.IsUsable(this);
                }

                if (drawable && cursorRenderObject != null)
                {
                    // The cursor is shown again only once its current animation has ended, so an
                    // animation still running is not restarted.
                    if (cursorRenderObject.IsEndOfAnimation)
                    {
                        cursorRenderObject.Show();
                    }
                }
            }

            foreach (var renderObject in Children) {
                renderObject.ConfigureContentProperty(maximumContent);
            }
            base.ConfigureContentProperty(maximumContent, updateRenderPanel);
        }

        public override void ChangeSubMenuContainerRenderStatus(RenderStatus renderStatus, bool overrride)
        {
            overrideRenderColor = null;

            // Uses the stored Page and OnePageContentAmount. Example: MenuIndex 1, 4 cells per
            // page, page 1 gives 1 + 4 * 1 = 5; with DisableAutoIndex it stays 1.
            int pagedIndex = MenuIndex + OnePageContentAmount * Page;

            if (DisableAutoIndex) {
                pagedIndex = MenuIndex;
            }

            currentRenderStatus = null;

            // A match stores the status and forces override on for every child; with no match the
            // caller's override flag is passed down unchanged.
            if (renderStatus.indices.Contains(pagedIndex))
            {
                overrride = true;
                currentRenderStatus = renderStatus;

                if (renderStatus.alwaysShowCursor) {
                    // Writes the field directly, so the selected window's blinker is not updated
                    // here.
                    selected = true;
                }
            }


            // Base is not called; children receive the status only through this loop.
            foreach (var child in Children)
            {
                child.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);
            }
        }

        public override AbstractRenderObject Copy(AbstractRenderObject parent)
        {
            return base.Copy(parent);
        }

        public override void SetSelectIndexWithChildern(int index)
        {
            if (menuContainer != null)
            {
                // Paging values are refreshed from the container before base uses the index.
                Page = menuContainer.Page;
                OnePageContentAmount = menuContainer.GetChildrenSubContainerCountWithOutDisableAutoIndex();
            }

            base.SetSelectIndexWithChildern(index);
        }

        public override void EnableSubContainerWithChildern(bool enable, int subPanelIndex)
        {
            // Each cell compares its own MenuIndex, so the call can go to the whole tree and only
            // the matching cell changes.
            if (MenuIndex == subPanelIndex)
            {
                Enable = enable;
            }

            foreach (AbstractRenderObject abstractRenderObject in Children)
            {
                abstractRenderObject.EnableSubContainerWithChildern(enable, subPanelIndex);
            }
        }

        public override Tuple<Rom.MenuSettings.MenuItem.ActionType, AbstractRenderObject> GetInputtingActionAndObjectWithChildern()
        {
            // Cells with no action input return ActionType.None with a null object and skip the
            // children.
            if (MenuItem.actionInput == Rom.MenuSettings.MenuItem.ActionInputs.NONE)
            {
                return new Tuple<Rom.MenuSettings.MenuItem.ActionType, AbstractRenderObject>(Rom.MenuSettings.MenuItem.ActionType.None, null);
            }
            else
            {
                // An input value not handled below leaves KeyStates.NONE for the key test.
                Input.KeyStates keyStates = Input.KeyStates.NONE;

                switch (MenuItem.actionInput)
                {
                    case Rom.MenuSettings.MenuItem.ActionInputs.NONE:
                        return new Tuple<Rom.MenuSettings.MenuItem.ActionType, AbstractRenderObject>(Rom.MenuSettings.MenuItem.ActionType.None, null);
                    case Rom.MenuSettings.MenuItem.ActionInputs.ACTION1:
                        keyStates = Input.KeyStates.ACTION1;
                        break;
                    case Rom.MenuSettings.MenuItem.ActionInputs.ACTION2:
                        keyStates = Input.KeyStates.ACTION2;
                        break;
                    case Rom.MenuSettings.MenuItem.ActionInputs.ACTION3:
                        keyStates = Input.KeyStates.ACTION3;
                        break;
                }

                // A key trigger in the menu game state returns this cell's action types with the
                // cell itself; otherwise base looks for an action.
                if (Input.KeyTest(Input.StateType.TRIGGER, keyStates, Input.GameState.MENU))
                {
                    return new Tuple<Rom.MenuSettings.MenuItem.ActionType, AbstractRenderObject>(MenuItem.actionTypes, this);
                }
                else
                {
                    return base.GetInputtingActionAndObjectWithChildern();
                }
            }
        }

        internal bool SelectMyself()
        {
            // Returns false without a container; otherwise returns the container's result of
            // selecting this cell.
            if (menuContainer == null)
            {
                return false;
            }

            return menuContainer.SelectMenusSubContainer(this);
        }

        internal void SetCursorVisible(bool state)
        {
            hideCursor = !state;
        }

        internal List<AbstractRenderObject> CopyChildren(AbstractRenderObject parent)
        {
            // Copies each direct child under the given parent; a child whose Copy returns null is
            // left out.
            var renderObjects = new List<AbstractRenderObject>();

            foreach (var renderObject in Children)
            {
                AbstractRenderObject renderObject2 = renderObject.Copy(parent);
                if (renderObject2 != null)
                {
                    renderObjects.Add(renderObject2);
                }
            }

            return renderObjects;
        }

        internal SliderPanel GetSliderPanelFromChildren()
        {
            // Searches direct children only and returns the first SliderPanel; null when there is
            // none.
            foreach (var renderObject in Children)
            {
                if (renderObject is SliderPanel sliderPanel)
                {
                    return sliderPanel;
                }
            }

            return null;
        }

        internal void SetSliderValue(float value, int index)
        {
            // Ignored unless the index is this cell's MenuIndex, so a caller can send it to every
            // cell and only one reacts.
            if (index != MenuIndex)
            {
                return;
            }

            foreach (var renderObject in Children)
            {
                if (renderObject is SliderPanel sliderPanel)
                {
                    // Every direct SliderPanel child gets the value, not only the first one.
                    sliderPanel.SetValue(value);
                }
            }
        }

        internal SpinPanel GetSpinPanelFromChildren()
        {
            foreach (var renderObject in Children)
            {
                // Direct children only; returns the first SpinPanel or null.
                if (renderObject is SpinPanel spinPanel)
                {
                    return spinPanel;
                }
            }

            return null;
        }

        internal void SetSpinValue(int value, int index)
        {
            // As with sliders, only the cell whose MenuIndex matches applies the value, to all its
            // direct SpinPanel children.
            if (index != MenuIndex)
            {
                return;
            }

            foreach (var renderObject in Children)
            {
                if (renderObject is SpinPanel spinPanel)
                {
                    spinPanel.SetValue(value);
                }
            }
        }

        internal void ResetSubContainer()
        {
            // All three renderers are released and rebuilt, reading Parent and MenuItem as they
            // are now rather than the constructor's arguments.
            if (windowRenderObject != null)
            {
                windowRenderObject.Release();
                windowRenderObject = null;
            }

            if (selectedWindowRenderObject != null)
            {
                selectedWindowRenderObject.Release();
                selectedWindowRenderObject = null;
            }

            if (cursorRenderObject != null)
            {
                cursorRenderObject.Release();
                cursorRenderObject = null;
            }

            if (Parent != null)
            {
                menuContainer = Parent as MenuContainer;
                if (menuContainer != null)
                {
                    MenuContainer.MenuSubPanelProperty menuSubPanelProperty = menuContainer.CreateMenuSubPanelProperty();
                    CreateWindow(catalog, Parent, menuSubPanelProperty);
                }
            }
            else
            {
                var renderProperty = new AbstractRenderObject.RenderProperty(false, Vector2.Zero, Vector2.Zero, Vector2.Zero, Vector2.One, MenuItem.GetWindowColor(), 1);

                windowRenderObject = new WindowRenderer(gameMain, catalog, null, -1, renderProperty, MenuItem.useAddWindowColor, isPreview, isThumbnail);
                windowRenderObject.Parent = Parent;

                windowRenderObject.Parent = this;

                {
                    selectedWindowRenderObject = new WindowRenderer(gameMain, catalog, null, -1, renderProperty, MenuItem.useAddWindowColor, isPreview, isThumbnail);
                    selectedWindowRenderObject.Parent = Parent;

                    selectedWindowRenderObject.Parent = this;
                }

                cursorRenderObject = new ImageRenderer(gameMain, catalog, Guid.Empty, null, -1, MenuItem.drawable, renderProperty.Position, renderProperty.Offset, renderProperty.Size, renderProperty.Scale, Color.White, 1, null, isPreview, isThumbnail);
                cursorRenderObject.Parent = Parent;

                cursorRenderObject.Parent = this;
                cursorRenderObject.UseClipping = IsClippingSelf();
            }

            // Resets position, alpha and sprite settings and shows the cell, so the rebuilt
            // renderers start visible.
            ResetLayoutProperties();
        }

        internal void SetCursorOffset(Vector2 offset)
        {
            // Ignored when no cursor exists.
            if (cursorRenderObject == null)
            {
                return;
            }

            cursorRenderObject.SetOffset(offset);
        }

        internal override Tuple<bool, int> GetContainerIndex(Guid menuItemGuid)
        {
            // A GUID match returns true with this cell's MenuIndex; otherwise base searches
            // further.
            if (this.guid == menuItemGuid)
            {
                return new Tuple<bool, int>(true, MenuIndex);
            }

            return base.GetContainerIndex(menuItemGuid);
        }

        #region 描画処理
        protected override void UpdateCallback() {
            // Base updates first; then paging values, drawable state and the renderers are brought
            // up to date.
            base.UpdateCallback();

            if (menuContainer != null)
            {
                int oldPage = Page;
                Page = menuContainer.Page;
                PageSize = menuContainer.PageSize;

                // On a page change the same cell slot now shows a different paged index, so the
                // stored status is checked again. Example: 4 per page, MenuIndex 2, page 0 to 1
                // gives index 6.
                if (oldPage != Page && currentRenderStatus != null)
                {
                    overrideRenderColor = null;

                    int pagedIndex = MenuIndex + OnePageContentAmount * Page;
                    if (currentRenderStatus.indices.Contains(pagedIndex))
                    {
                        foreach (var child in Children)
                        {
                            child.ChangeSubMenuContainerRenderStatus(currentRenderStatus, true);
                        }
                    }
                    else
                    {
                        // When the new paged index is not in the status, children drop the
                        // override; currentRenderStatus itself is kept for later page changes.
                        foreach (var child in Children)
                        {
                            child.ResetSubMenuContainerRenderStatus();
                        }

                    }
                }

                if (!isPreview)
                {
                    var beforeDrawable = menuContainer.IsUsable(this);

                    // Drawable state follows the container's IsUsable through an animated change
                    // rather than being set directly.
                    ApplyDrawableWithAnimation(beforeDrawable);
                }
            }

            if (windowRenderObject != null)
            {
                windowRenderObject.Update();
                // The cell's visibility follows the window renderer, so hide and show animations
                // on the window decide whether DrawCallback draws.
                IsVisible = windowRenderObject.IsVisible;
            }

            if (ForceUseBlinker && selectedWindowRenderObject != null)
            {
                // Reasserted on every update, so a blinker turned off elsewhere comes back while
                // the flag is set.
                selectedWindowRenderObject.UseBlinker = true;
            }
            
            selectedWindowRenderObject?.Update();
            cursorRenderObject?.Update();
        }

        protected override bool DrawCallback()
        {
            // Returns false on every path.
            if (!drawable)
            {
                return false;
            }

            if (!IsVisible)
            {
                return false;
            }

            bool isClipping = IsClippingSelf();
            if (!isClipping) {
                // Without self clipping, a full-screen clip is pushed so outer clip rectangles do
                // not cut the renderers; it is popped after drawing and the two calls must stay
                // paired.
                PushFullScreenClip();
            }

            windowRenderObject?.Draw();
            // Selected background and cursor are each drawn only when the menu item allows it.
            if (selected && !hideCursor)
            {
                if (MenuItem.visibleSelectedBackground) {
                    selectedWindowRenderObject?.Draw();
                }
                if (MenuItem.visibleCursor) {
                    cursorRenderObject?.Draw();
                }
            }
            else if (ForceUseBlinker)
            {
                if (MenuItem.visibleSelectedBackground) {
                    selectedWindowRenderObject?.Draw();
                }
            }

            if (!isClipping) {
                PopClip();
            }
            return false;
        }


        #region ResetRenderObjectをオーバーライド

        protected override void ResetLayoutProperties()
        {
            // Position returns to menu item position plus margin; the grid cell offset stays in
            // subMenuOffset.
            Position = GetDefaultDrawPosition();
            defaultPosition = Position;
            alpha = defaultAlpha;

            ResetSpriteProperty(MenuItem.subItemOrigin, MenuItem.animationSpriteId, MenuItem.appearAnimationMotionId, MenuItem.disappearAnimationMotionId, MenuItem.drawAnimationMotionId, Guid.Empty, MenuItem.decisionAnimationMotionId);
            ResetProperty();

            Show();
        }

        #endregion

        private void CreateWindow(Catalog catalog, AbstractRenderObject parent, MenuContainer.MenuSubPanelProperty menuSubPanelProperty)
        {
            // The first cell becomes both head and tail; each later cell becomes the new tail.
            if (menuContainer.TailSubContainer == null)
            {
                menuContainer.HeadSubContainer = this;
                menuContainer.TailSubContainer = this;
            }
            else
            {
                menuContainer.TailSubContainer = this;
            }
            menuContainer.AddMenuSubContainer(this);
            // This index is used for the grid layout below; it is replaced at the end of the
            // method.
            MenuIndex = menuContainer.GetMenuIndex(this);

            // The first registered cell becomes the container's selected cell when none is set
            // yet.
            if (menuContainer.SelectingSubContainer == null) {
                menuContainer.SelectingSubContainer = this;
            }

            useBlinker = menuSubPanelProperty.UseBlinker;


            Size = menuSubPanelProperty.Size;


            // Step vectors per row and per column; a Horizontal layout swaps them, so rows run
            // along X.
            var VERTICAL = new Vector2(0, menuSubPanelProperty.Size.Y);
            var HORIZONTAL = new Vector2(menuSubPanelProperty.Size.X, 0);

            if (menuSubPanelProperty.LayoutType == Rom.MenuSettings.MenuItem.SubItemsLayoutType.Horizontal)
            {
                VERTICAL = new Vector2(menuSubPanelProperty.Size.X, 0);
                HORIZONTAL = new Vector2(0, menuSubPanelProperty.Size.Y);
            }

            var originOffset = GetOriginOffset(menuContainer, this, menuSubPanelProperty.Origin);
            // SizeOfRowOrColumn must not be zero here, because integer division by zero throws
            // DivideByZeroException.
            var rowIndex = MenuIndex / menuSubPanelProperty.SizeOfRowOrColumn;
            var columnIndex = MenuIndex % menuSubPanelProperty.SizeOfRowOrColumn;

            // Size (100, 40), SizeOfRowOrColumn 3, index 5 gives row 1, column 2: Vertical (0,40)
            // + (200,0) = (200, 40), Horizontal (100,0) + (0,80) = (100, 80).
            var SubLayoutOffset = (VERTICAL * rowIndex) + (HORIZONTAL * columnIndex);

            // MenuSubPanelのレイアウトでPanel間のOffsetを追加
            if (menuSubPanelProperty.LayoutType == Rom.MenuSettings.MenuItem.SubItemsLayoutType.Vertical)
            {
                SubLayoutOffset.X += menuSubPanelProperty.PanelOffset.X * columnIndex;
                SubLayoutOffset.Y += menuSubPanelProperty.PanelOffset.Y * rowIndex;
            }
            if (menuSubPanelProperty.LayoutType == Rom.MenuSettings.MenuItem.SubItemsLayoutType.Horizontal)
            {
                SubLayoutOffset.X += menuSubPanelProperty.PanelOffset.X * rowIndex;
                SubLayoutOffset.Y += menuSubPanelProperty.PanelOffset.Y * columnIndex;
            }

            // Sub-panel offset and origin offset move Position and are stored as the margin; the
            // cell offset is applied only at render time.
            Position += menuSubPanelProperty.Offset + originOffset;
            subMenuMargin = menuSubPanelProperty.Offset + originOffset;
            subMenuOffset = SubLayoutOffset;
            defaultPosition = Position;

            var selectableWindowColor = menuSubPanelProperty.SelectableWindowColor;
            // Renderers sit at zero position inside the cell, one depth level above the parent so
            // they draw over it.
            var renderProperty = new AbstractRenderObject.RenderProperty(drawable, Vector2.Zero, Vector2.Zero, Size, scale, selectableWindowColor, alpha);

            windowRenderObject = new WindowRenderer(gameMain, catalog, null, -1, renderProperty, menuSubPanelProperty.UseAddSelectableWindowColor, 
                                                    menuSubPanelProperty.SelectableWindow, null, isPreview, false);
            windowRenderObject.Parent = parent;

            windowRenderObject.Parent = this;

            windowRenderObject.Depth = parent.Depth + 1;


            windowRenderObject.ResetSpriteAnimation(MenuItem.animationSpriteId, MenuItem.decisionAnimationMotionId);
            var selectedWindowColor = menuSubPanelProperty.SelectedWindowColor;
            renderProperty = new AbstractRenderObject.RenderProperty(drawable, Vector2.Zero, Vector2.Zero, Size, scale, selectedWindowColor, alpha);
            selectedWindowRenderObject = new WindowRenderer(gameMain, catalog, null, -1, renderProperty, menuSubPanelProperty.UseAddSelectedWindowColor, 
                                                            menuSubPanelProperty.SelectedWindow, null, isPreview, false);
            selectedWindowRenderObject.Parent = parent;

            selectedWindowRenderObject.Parent = this;

            selectedWindowRenderObject.Depth = parent.Depth + 1;



            selectedWindowRenderObject.ResetSpriteAnimation(MenuItem.animationSpriteId, MenuItem.decisionAnimationMotionId);

            // The cursor has zero size and gets CursorOffset as its offset, plus the cursor
            // sprite, animations and easing from the sub-panel property.
            renderProperty.Offset += menuSubPanelProperty.CursorOffset;
            renderProperty.Size = Vector2.Zero;
            cursorRenderObject = new ImageRenderer(gameMain, catalog, Guid.Empty, null, -1, null, MenuItem.drawable, renderProperty.Position,
                                                   menuSubPanelProperty.CursorOffset, renderProperty.Size, renderProperty.Scale, Color.White, 1,
                                                   menuSubPanelProperty.CursorSprite,
                                                   menuSubPanelProperty.CursorSpriteAppearAnimation,
                                                   menuSubPanelProperty.CursorSpriteDisAppearAnimation,
                                                   menuSubPanelProperty.CursorSpriteDrawAnimation,
                                                   menuSubPanelProperty.CursorSpriteDrawWhenNotActiveAnimation,
                                                   menuSubPanelProperty.CursorEasingType,
                                                   menuSubPanelProperty.CursorEasingTime,
                                                   origin,
                                                   isPreview, isThumbnail);
            cursorRenderObject.Parent = parent;

            cursorRenderObject.Parent = this;

            cursorRenderObject.Depth = parent.Depth + 1;
            cursorRenderObject.UseScaleOffset = true;
            cursorRenderObject.UseClipping = IsClippingSelf();


            // The final MenuIndex comes from the index method that matches DisableAutoIndex, so it
            // can differ from the index used for layout.
            if (DisableAutoIndex)
            {
                MenuIndex = menuContainer.GetMenuIndexWithDisableAutoIndex(this);
            }
            else
            {
                MenuIndex = menuContainer.GetMenuIndexWithOutDisableAutoIndex(this);
            }
        }
        #endregion

        internal static Vector2 GetBounds(MenuContainer.MenuSubPanelProperty prop)
        {
            // Each axis is at least 1. Example: size (100, 40) with PanelOffset (-120, 0) gives
            // (-20, 40), clamped to (1, 40).
            var b = prop.Size + prop.PanelOffset;
            if (b.X <= 0) b.X = 1;
            if (b.Y <= 0) b.Y = 1;
            return b;
        }

        internal static Vector2 GetBoundsRaw(MenuContainer.MenuSubPanelProperty prop) {
            // Same sum without the clamp, so it can be zero or negative.
            return prop.Size + prop.PanelOffset;
        }
        /// <summary>
        /// 指定した子コンテナのレイアウト情報を返す
        /// <br></br>
        /// 返り値のタプルは、
        /// <br></br>
        /// 1.メニューアイテム座標
        /// <br></br>
        /// 2.描画位置から右上のオフセット
        /// <br></br>
        /// 3.メニューアイテム座標を起点にしたカーソル等のオフセット
        /// <br></br>
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public (Vector2, Vector2, Vector2) GetPositionAt(int index) {
            var defVal = Vector2.Zero;

            if (menuContainer == null) {
                return (defVal, defVal, defVal);
            }

            // Reads a fresh sub-panel property, so it reflects the container's current settings
            // rather than those used when the renderers were built.
            MenuContainer.MenuSubPanelProperty menuSubPanelProperty = menuContainer.CreateMenuSubPanelProperty();

            var tailOffset = Vector2.Zero;

            var sizeOfRowOrCol = menuSubPanelProperty.SizeOfRowOrColumn;
            // A zero or negative row size returns three zero vectors instead of dividing.
            if (sizeOfRowOrCol <= 0) {
                return (defVal, defVal, defVal);
            }

            // Compute position with margin from menu container.
            int rowIndex = index / sizeOfRowOrCol;
            int columnIndex = index % sizeOfRowOrCol;
            // Each step is size plus PanelOffset, the same per-step amount CreateWindow gets from
            // its separate sums.
            var panelBounds = menuSubPanelProperty.Size + menuSubPanelProperty.PanelOffset;
            if (menuSubPanelProperty.IsVertical) {
                tailOffset.X = columnIndex * panelBounds.X;
                tailOffset.Y = rowIndex * panelBounds.Y;

            } else {
                tailOffset.X = rowIndex * panelBounds.X;
                tailOffset.Y = columnIndex * panelBounds.Y;
            }

            var originOffset = GetOriginOffset(menuContainer, this, menuSubPanelProperty.Origin);

            // Position is the menu item position plus the margin; the tail offset is returned
            // separately for render-time scaling.
            var pos = MenuItem.pos + menuSubPanelProperty.Offset + originOffset;
            


            var retOrigin = menuSubPanelProperty.Offset + originOffset;
            var retTailOffset = tailOffset;

            return (pos, retOrigin, retTailOffset);
        }

        /// <summary>
        /// 描画上の位置を更新する
        /// </summary>
        public void UpdatePositionAtMenuIndex() {
            // Applies the layout for the stored MenuIndex without rebuilding the renderers.
            var item = GetPositionAt(MenuIndex);
            Position = item.Item1;
            subMenuMargin = item.Item2;
            subMenuOffset = item.Item3;
        }

        public void UpdatePositionInTree() {
            // Uses the container's current index for this cell, not the stored MenuIndex;
            // menuContainer must not be null here.
            var index = menuContainer.GetMenuIndex(this);
            var item = GetPositionAt(index);
            Position = item.Item1;
            subMenuMargin = item.Item2;
            subMenuOffset = item.Item3;
        }

        public Vector2 GetPositionAtMenuIndex(int? index = null) {
            var item = GetPositionAt(index ?? MenuIndex);
            // Leaves the cell's state unchanged. The parents' render offsets are subtracted from
            // the render position, then the scaled cell offset is added.
            var renderObjPosition = CalcRenderPosition(item.Item1) - GetAllParentRenderPositionOffset();

            var renderScale = GetRenderScale();
            return renderObjPosition + item.Item3 * renderScale;
        }

        public bool IsContentChanged(int page, int index) {
            // A different page always counts as changed content.
            if (Page != page) {
                return true;
            }

            if (menuContainer != null) {
                // Without paging, a different index also counts as changed; with paging on the
                // same page it never does.
                if (!menuContainer.UsePaging && MenuIndex != index)
                {
                    return true;
                }
            }
            return false;           
        }

        /// <summary>
        /// Calculate drawing position base on origin (left, centre, right).
        /// </summary>
        /// <param name="parent">Parent of this sub container.</param>
        /// <param name="self">Sub container for drawing.</param>
        /// <param name="origin">Drawing position for origin.</param>
        /// <returns>Drawing position for the origin.</returns>
        public static Vector2 GetOriginOffset(AbstractRenderObject parent, AbstractRenderObject self, Rom.MenuSettings.MenuItem.Origin origin)
        {
            // Uses scaled sizes. Example: parent 300 wide, self 100: centre origins give X 100,
            // right origins 200, left origins 0.
            var parentSize = parent.GetScaledSize();
            var selfSize = self.GetScaledSize();
            var offset = Vector2.Zero;

            switch (origin)
            {
                case Rom.MenuSettings.MenuItem.Origin.TopCenter:
                case Rom.MenuSettings.MenuItem.Origin.Center:
                case Rom.MenuSettings.MenuItem.Origin.BottomCenter:
                    offset.X = (parentSize.X * 0.5f) - (selfSize.X * 0.5f);
                    break;

                case Rom.MenuSettings.MenuItem.Origin.TopRight:
                case Rom.MenuSettings.MenuItem.Origin.Right:
                case Rom.MenuSettings.MenuItem.Origin.BottomRight:
                    offset.X = parentSize.X - selfSize.X;
                    break;
            }

            // Vertical placement works the same way: middle-row origins centre on Y, bottom
            // origins use the full difference, and top origins keep Y at 0.
            switch (origin)
            {
                case Rom.MenuSettings.MenuItem.Origin.Left:
                case Rom.MenuSettings.MenuItem.Origin.Center:
                case Rom.MenuSettings.MenuItem.Origin.Right:
                    offset.Y = (parentSize.Y * 0.5f) - (selfSize.Y * 0.5f);
                    break;

                case Rom.MenuSettings.MenuItem.Origin.BottomLeft:
                case Rom.MenuSettings.MenuItem.Origin.BottomCenter:
                case Rom.MenuSettings.MenuItem.Origin.BottomRight:
                    offset.Y = parentSize.Y - selfSize.Y;
                    break;
            }

            // Return calculated offset.
            return offset;
        }

        public bool IsAutoMoveDirection(Nav nav)
        {
            // No menu item, or a Nav value other than the four directions, gives false.
            if (MenuItem == null)
            {
                return false;
            }

            var ret = false;
            switch (nav)
            {
                case Nav.UP:
                    // True when the configured next cell for the direction is the
                    // AutoNextSubMenuContainer value.
                    ret = MenuItem.nextSubMenuContainerUp == Rom.MenuSettings.MenuItem.AutoNextSubMenuContainer;
                    break;
                case Nav.DOWN:
                    ret = MenuItem.nextSubMenuContainerDown == Rom.MenuSettings.MenuItem.AutoNextSubMenuContainer;
                    break;
                case Nav.LEFT:
                    ret = MenuItem.nextSubMenuContainerLeft == Rom.MenuSettings.MenuItem.AutoNextSubMenuContainer;
                    break;
                case Nav.RIGHT:
                    ret = MenuItem.nextSubMenuContainerRight == Rom.MenuSettings.MenuItem.AutoNextSubMenuContainer;
                    break;
            }

            return ret;
        }

        public bool IsAutoMoveDirection(NextInputTypes inputType)
        {
            // Converts the input type to a Nav and checks the same four directions.
            return IsAutoMoveDirection(NextInputTypesToNav(inputType));
        }

        private void ResetProperty()
        {
            origin = MenuItem.subItemOrigin;
            OpenLayoutBehavior = MenuItem.openLayoutBehavior;

            // Any open layout behaviour other than the enum default turns on the hide-container
            // option.
            UseHideContainerOptionWhenOpen = MenuItem.openLayoutBehavior != default(Rom.MenuSettings.MenuItem.OpenLayoutBehavior);

            // Centre is half the scaled size, moved by the origin offset.
            centerOffset = GetScaledSize() * 0.5f + CalculateOriginOffset();

            DisableAutoIndex = MenuItem.disableAutoContainerIndex;
        }

        internal void RefreshSelectingForMovePage() {
            // Goes through the Selected setter, which forces true again while the paged index is
            // still in the status, so only cells that left the status are deselected.
            if (currentRenderStatus?.alwaysShowCursor ?? false) {
                Selected = false;
            }
        }

        /// <summary>
        /// Holds a slider's start, maximum and minimum values and a variable name; the default
        /// constructor sets all values to zero and the name to an empty string.
        /// </summary>
        internal class SliderProperty
        {
            internal float InitialValue { get; set; }

            internal float MaximumValue { get; set; }

            internal float MinimumValue { get; set; }

            internal string Variable { get; set; }

            internal SliderProperty()
            {
                InitialValue = 0.0f;
                MaximumValue = 0.0f;
                MinimumValue = 0.0f;
                Variable = string.Empty;
            }

            internal SliderProperty(float intitialValue, float maximumValue, float minimumValue, string variable)
            {
                InitialValue = intitialValue;
                MaximumValue = maximumValue;
                MinimumValue = minimumValue;
                Variable = variable;
            }
        }

        /// <summary>
        /// Holds a spin control's text, start value and offset; the default constructor sets an
        /// empty text, zero and a zero vector.
        /// </summary>
        internal class SpinProperty
        {
            internal string Text { get; set; }

            internal int InitialValue { get; set; }

            internal Vector2 TestOffset { get; set; }

            internal SpinProperty()
            {
                Text = string.Empty;
                InitialValue = 0;
                TestOffset = Vector2.Zero;
            }

            internal SpinProperty(string text, int initialValue, Vector2 testOffset)
            {
                Text = text;
                InitialValue = initialValue;
                TestOffset = testOffset;
            }
        }
    }
}
