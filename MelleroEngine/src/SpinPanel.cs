/*
 * SpinPanel is a layout object whose work is done by a SpinRenderer built from the same menu item.
 * It forwards visibility, enablement, content updates, render-status changes, value access, update
 * and draw to that renderer. Content and render-status calls go to the renderer first, then to
 * each of the panel's Children. The renderer is created with a null parent and insert index -1,
 * and is then pointed at the panel's parent, not at the panel. Release sets spinRender to null, so
 * after Release only SetPositionForPreview tolerates a missing renderer.
 */
using Mellero.Common.Rom;
using Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    public class SpinPanel : AbstractRenderObject
    {
        private GameMain gameMain;
        private Mellero.Common.Catalog catalog;
        /// <summary>
        /// Public, but SetParent replaces it, so a reference taken before re-parenting ends up
        /// pointing at a released renderer.
        /// </summary>
        public SpinRenderer spinRender;

        internal SpinPanel(GameMain gameMain, Mellero.Common.Catalog catalog, AbstractRenderObject parent, int insertIndex, Common.Rom.MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail)
            : base(menuItem, menuItem.guid, parent, insertIndex, menuItem.drawable, menuItem.pos, menuItem.size, menuItem.scale, 1.0f, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;

            // The SpinProperty records the enclosing MenuSubContainer; when the parent is another
            // type or null, its Parent is not set here.
            SpinRenderer.SpinProperty property = new SpinRenderer.SpinProperty(null);
            if (parent != null)
            {
                MenuSubContainer subContainer = parent as MenuSubContainer;
                if (subContainer != null)
                {
                    property.Parent = subContainer;
                }
            }

            // The renderer is handed no parent at construction; its Parent and Depth are assigned
            // afterwards from the panel's parent.
            spinRender = new SpinRenderer(gameMain, catalog, null, -1, menuItem, isPreview, isThumbnail, property);

            if (parent != null)
            {
                spinRender.Parent = parent;
                // The renderer and its SpecialTextRenderer sit one level below the parent, so a
                // parent at depth 2 puts both at depth 3; with no parent their depth is left as
                // constructed.
                spinRender.Depth = parent.Depth + 1;
                spinRender.SpecialTextRenderer.Parent = parent;
                spinRender.SpecialTextRenderer.Depth = parent.Depth + 1;
            }
        }

        override public Vector2 GetRenderPosition()
        {
            return base.GetRenderPosition();
        }

        override public Vector2 GetRenderScale()
        {
            return base.GetRenderScale();
        }

        override public void SetPositionForPreview(Vector2 position)
        {
            // The null-conditional call lets this run even after Release has cleared spinRender.
            spinRender?.SetPositionForPreview(position);
            base.SetPositionForPreview(position);
        }
        override public LayoutObjectType GetRenderObjectType()
        {
            return LayoutObjectType.SpinPanel;
        }

        override public void EnableCanUse(bool enable)
        {
            base.EnableCanUse(enable);
            // Passes canUse, the state after base.EnableCanUse has run, rather than the raw
            // argument, so the renderer follows what the base class settled on.
            spinRender.EnableCanUse(canUse);
        }

        /// <summary>
        /// Re-parenting releases the old SpinRenderer and builds a new one, so the value held
        /// by the old one is not carried over.
        /// </summary>
        override public void SetParent(AbstractRenderObject parent)
        {
            base.SetParent(parent);

            SpinRenderer.SpinProperty property = new SpinRenderer.SpinProperty(null);
            if (parent != null)
            {
                MenuSubContainer subContainer = parent as MenuSubContainer;
                if (subContainer != null)
                {
                    property.Parent = subContainer;
                }
            }

            // The old renderer is released before the field is overwritten, so its resources are
            // not orphaned.
            spinRender?.Release();
            spinRender = new SpinRenderer(gameMain, catalog, null, -1, MenuItem, isPreview, isThumbnail, property);

            if (parent != null)
            {
                spinRender.Parent = parent;
                spinRender.Depth = parent.Depth + 1;
                spinRender.SpecialTextRenderer.Parent = parent;
                spinRender.SpecialTextRenderer.Depth = parent.Depth + 1;
            }
        }

        override public void Release()
        {
            // The renderer is released before base.Release runs, and the field is cleared so that
            // later calls cannot reach a released renderer.
            spinRender.Release();
            spinRender = null;

            base.Release();
        }

        override public void Show()
        {
            spinRender.Show();
            // DrawCallback checks IsVisible, so this flag is what turns drawing on and off.
            IsVisible = true;
            base.Show();
        }

        override public void Hide()
        {
            spinRender.Hide();
            IsVisible = false;
            base.Hide();
        }
        override public float GetRenderAlpha()
        {
            return base.GetRenderAlpha();
        }

        override public void ConfigureContentProperty(int maximumContent)
        {
            // The renderer is configured first, then each child receives the same maximum.
            spinRender.ConfigureContentProperty(maximumContent);

            foreach (AbstractRenderObject child in Children)
            {
                child.ConfigureContentProperty(maximumContent);
            }
        }
        override public void UpdateGameContent(GameContent gameContent, bool skipBattleReplace = false)
        {
            spinRender.UpdateGameContent(gameContent, skipBattleReplace);

            foreach (AbstractRenderObject child in Children)
            {
                child.UpdateGameContent(gameContent, skipBattleReplace);
            }
        }

        override public void ChangeSubMenuContainerRenderStatus(RenderStatus renderStatus, bool overrride)
        {
            spinRender.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);
            foreach (AbstractRenderObject child in Children)
            {
                child.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);
            }
        }

        public int GetValue()
        {
            // The value is stored only in the renderer; the panel keeps no copy of its own.
            return spinRender.Value;
        }

        public void SetValue(int value)
        {
            // Any range handling is left to the renderer; the panel passes the value straight
            // through.
            spinRender.SetValue(value);
        }

        public void AddValue(int addedValue)
        {
            spinRender.AddValue(addedValue);
        }
        override protected void UpdateCallback()
        {
            spinRender.Update();
        }

        override protected bool DrawCallback()
        {
            // Returns false on every path; spinRender.Draw runs only when drawable and IsVisible
            // are both true.
            if (!drawable)
            {
                return false;
            }

            if (!IsVisible)
            {
                return false;
            }

            spinRender.Draw();
            return false;
        }
    }
}
