/*
 * A menu spin control that shows one string at a time from a list split out of the menu item's
 * text, with optional background and left/right arrow images. Touching an arrow steps the selected
 * index down or up. ResetProperty loads the textures through the catalog, rebuilds the list, sets
 * the start index, and then creates or resets a SpecialTextRenderer that shows the current string.
 * UpdateCallback rebuilds the arrow hit rectangles each frame from the current layout and applies
 * touches through AddValue. DrawCallback draws the background, only the arrows that can still
 * move, and then the text through either the SpecialTextRenderer or the plain text drawer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Mellero.Common;
using Mellero.Common.Rom;

namespace Mellero.Engine
{
    public class SpinRenderer : AbstractRenderObject
    {
        GameMain gameMain;
        Catalog catalog;

        /// <summary>
        /// Created by the first ResetProperty call and reused afterwards, and set back to null by
        /// Release. SetValue, AddValue, UpdateCallback and DrawCallback use it without a null
        /// check, so they depend on the constructor's ResetProperty call having run.
        /// </summary>
        internal SpecialTextRenderer SpecialTextRenderer { get; private set; } = null;

        /// <summary>
        /// Comes from SpinProperty.Parent. When it is non-null, a touch that steps the value also
        /// calls SelectMyself on it.
        /// </summary>
        MenuSubContainer parentMenuSubContainer;

        /// <summary>
        /// Index into texts. SetValue and AddValue clamp it to the range 0 to texts.Count - 1.
        /// </summary>
        public int Value { get; private set; } = 0;

        Color color;
        /// <summary>
        /// The three textures are null when the catalog has no Texture for the menu item's GUID.
        /// They are loaded in ResetProperty and unloaded both there and in Release.
        /// </summary>
        Common.Resource.Texture backgroundTexture = null;
        Common.Resource.Texture leftTexture = null;
        Common.Resource.Texture rightTexture = null;
        TextDrawer textDrawer;
        SharpBrimeTix.Font font;
        float textScale;
        /// <summary>
        /// Never empty after ResetProperty, because an empty menu text still adds one empty string.
        /// </summary>
        List<string> texts;

        Vector2 textOffset;

        /// <summary>
        /// Both colliders start with zero size. UpdateCallback repositions each one only when its
        /// arrow texture exists.
        /// </summary>
        TouchRectCollider leftCollider;
        TouchRectCollider rightCollider;

        /// <summary>
        /// Read by IsClippingSelf only when MenuItem is null; otherwise the menu item's own
        /// useClipping flag decides.
        /// </summary>
        internal bool UseClipping { get; set; } = false;

        /// <summary>
        /// The parameterless constructor leaves Parent null, so touches on that spin select no
        /// container.
        /// </summary>
        internal class SpinProperty
        {
            internal MenuSubContainer Parent { get; set; }

            internal SpinProperty()
            {
                Parent = null;
            }

            public SpinProperty(MenuSubContainer parent)
            {
                Parent = parent;
            }
        }

        /// <summary>
        /// textDrawer and the colliders are created before ResetProperty runs, and ResetProperty
        /// comes last. spinProperty must be non-null because its Parent is read directly.
        /// </summary>
        internal SpinRenderer(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, int isertIndex,
            Mellero.Common.Rom.MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail, SpinProperty spinProperty)
                : base(menuItem, Guid.Empty, parent, isertIndex, menuItem.drawable, menuItem.pos, menuItem.size, menuItem.scale, 1.0f, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;

            this.textDrawer = new TextDrawer(0);
            // This default font is replaced at the end of ResetProperty by the font named in the
            // menu item.
            this.font = Graphics.sInstance.mLayoutFont;

            this.leftCollider = new TouchRectCollider(Vector2.Zero, Vector2.Zero);
            this.rightCollider = new TouchRectCollider(Vector2.Zero, Vector2.Zero);

            this.parentMenuSubContainer = spinProperty.Parent;

            ResetProperty();
        }

        public override Vector2 GetRenderPosition() => base.GetRenderPosition();

        public override bool IsClippingSelf()
        {
            if (MenuItem != null)
            {
                return MenuItem.useClipping;
            }
            else
            {
                return UseClipping;
            }
        }

        /// <summary>
        /// Each texture is unloaded and then nulled, so a later Release or ResetProperty does not
        /// unload it a second time.
        /// </summary>
        public override void Release()
        {
            if (this.backgroundTexture != null)
            {
                Graphics.UnloadImage(this.backgroundTexture);
                this.backgroundTexture = null;
            }

            if (this.leftTexture != null)
            {
                Graphics.UnloadImage(this.leftTexture);
                this.leftTexture = null;
            }

            if (this.rightTexture != null)
            {
                Graphics.UnloadImage(this.rightTexture);
                this.rightTexture = null;
            }

            if (this.SpecialTextRenderer != null)
            {
                this.SpecialTextRenderer.Release();
                this.SpecialTextRenderer = null;
            }

            base.Release();
        }

        public override void Show()
        {
            base.Show();
        }

        public override void Hide()
        {
            base.Hide();
        }

        /// <summary>
        /// Clamps the value at both ends. With 3 texts, SetValue(7) gives 2 and SetValue(-4) gives
        /// 0. Only a real change writes the spin variable (when one is named) and changes the shown
        /// text. Unlike AddValue, it plays no sound.
        /// </summary>
        public void SetValue(int value)
        {
            var oldValue = Value;

            if (value >= this.texts.Count)
            {
                value = this.texts.Count - 1;
            }

            Value = value;
            Value = Math.Max(Value, 0);
            Value = Math.Min(Value, this.texts.Count - 1);

            if (oldValue != Value)
            {
                if (!string.IsNullOrEmpty(MenuItem.spinVariable))
                {
                    GameMain.instance?.data.system.SetVariable(MenuItem.spinVariable, Value);
                }

                this.SpecialTextRenderer.ChangeText(this.texts[Value]);
            }
        }

        /// <summary>
        /// Adds the step and then clamps. With Value 2 and 3 texts, AddValue(1) gives 3, which
        /// clamps back to 2. Because the old value is unchanged, no variable write, sound or text
        /// change happens.
        /// </summary>
        public void AddValue(int addedValue)
        {
            var oldValue = Value;

            Value += addedValue;
            Value = Math.Max(Value, 0);
            Value = Math.Min(Value, this.texts.Count - 1);

            if (oldValue != Value)
            {
                if (!string.IsNullOrEmpty(MenuItem.spinVariable))
                {
                    GameMain.instance?.data.system.SetVariable(MenuItem.spinVariable, Value);
                }

                Audio.PlaySound(gameMain.se.select);

                this.SpecialTextRenderer.ChangeText(this.texts[Value]);
            }
        }

        protected override void UpdateCallback()
        {
            // Runs before the lock check, so the text renderer keeps updating while the control is
            // locked.
            this.SpecialTextRenderer.Update();

            if (this.locked)
            {
                return;
            }

            var renderPosition = GetRenderPosition();
            var scaledSize = GetScaledSize();
            var renderScale = GetRenderScale();

            if (this.leftTexture != null)
            {
                Vector2 tempSize = new Vector2(Graphics.GetImageWidth(this.leftTexture) * renderScale.X, Graphics.GetImageHeight(this.leftTexture) * renderScale.Y);
                Vector2 tempImageSize = new Vector2(Graphics.GetImageWidth(this.leftTexture) * renderScale.X, Graphics.GetImageHeight(this.leftTexture) * renderScale.Y);

                // Centers the arrow vertically inside the control. For a scaled height of 60 and
                // an arrow height of 40, posY is (60 - 40) * 0.5 = 10. An arrow taller than the
                // control stays at the top.
                float posY = 0.0f;
                if (scaledSize.Y > tempImageSize.Y)
                {
                    posY = (scaledSize.Y - tempImageSize.Y) * 0.5f;
                }

                // The hit area is the render position plus the graphics sprite offset, sized to
                // the scaled image.
                this.leftCollider.SetPositinAndLength(renderPosition + Graphics.sInstance.mSpriteOffset + new Vector2(0.0f, posY), tempSize);
            }

            if (this.rightTexture != null)
            {
                Vector2 tempSize = new Vector2(Graphics.GetImageWidth(this.rightTexture) * renderScale.X, Graphics.GetImageHeight(this.rightTexture) * renderScale.Y);

                // Moves the position in place so the right arrow sits flush with the right edge.
                // For a width of 200 and an arrow 30 wide, it starts 170 to the right. The left
                // arrow block has already used the unshifted value.
                renderPosition.X += scaledSize.X - tempSize.X;

                Vector2 tempImageSize = new Vector2(Graphics.GetImageWidth(this.rightTexture) * renderScale.X, Graphics.GetImageHeight(this.rightTexture) * renderScale.Y);

                float posY = 0.0f;
                if (scaledSize.Y > tempImageSize.Y)
                {
                    posY = (scaledSize.Y - tempImageSize.Y) * 0.5f;
                }

                this.rightCollider.SetPositinAndLength(renderPosition + Graphics.sInstance.mSpriteOffset + new Vector2(0.0f, posY), tempSize);
            }

            if (!Touch.IsDown())
            {
                return;
            }

            var touchPos = Touch.GetTouchPosition();

            // The Value > 0 guard matches DrawCallback, which hides the left arrow at index 0. The
            // left and right checks both run in the same frame.
            if (this.leftCollider.IsTouching(touchPos) != TouchCollider.RESULT_OUT_OF_RANGE && this.Value > 0)
            {
                AddValue(-1);

                if (parentMenuSubContainer != null)
                {
                    parentMenuSubContainer.SelectMyself();
                }
            }

            // Steps up only when a higher index exists, which matches the condition for drawing
            // the right arrow.
            if (this.rightCollider.IsTouching(touchPos) != TouchCollider.RESULT_OUT_OF_RANGE && this.Value < this.texts.Count - 1)
            {
                AddValue(1);

                if (parentMenuSubContainer != null)
                {
                    parentMenuSubContainer.SelectMyself();
                }
            }
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        protected override bool DrawCallback()
        {
            if (!drawable)
            {
                return false;
            }

            var renderPosition = GetRenderPosition();
            var renderScale = GetRenderScale();
            var scaledSize = GetScaledSize();
            // Premultiplies the text color by its own alpha. For example, (200,100,50,128) uses a
            // factor of about 0.502 and becomes roughly (100,50,25,128). The result is then scaled
            // by the render alpha.
            var argb = color.A / 255.0f;
            var newColor = new Color((byte)(color.R * argb), (byte)(color.G * argb), (byte)(color.B * argb), (int)color.A);

            newColor *= GetRenderAlpha();

            // Only the horizontal render scale is applied to the text scale.
            float newscale = textScale * GetRenderScale().X;

            bool useclipping = IsClippingSelf();

            if (this.backgroundTexture != null)
            {
                // The background is stretched over the whole scaled size of the control.
                Rectangle dstPos = new Rectangle((int)renderPosition.X, (int)renderPosition.Y, (int)scaledSize.X, (int)scaledSize.Y);
                Rectangle srcPos = new Rectangle(0, 0, Graphics.GetImageWidth(this.backgroundTexture), Graphics.GetImageHeight(this.backgroundTexture));

                Graphics.DrawImage(backgroundTexture, dstPos, srcPos, useclipping, 0, Color.White);
            }

            if (this.leftTexture != null && this.Value > 0)
            {
                Vector2 tempSize = new Vector2(Graphics.GetImageWidth(this.leftTexture) * renderScale.X, Graphics.GetImageHeight(this.leftTexture) * renderScale.Y);

                float posY = 0.0f;
                if (scaledSize.Y > tempSize.Y)
                {
                    posY = (scaledSize.Y - tempSize.Y) * 0.5f;
                }

                Rectangle dstPos = new Rectangle((int)renderPosition.X, (int)renderPosition.Y + (int)posY, (int)tempSize.X, (int)tempSize.Y);
                Rectangle srcPos = new Rectangle(0, 0, Graphics.GetImageWidth(this.leftTexture), Graphics.GetImageHeight(this.leftTexture));

                Graphics.DrawImage(leftTexture, dstPos, srcPos, useclipping, 0, Color.White);
            }

            // The right arrow is drawn only while the value can still go up.
            if (this.rightTexture != null && this.Value < this.texts.Count - 1)
            {
                Vector2 tempSize = new Vector2(Graphics.GetImageWidth(this.rightTexture) * renderScale.X, Graphics.GetImageHeight(this.rightTexture) * renderScale.Y);

                float posY = 0.0f;
                if (scaledSize.Y > tempSize.Y)
                {
                    posY = (scaledSize.Y - tempSize.Y) * 0.5f;
                }

                Rectangle dstPos = new Rectangle((int)(renderPosition.X + scaledSize.X - tempSize.X), (int)renderPosition.Y + (int)posY, (int)tempSize.X, (int)tempSize.Y);
                Rectangle srcPos = new Rectangle(0, 0, Graphics.GetImageWidth(this.rightTexture), Graphics.GetImageHeight(this.rightTexture));

                Graphics.DrawImage(rightTexture, dstPos, srcPos, useclipping, 0, Color.White);
            }

            // This string is used only by the plain text drawer branch below.
            string text = texts[Value];

            if (this.SpecialTextRenderer.Drawable)
            {
                this.SpecialTextRenderer.Draw();
            }
            else
            {
                // Centers the text in the control's scaled box, shifted by the menu item's offset.
                textDrawer.DrawStringSoloColor(font, text, renderPosition + textOffset, scaledSize,
                    TextDrawer.HorizontalAlignment.Center, TextDrawer.VerticalAlignment.Center, newColor, useclipping, newscale);
            }

            return false;
        }

        /// <summary>
        /// After the base class resets the layout, the textures, texts, value and text renderer are
        /// all rebuilt from the menu item.
        /// </summary>
        protected override void ResetLayoutProperties()
        {
            base.ResetLayoutProperties();

            ResetProperty();
        }

        /// <summary>
        /// Existing textures are unloaded before new ones are looked up, so repeated calls reload
        /// rather than stack images. The "as" cast yields null when the catalog item is absent or
        /// is not a Texture.
        /// </summary>
        void ResetProperty()
        {
            if (this.backgroundTexture != null)
            {
                Graphics.UnloadImage(this.backgroundTexture);
                this.backgroundTexture = null;
            }

            if (this.leftTexture != null)
            {
                Graphics.UnloadImage(this.leftTexture);
                this.leftTexture = null;
            }

            if (this.rightTexture != null)
            {
                Graphics.UnloadImage(this.rightTexture);
                this.rightTexture = null;
            }

            color = MenuItem.GetTextColor();
            textScale = MenuItem.textScale;

            this.backgroundTexture = catalog.getItemFromGuid(MenuItem.spinBackgroundImage) as Common.Resource.Texture;
            if (this.backgroundTexture != null)
            {
                Graphics.LoadImage(this.backgroundTexture);
            }

            this.leftTexture = catalog.getItemFromGuid(MenuItem.spinLeftButtonImage) as Common.Resource.Texture;
            if (this.leftTexture != null)
            {
                Graphics.LoadImage(this.leftTexture);
            }

            this.rightTexture = catalog.getItemFromGuid(MenuItem.spinRightButtonImage) as Common.Resource.Texture;
            if (this.rightTexture != null)
            {
                Graphics.LoadImage(this.rightTexture);
            }

            this.texts = new List<string>();
            if (string.IsNullOrEmpty(MenuItem.text))
            {
                this.texts.Add(string.Empty);
                this.Value = 0;
            }
            else
            {
                // Splits on the literal two characters backslash and n, not on a newline
                // character. "Low\nHigh" gives two entries. StringSplitOptions.None keeps empty
                // pieces, so a trailing separator adds an empty last option.
                foreach (string text in MenuItem.text.Split(new string[] { "\\n" }, StringSplitOptions.None))
                {
                    this.texts.Add(text);
                }

                // The initial value is clamped here only at the top end.
                this.Value = MenuItem.spinInitialValue;

                if (this.Value >= this.texts.Count)
                {
                    this.Value = this.texts.Count - 1;
                }
            }

            this.textOffset = MenuItem.offset;

            // Built from the current layout so the text renderer follows this control's position,
            // size, scale, colors and alpha.
            var renderProperty = new RenderProperty(drawable, Position, MenuItem.offset, Size, scale,
                MenuItem.GetTextColor(), MenuItem.GetTextDisableColor(), alpha);

            // The first call creates the renderer under this control's parent with insert index
            // -1. Later calls reset the existing one with the new layout instead of creating
            // another.
            if (this.SpecialTextRenderer == null)
            {
                this.SpecialTextRenderer = new SpecialTextRenderer(gameMain, catalog, Parent, -1,
                    MenuItem, renderProperty, this.texts[this.Value], isPreview, isThumbnail);
            }
            else
            {
                this.SpecialTextRenderer.ResetWithRenderProperty(renderProperty);
            }

            // Makes the shown text match the rebuilt list and value, also when the renderer is
            // reused.
            this.SpecialTextRenderer.ChangeText(this.texts[this.Value]);

            this.font = Graphics.LoadFont(Graphics.sInstance.mLayoutFont, MenuItem.font);
        }

        /// <summary>
        /// Goes through SetValue, so the clamping, the variable write and the text change apply
        /// only if the value actually differs.
        /// </summary>
        public void ResetFromMenuItem()
        {
            if (this.MenuItem == null)
            {
                return;
            }

            SetValue(this.MenuItem.spinInitialValue);
        }
    }
}
