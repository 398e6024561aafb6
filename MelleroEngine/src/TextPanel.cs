/*
 * TextPanel shows a menu item's text through two renderers built from that item: a plain
 * TextRenderer and a SpecialTextRenderer. Drawing, text content type and event lookup use the
 * special renderer whenever its Drawable is true, and fall back to the plain one otherwise. Show,
 * hide, enablement, render status, size and position go to both. Both renderers are attached to
 * the panel's parent at parent depth + 1. The panel copies a MenuIndex from an enclosing
 * RenderContainer and uses it to decide which container's name plate to show or hide.
 */
using System;
using System.Collections.Generic;

using Mellero.Common.Rom;
using Microsoft.Xna.Framework;

namespace Mellero.Engine
{
    public class TextPanel : AbstractRenderObject
    {
        private GameMain gameMain;
        private Mellero.Common.Catalog catalog;
        private TextRenderer textRenderer;
        private SpecialTextRenderer specialTextRenderer;

        /// <summary>
        /// Set by the constructor and SetParent when the parent is a RenderContainer;
        /// ResetLayoutProperties reads MenuIndex back from it.
        /// </summary>
        private RenderContainer renderContainer = null;

        internal TextPanel(GameMain gameMain, Mellero.Common.Catalog catalog, AbstractRenderObject parent, int insertIndex, Common.Rom.MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail)
            : base(menuItem, menuItem.guid, parent, insertIndex, menuItem.drawable, menuItem.pos, menuItem.size, menuItem.scale, 1.0f, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;

            // Forces uniform scale by copying X into Y, so a scale of (2, 1.5) becomes (2, 2).
            if (scale.X != scale.Y)
            {
                scale.Y = scale.X;
            }

            textRenderer = new TextRenderer(null, -1, menuItem, isPreview, isThumbnail);
            // MenuIndex defaults to 0 unless the parent is a RenderContainer, in which case the
            // container's index is copied.
            MenuIndex = 0;
            if (parent != null)
            {
                if ((renderContainer = parent as RenderContainer) != null)
                {
                    MenuIndex = renderContainer.MenuIndex;
                }
            }

            if (parent != null)
            {
                textRenderer.Parent = parent;
                textRenderer.Depth = parent.Depth + 1;
            }
            // InitializeText runs after Parent and Depth have been set on the plain renderer.
            textRenderer.InitializeText();

            specialTextRenderer = new SpecialTextRenderer(gameMain, catalog, null, -1, menuItem, isPreview, isThumbnail);
            if (parent != null)
            {
                specialTextRenderer.Parent = parent;
                specialTextRenderer.Depth = parent.Depth + 1;
            }
            // The parent is passed as both the first and third argument, with this panel in
            // between. The content property is set before CreateSpecialRenderObject, the same
            // order SetParent uses.
            specialTextRenderer.SetContentProperty(parent, this, parent);
            specialTextRenderer.CreateSpecialRenderObject();
        }

        override public Vector2 GetScaledSize()
        {
            // Returns Size multiplied by the render scale, except when the special renderer is not
            // drawable or is drawing text; in those cases the scale is treated as (1, 1). For
            // example, Size (100, 20) at render scale 2 gives (200, 40) only when the special
            // renderer draws something other than text; otherwise it gives (100, 20).
            Vector2 renderScale = GetRenderScale();
            if (specialTextRenderer != null)
            {
                if (!specialTextRenderer.Drawable)
                {
                    renderScale = new Vector2(1.0f, 1.0f);
                }
                else if (specialTextRenderer.IsDrawingText())
                {
                    renderScale = new Vector2(1.0f, 1.0f);
                }
            }

            return new Vector2(Size.X * renderScale.X, Size.Y * renderScale.Y);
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
            // Sets the panel and the plain renderer directly and delegates to the special
            // renderer; the base version is not called here.
            this.Position = position;
            textRenderer.Position = position;
            specialTextRenderer.SetPositionForPreview(position);
        }

        override public Vector2 SetRenderPosition(Vector2 globalPosition)
        {
            // The base class turns the global position into this object's position, and the result
            // is then copied to both renderers so that all three stay aligned.
            this.Position = base.SetRenderPosition(globalPosition);
            textRenderer.Position = this.Position;
            specialTextRenderer.Position = this.Position;
            return this.Position;
        }

        override public Vector2 GetOriginPosition()
        {
            // Moves the render position to the anchor named by MenuItem.origin, using Size scaled
            // by the parent's render scale only. For example, size (100, 40) under a parent scale
            // of 1 with Center adds (50, 20). Any origin not listed below leaves the position
            // unchanged.
            Vector2 pos = GetRenderPosition();
            Vector2 renderScale = new Vector2(1.0f, 1.0f);
            if (Parent != null)
            {
                // Without a parent the size is used unscaled.
                renderScale = renderScale * Parent.GetRenderScale();
            }
            Vector2 size = new Vector2(Size.X * renderScale.X, Size.Y * renderScale.Y);

            switch (MenuItem.origin)
            {
                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.TopCenter:
                    {
                        pos.X += size.X * 0.5f;
                        break;
                    }

                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.TopRight:
                    {
                        pos.X += size.X;
                        break;
                    }

                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.Left:
                    {
                        pos.Y += size.Y * 0.5f;
                        break;
                    }

                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.Center:
                    {
                        pos.X += size.X * 0.5f;
                        pos.Y += size.Y * 0.5f;
                        break;
                    }

                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.Right:
                    {
                        pos.X += size.X;
                        pos.Y += size.Y * 0.5f;
                        break;
                    }

                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.BottomLeft:
                    {
                        pos.Y += size.Y;
                        break;
                    }

                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.BottomCenter:
                    {
                        pos.X += size.X * 0.5f;
                        pos.Y += size.Y;
                        break;
                    }

                case Mellero.Common.Rom.MenuSettings.MenuItem.Origin.BottomRight:
                    {
                        pos.X += size.X;
                        pos.Y += size.Y;
                        break;
                    }
            }

            return (pos);
        }

        override public void SetSize(Vector2 size)
        {
            // Sets Size directly on the panel and on both renderers, without going through the
            // base implementation.
            this.Size = size;
            textRenderer.Size = size;
            specialTextRenderer.Size = size;
        }

        override public void SetAngle(float angle)
        {
            // NOT USED
        }

        override public void SetFlip(int flip)
        {
            // NOT USED
        }

        override public LayoutObjectType GetRenderObjectType()
        {
            return LayoutObjectType.TextPanel;
        }

        override public bool ContainsRenderContent()
        {
            // Checks the plain renderer and then the children; the special renderer is not
            // consulted.
            if (textRenderer.ContainsRenderContent())
            {
                return true;
            }
            foreach (AbstractRenderObject child in Children)
            {
                if (child.ContainsRenderContent())
                {
                    return true;
                }
            }
            return false;
        }

        public override bool NeedDrawingOrigin()
        {
            // True in exactly the cases where GetScaledSize drops the render scale: the special
            // renderer is not drawable, or it is drawing text.
            if (!specialTextRenderer.Drawable)
            {
                return true;
            }
            else if (specialTextRenderer.IsDrawingText())
            {
                return true;
            }
            return false;
        }


        override public void EnableCanUse(bool enable)
        {
            base.EnableCanUse(enable);
            // Both renderers receive canUse after the base class has updated it, not the raw
            // argument.
            textRenderer.EnableCanUse(canUse);
            specialTextRenderer.EnableCanUse(canUse);
        }

        override public void SetParent(AbstractRenderObject parent)
        {
            base.SetParent(parent);

            // Unlike the constructor, this path also clears both renderers' Parent when the new
            // parent is null, and leaves their Depth as it was. When parent is null,
            // renderContainer keeps its previous value, so ResetLayoutProperties may still read a
            // MenuIndex from the old container.
            MenuIndex = 0;
            if (parent != null)
            {
                if ((renderContainer = parent as RenderContainer) != null)
                {
                    MenuIndex = renderContainer.MenuIndex;
                }
            }

            if (parent != null)
            {
                textRenderer.Parent = parent;
                textRenderer.Depth = parent.Depth + 1;
            }
            else
            {
                textRenderer.Parent = null;
            }

            if (parent != null)
            {
                specialTextRenderer.Parent = parent;
                specialTextRenderer.Depth = parent.Depth + 1;
                // The special renderer's content property and special object are rebuilt only for
                // a non-null parent.
                specialTextRenderer.SetContentProperty(parent, this, parent);
                specialTextRenderer.CreateSpecialRenderObject();
            }
            else
            {
                specialTextRenderer.Parent = null;
            }
        }

        override public void DrawLineRect(Microsoft.Xna.Framework.Color color)
        {
            Vector2 pos = GetRenderPosition();

            // The outline is drawn at the render position shifted by MenuItem.offset, with Size
            // scaled by the parent's render scale; the coordinates are truncated to int.
            pos = pos + MenuItem.offset;

            Vector2 renderScale = new Vector2(1.0f, 1.0f);
            if (Parent != null)
            {
                renderScale = renderScale * Parent.GetRenderScale();
            }
            Vector2 size = new Vector2(Size.X * renderScale.X, Size.Y * renderScale.Y);

            //aの値は描画に使っていないのでalpha値を先に反映しておく
            Microsoft.Xna.Framework.Color c = color;
            float alpha = (float)c.A / (float)0xFF;
            // For example, (200, 100, 50, 128) gives alpha 128/255 ≈ 0.502, and the byte casts
            // truncate the channels to (100, 50, 25, 128).
            c = new Microsoft.Xna.Framework.Color((byte)(c.R * alpha), (byte)(c.G * alpha), (byte)(c.B * alpha), c.A);
            Graphics.DrawLineRect((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y, c.R, c.G, c.B, c.A, 1);
        }

        override public void Release()
        {
            // Both renderers are released and cleared before base.Release; most members below use
            // them without a null check.
            textRenderer.Release();
            textRenderer = null;
            specialTextRenderer.Release();
            specialTextRenderer = null;

            base.Release();
        }

        override public void Show()
        {
            textRenderer.Show();
            specialTextRenderer.Show();
            // DrawCallback checks IsVisible, so this flag gates drawing while both renderers are
            // shown.
            IsVisible = true;
            base.Show();
        }

        override public void Hide()
        {
            textRenderer.Hide();
            specialTextRenderer.Hide();
            IsVisible = false;
            base.Hide();
        }

        override public float GetRenderAlpha()
        {
            return base.GetRenderAlpha();
        }

        override public Vector2 GetAutoSizeMargin()
        {
            // The special renderer's margin is used unless it is exactly zero, in which case the
            // base margin applies.
            if (specialTextRenderer != null)
            {
                Vector2 margin = specialTextRenderer.GetAutoSizeMargin();
                if (margin != Vector2.Zero)
                {
                    return margin;
                }
            }
            return base.GetAutoSizeMargin();
        }

        override public bool HasSpecialText(SpecialTextRenderer.SpecialTexts specialText)
        {
            // True if either the special renderer or the base class reports the special text.
            if (specialTextRenderer != null && specialTextRenderer.HasSpecialText(specialText))
            {
                return true;
            }
            return base.HasSpecialText(specialText);
        }

        public SpecialTextRenderer.SpecialTexts GetContentType()
        {
            // Returns None once Release has cleared the special renderer.
            return specialTextRenderer?.GetContentType() ?? SpecialTextRenderer.SpecialTexts.None;
        }

        override public bool HasEventObject(Events layoutEvent)
        {
            // Event objects from the special renderer count only while it is drawable, which
            // matches which renderer DrawCallback uses.
            if (specialTextRenderer.Drawable && specialTextRenderer.HasEventObject(layoutEvent))
            {
                return true;
            }
            return base.HasEventObject(layoutEvent);
        }

        override public void ConfigureContentProperty(int maximumContent)
        {
            textRenderer.ConfigureContentProperty(maximumContent);
            specialTextRenderer.ConfigureContentProperty(maximumContent);

            foreach (AbstractRenderObject child in Children)
            {
                child.ConfigureContentProperty(maximumContent);
            }
        }

        override public void ConfigureContentProperty(int maximumContent, bool updateRenderPanel)
        {
            // Same as the one-argument overload, but passes updateRenderPanel through to both
            // renderers and every child.
            textRenderer.ConfigureContentProperty(maximumContent, updateRenderPanel);
            specialTextRenderer.ConfigureContentProperty(maximumContent, updateRenderPanel);

            foreach (AbstractRenderObject child in Children)
            {
                child.ConfigureContentProperty(maximumContent, updateRenderPanel);
            }
        }

        override public void UpdateGameContent(GameContent gameContent, bool skipBattleReplace = false)
        {
            // Only the special renderer receives game content; the plain renderer is not updated
            // here.
            specialTextRenderer.UpdateGameContent(gameContent, skipBattleReplace);

            foreach (AbstractRenderObject child in Children)
            {
                child.UpdateGameContent(gameContent, skipBattleReplace);
            }
        }

        override public void ResetSubMenuContainerRenderStatus()
        {
            // Resets both renderers, then leaves any further propagation to the base class.
            textRenderer.ResetSubMenuContainerRenderStatus();
            specialTextRenderer.ResetSubMenuContainerRenderStatus();
            base.ResetSubMenuContainerRenderStatus();
        }

        override public void ChangeSubMenuContainerRenderStatus(RenderStatus renderStatus, bool overrride)
        {
            textRenderer.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);
            specialTextRenderer.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);

            foreach (AbstractRenderObject child in Children)
            {
                child.ChangeSubMenuContainerRenderStatus(renderStatus, overrride);
            }
        }

        override public void ChangeBattleResultVisible(GameContent gameContent)
        {
            // Only the special renderer and the children are told about battle result visibility.
            specialTextRenderer.ChangeBattleResultVisible(gameContent);

            foreach (AbstractRenderObject child in Children)
            {
                child.ChangeBattleResultVisible(gameContent);
            }
        }

        override public AbstractRenderObject Copy(AbstractRenderObject parent)
        {
            // The copy is built fresh from MenuItem with insert index -1. State set later on this
            // panel's renderers, such as by SetText or SetColor, is not passed to it. Each child
            // then copies itself under the new panel, and the value Copy returns is not used.
            TextPanel panel = new TextPanel(gameMain, catalog, parent, -1, MenuItem, isPreview, isThumbnail);

            foreach (AbstractRenderObject child in this.Children)
            {
                child.Copy(panel);
            }

            return panel;
        }

        override public Tuple<bool, Vector2> GetTextScaledSize()
        {
            // The true flag reports that this object supplies a text size; the value is
            // GetScaledSize.
            return new Tuple<bool, Vector2>(true, GetScaledSize());
        }

        override public Tuple<bool, float> GetTextScale()
        {
            // The scale comes from MenuItem.scale.X, not from the scale field that the constructor
            // may have adjusted.
            return new Tuple<bool, float>(true, MenuItem.scale.X);
        }

        override public TextDrawer GetTextDrawer()
        {
            // Uses the plain renderer's TextDrawer first, otherwise the first one found among the
            // children, searching depth-first.
            if (textRenderer?.TextDrawer != null)
            {
                return textRenderer?.TextDrawer;
            }
            foreach (AbstractRenderObject child in Children)
            {
                TextDrawer drawer = child.GetTextDrawer();
                if (drawer != null)
                {
                    return drawer;
                }
            }
            return null;
        }

        override public void GetTextContentType(List<TextContentType> result)
        {
            // Only the renderer that DrawCallback would use adds its content types, and then the
            // base class appends its own.
            if (specialTextRenderer.Drawable)
            {
                specialTextRenderer.GetTextContentType(result);
            }
            else
            {
                textRenderer.GetTextContentType(result);
            }
            base.GetTextContentType(result);
        }

        override public void EnableScrollText(bool enable)
        {
            // Null checks let this run after Release; the base call still happens.
            if (specialTextRenderer != null)
            {
                specialTextRenderer.EnableScrollText(enable);
            }
            if (textRenderer != null)
            {
                textRenderer.EnableScrollText(enable);
            }
            base.EnableScrollText(enable);
        }

        override public bool IsTextOutOfScreen()
        {
            // True if the special renderer, the plain renderer or the base class reports text out
            // of screen, checked in that order.
            if (specialTextRenderer != null)
            {
                bool ret = specialTextRenderer.IsTextOutOfScreen();

                if (ret)
                {
                    return ret;
                }
            }
            if (textRenderer != null)
            {
                bool ret = textRenderer.IsTextOutOfScreen();

                if (ret)
                {
                    return ret;
                }
            }
            return base.IsTextOutOfScreen();
        }

        override public void UpdateSpecialRenderObject()
        {
            // The special renderer is updated before the plain one, and the base class last.
            if (specialTextRenderer != null)
            {
                specialTextRenderer.UpdateSpecialRenderObject();
            }

            if (textRenderer != null)
            {
                textRenderer.UpdateSpecialRenderObject();
            }

            base.UpdateSpecialRenderObject();
        }

        override public void ShowNamePlate(int containerIndex)
        {
            // Acts only when the special renderer has a name plate and containerIndex equals this
            // panel's MenuIndex. For example, with MenuIndex 2, ShowNamePlate(2) enables and shows
            // the parent container and ShowNamePlate(1) does not. The base call runs in every
            // case.
            if (specialTextRenderer != null
                && specialTextRenderer.HasNamePlate()
                && containerIndex == MenuIndex)
            {
                if (Parent != null && (Parent is RenderContainer || Parent is MenuSubContainer))
                {
                    Parent.EnableCanUse(true);
                    Parent.Show();
                }
            }
            base.ShowNamePlate(containerIndex);
        }

        override public void HideNamePlate(int containerIndex)
        {
            if (specialTextRenderer != null
                && specialTextRenderer.HasNamePlate()
                && containerIndex == MenuIndex)
            {
                // The panel switches off its parent container, not itself, and only when that
                // parent is a RenderContainer or a MenuSubContainer.
                if (Parent != null && (Parent is RenderContainer || Parent is MenuSubContainer))
                {
                    Parent.EnableCanUse(false);
                    Parent.Hide();
                }
            }
            base.HideNamePlate(containerIndex);
        }

        override public void ForceHideNamePlate()
        {
            // Unlike HideNamePlate, this ignores the container index.
            if (specialTextRenderer != null && specialTextRenderer.HasNamePlate() )
            {
                if (Parent != null && (Parent is RenderContainer || Parent is MenuSubContainer))
                {
                    Parent.EnableCanUse(false);

                    // SkipUpdateVisibleFromParent is set before the container is hidden without
                    // animation.
                    Parent.SkipUpdateVisibleFromParent = true;
                    Parent.HideWithNotAnimation();
                }
            }
            base.ForceHideNamePlate();
        }

        internal override Tuple<bool, int> GetContainerIndex(Guid menuItemGuid)
        {
            // When the guid matches, a MenuSubContainer parent's MenuIndex takes priority over
            // this panel's own MenuIndex.
            if (guid == menuItemGuid)
            {
                if (Parent != null && Parent is MenuSubContainer)
                {
                    return new Tuple<bool, int>(true, (Parent as MenuSubContainer).MenuIndex);
                }
                else
                {
                    return new Tuple<bool, int>(true, MenuIndex);
                }
            }
            return base.GetContainerIndex(menuItemGuid);
        }

        override protected void UpdateCallback()
        {
            // Both renderers are updated every frame, even though DrawCallback draws only one of
            // them.
            textRenderer.Update();
            specialTextRenderer.Update();
        }

        override protected bool DrawCallback()
        {
            // Returns false on every path; the special renderer draws when its Drawable is true,
            // and the plain renderer draws otherwise.
            if (!drawable)
            {
                return false;
            }

            if (!IsVisible)
            {
                return false;
            }

            if (specialTextRenderer.Drawable)
            {
                specialTextRenderer.Draw();
            }
            else
            {
                textRenderer.Draw();
            }

            return false;
        }

        override protected void ResetLayoutProperties()
        {
            base.ResetLayoutProperties();

            // Restores MenuIndex from the remembered container after the base reset; without a
            // container, MenuIndex is left unchanged.
            if (renderContainer != null)
            {
                MenuIndex = renderContainer.MenuIndex;
            }
        }

        // テキストに色を指定するメソッド
        public void SetColor(Color color)
        {
            // Colour goes to the special renderer only.
            specialTextRenderer.SetColor(color);
        }

        // レンダリングするテキストを設定するメソッド
        public void SetText(string text)
        {
            // Only the plain renderer receives the text, and it is drawn only while the special
            // renderer is not drawable.
            textRenderer.SetText(text);
        }

        public string GetParsedText()
        {
            // The special renderer's parsed text is preferred whenever that renderer exists.
            if (specialTextRenderer != null)
            {
                return specialTextRenderer.GetParsedText();
            }
            return textRenderer.GetText();
        }

        // 現在表示しているテキストの長さを取得する
        internal Vector2 MeasureString()
        {
            // Measures the special renderer's text, not the plain renderer's.
            return specialTextRenderer.MeasureString();
        }

        internal bool IsWordWrapEnabled()
        {
            // False when the special renderer or its MenuItem is null.
            return specialTextRenderer?.MenuItem?.useMultiLineText ?? false;
        }

        internal SpecialTextRenderer GetSpecialTextRenderer()
        {
            return specialTextRenderer;
        }
    }
}
