/*
 * Draws a menu item's text as one or more lines. ResetProperty copies the text, colours, flags and
 * font from the MenuItem and maps its origin to horizontal and vertical alignment. InitializeText
 * turns the text into the texts array: wrapped by width for multi-line, or a single line cut with
 * an ellipsis. DrawCallback stacks those lines with an optional shadow. texts is null until
 * InitializeText runs, and SetText and ResetLayoutProperties both run it, so nothing is drawn
 * before either is called.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using static Mellero.Common.Rom.MenuSettings;

namespace Mellero.Engine
{
    class TextRenderer : AbstractRenderObject
    {
        internal TextDrawer TextDrawer { get; private set; }

        private Vector2 offset;
        /// <summary>
        /// Default layout font; ResetProperty replaces it with the MenuItem's font.
        /// </summary>
        SharpBrimeTix.Font font;
        private string text;
        /// <summary>
        /// Lines produced by InitializeText; null means DrawCallback draws nothing.
        /// </summary>
        private string[] texts;
        private Color color;
        private Color disableColor;
        /// <summary>
        /// Taken from scale.X at reset; only the horizontal scale affects text size.
        /// </summary>
        private float textScale;
        private TextDrawer.VerticalAlignment verticalAlignment;
        private TextDrawer.HorizontalAlignment horizontalAlignment;
        private bool useOutline;
        private bool useShadow;
        private bool useBold;
        private bool useItalic;
        private bool useMultiLine;
        private bool useClipRect;
        private bool useEllipsis;

        /// <summary>
        /// Uses an empty guid and full alpha; ResetProperty fills the text fields, but texts stays
        /// null until a split runs.
        /// </summary>
        internal TextRenderer(AbstractRenderObject parent, int insertIndex, MenuItem menuItem, bool isPreview, bool isThumbnail)
            : base(menuItem, default, parent, insertIndex, menuItem.drawable, menuItem.pos, menuItem.size, menuItem.scale, 1.0f, isPreview, isThumbnail)
        {
            TextDrawer = new TextDrawer(0);
            font = Graphics.sInstance.mLayoutFont;

            ResetProperty();
        }

        /// <summary>
        /// Counts as content when its own text is non-empty or any child has content, searched
        /// depth-first.
        /// </summary>
        public override bool ContainsRenderContent()
        {
            // 自分が空なら次は子
            if (!string.IsNullOrEmpty(text))
            {
                return true;
            }

            foreach (var child in Children)
            {
                if (child.ContainsRenderContent())
                {
                    return true;
                }
            }

            return false;
        }

        public override void Release()
        {
            base.Release();
        }

        public override void GetTextContentType(List<TextContentType> result)
        {
            if (string.IsNullOrEmpty(text))
            {
                result.Add(TextContentType.EMPTY_TEXT);
            }
            else
            {
                result.Add(TextContentType.TEXT_OR_SPECIAL_TEXT);
            }

            base.GetTextContentType(result);
        }

        /// <summary>
        /// Width and scale come from the parents only, because this object's own scale.X is already
        /// in textScale. With ellipsis, characters are removed from the end until text + "..."
        /// fits. Example: width 100, 10 pixels per character and 30 for "...": a 20-character text
        /// keeps 7 characters. If nothing fits, only "..." is left.
        /// </summary>
        internal void InitializeText()
        {
            var renderedWidth = GetScaledSizeWithoutMyself();
            var textScale = this.textScale * GetRenderScaleWithoutMyself().X;
            if (useMultiLine)
            {
                // The available width is truncated to int before splitting.
                texts = MessageReader.SplitStringInnerWidth(text, (int)renderedWidth.X, TextDrawer, textScale, font);
            }
            else
            {
                var rawText = text;
                // Ellipsis is tried only when the full text overflows and the width is positive,
                // so a zero width keeps the text whole.
                if (useEllipsis && !string.IsNullOrEmpty(text) && renderedWidth.X > 0 && TextDrawer.MeasureString(font, text).X * textScale > renderedWidth.X)
                {
                    var remainText = text;
                    while (remainText.Length > 0 && (TextDrawer.MeasureString(font, remainText + "...").X * textScale) > renderedWidth.X)
                    {
                        remainText = remainText.Substring(0, remainText.Length - 1);
                    }

                    rawText = remainText + "...";
                }
                texts = new string[] { rawText };
            }
        }

        /// <summary>
        /// Re-splits immediately, so the new text uses the current layout width.
        /// </summary>
        internal void SetText(string text)
        {
            this.text = text;
            InitializeText();
        }

        internal string GetText()
        {
            return this.text;
        }

        /// <summary>
        /// Size scaled by the parents' render scale, ignoring this object's own scale.
        /// </summary>
        internal Vector2 GetScaledSizeWithoutMyself()
        {
            var scale = GetRenderScaleWithoutMyself();
            return new Vector2(Size.X * scale.X, Size.Y * scale.Y);
        }

        protected override void UpdateCallback()
        {
        }

        /// <summary>
        /// Always returns false. The disable colour takes precedence over overrideRenderColor, and
        /// each colour is multiplied by the render alpha. The shadow is black at half the render
        /// alpha, offset by textScale pixels on both axes.
        /// </summary>
        protected override bool DrawCallback()
        {
            if (texts == null)
            {
                return false;
            }

            var relativePosition = GetRenderPosition();
            relativePosition += offset;

            var scaledSize = GetScaledSizeWithoutMyself();
            var renderAlpha = GetRenderAlpha();
            var renderColor = color * renderAlpha;
            if (disable)
            {
                renderColor = disableColor * renderAlpha;
            }
            else if(overrideRenderColor.HasValue)
            {
                renderColor = overrideRenderColor.Value * renderAlpha;
            }

            var textScale = this.textScale * GetRenderScaleWithoutMyself().X;
            var renderShadowColor = new Color(0, 0, 0, renderAlpha / 2);

            // Each line is drawn with the same vertical alignment inside the box, so the start
            // moves up to place the whole block. Example: three 20-pixel lines give a whole height
            // of 60; Center moves up 20 and Bottom moves up 40.
            if (useMultiLine)
            {
                var firstTextHeight = TextDrawer.MeasureString(font, texts[0]).Y * textScale;
                var wholeTextHeight = 0.0f;
                for (int i = 0; i < texts.Length; i++)
                {
                    wholeTextHeight += TextDrawer.MeasureString(font, texts[i]).Y * textScale;
                }

                switch (verticalAlignment)
                {
                    case TextDrawer.VerticalAlignment.Top:
                        // noop
                        break;
                    case TextDrawer.VerticalAlignment.Center:
                        relativePosition.Y -= ((wholeTextHeight / 2) - (firstTextHeight / 2));
                        break;
                    case TextDrawer.VerticalAlignment.Bottom:
                        relativePosition.Y -= (wholeTextHeight - firstTextHeight);
                        break;
                }
            }

            foreach (var text in texts)
            {
                if (useShadow)
                {
                    TextDrawer.DrawString(font, text, relativePosition + new Vector2(textScale, textScale), scaledSize, horizontalAlignment, verticalAlignment, renderShadowColor, useClipRect, textScale, 0, useBold, useItalic);
                }
                TextDrawer.DrawString(font, text, relativePosition, scaledSize, horizontalAlignment, verticalAlignment, renderColor, useClipRect, textScale, 0, useBold, useItalic, useOutline);

                var textHeight = TextDrawer.MeasureString(font, text).Y * textScale;
                // Lines advance by their own measured height, so lines of different heights stack
                // without overlap.
                relativePosition.Y += textHeight;
            }

            return false;
        }
        protected override void ResetLayoutProperties()
        {
            base.ResetLayoutProperties();
            // ResetProperty clears texts, so InitializeText must follow it.
            ResetProperty();

            // テキストだけはここで再設定しないともともと大きいフォントを全角半角無視して80文字で改行してしまう
            InitializeText();
        }

        /// <summary>
        /// A null text becomes empty. Any origin outside the nine listed cases keeps the previous
        /// alignment.
        /// </summary>
        private void ResetProperty()
        {
            offset = MenuItem.offset;
            text = MenuItem.text;
            if (text == null)
            {
                text = string.Empty;
            }
            texts = null;

            color = MenuItem.GetTextColor();
            disableColor = MenuItem.GetTextDisableColor();

            textScale = scale.X;
            switch (MenuItem.origin)
            {
                case MenuItem.Origin.TopLeft:
                    verticalAlignment = TextDrawer.VerticalAlignment.Top;
                    horizontalAlignment = TextDrawer.HorizontalAlignment.Left;
                    break;
                case MenuItem.Origin.TopCenter:
                    verticalAlignment = TextDrawer.VerticalAlignment.Top;
                    horizontalAlignment = TextDrawer.HorizontalAlignment.Center;
                    break;
                case MenuItem.Origin.TopRight:
                    verticalAlignment = TextDrawer.VerticalAlignment.Top;
                    horizontalAlignment = TextDrawer.HorizontalAlignment.Right;
                    break;
                case MenuItem.Origin.Left:
                    verticalAlignment = TextDrawer.VerticalAlignment.Center;
                    horizontalAlignment = TextDrawer.HorizontalAlignment.Left;
                    break;
                case MenuItem.Origin.Center:
                    verticalAlignment = TextDrawer.VerticalAlignment.Center;
                    horizontalAlignment = TextDrawer.HorizontalAlignment.Center;
                    break;
                case MenuItem.Origin.Right:
                    verticalAlignment = TextDrawer.VerticalAlignment.Center;
                    horizontalAlignment = TextDrawer.HorizontalAlignment.Right;
                    break;
                case MenuItem.Origin.BottomLeft:
                    verticalAlignment = TextDrawer.VerticalAlignment.Bottom;
                    horizontalAlignment = TextDrawer.HorizontalAlignment.Left;
                    break;
                case MenuItem.Origin.BottomCenter:
                    verticalAlignment = TextDrawer.VerticalAlignment.Bottom;
                    horizontalAlignment = TextDrawer.HorizontalAlignment.Center;
                    break;
                case MenuItem.Origin.BottomRight:
                    verticalAlignment = TextDrawer.VerticalAlignment.Bottom;
                    horizontalAlignment = TextDrawer.HorizontalAlignment.Right;
                    break;
            }

            useOutline = MenuItem.useOutline;
            useShadow = MenuItem.useShadow;
            useBold = MenuItem.useBold;
            useItalic = MenuItem.useItalic;
            useMultiLine = MenuItem.useMultiLineText;
            useClipRect = MenuItem.useClipping;
            useEllipsis = MenuItem.useEllipsis;

            // Loads the MenuItem's font, passing the default layout font along to the loader.
            font = Graphics.LoadFont(Graphics.sInstance.mLayoutFont, MenuItem.font);
        }

        /// <summary>
        /// The parent's full render scale, or one when there is no parent.
        /// </summary>
        private Vector2 GetRenderScaleWithoutMyself()
        {
            Vector2 totalScale = Vector2.One;
            if(Parent != null)
            {
                totalScale = totalScale * Parent.GetRenderScale();
            }
            return totalScale;
        }

    }
}
