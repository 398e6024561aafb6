/*
 * Implements a menu slider: it draws a background, a fill that grows with the value's share of its
 * range, an optional thumb and optional value text, and turns touch drags into whole-number steps.
 * ResetProperty loads textures, colors and the range from MenuItem. When the item names a
 * variable, the first parsed content of that text goes to the battle or game getters along with
 * this renderer. UpdateCallback re-reads the variable when data is dirty, when the page changes or
 * after Show, and only then handles touch. New values go out through ChangeValueHandler only while
 * AllowSetVariable is set.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Mellero.Common;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Engine {
	public class SliderRenderer : AbstractRenderObject {
		private GameMain gameMain = null;
		private Catalog catalog = null;

		private MenuSubContainer menuSubContainer = null;
		private MenuContainer menuContainer = null;
		private RenderContainer renderContainer = null;
		/// <summary>
		/// The text color from MenuItem; DrawCallback uses it to tint the thumb.
		/// </summary>
		private Color color;
		private Texture backgroundTexture = null;
		private Texture sliderTexture = null;
		private Texture thumbTexture = null;

		private bool drawValue = false;
		private Vector2 valueStringOffset;
		private float valueStringScale;

		/// <summary>
		/// Each of these window drawers is created only when its texture is sliced as WINDOW;
		/// otherwise it stays null and the texture is drawn stretched.
		/// </summary>
		private WindowDrawer backgroundWindow = null;
		private WindowDrawer sliderWindow = null;
		private WindowDrawer thumbWindow = null;

		private Color backgroundColor;
		private Color sliderColor;
		private Color sliderTextColor;

		/// <summary>
		/// DrawCallback limits this to half of the smaller side before using it.
		/// </summary>
		private int backgroungOutLineThickness;
		private Color backgroundOutLineColor;

		/// <summary>
		/// True when no background image Guid is set (it equals the default Guid); solid rectangles
		/// are then drawn instead of a texture.
		/// </summary>
		private bool useBackgroundRect = false;
		private bool useSliderRect = false;

		private float minimumValue = 0.0f;
		/// <summary>
		/// While true the value comes from the parsed variable: SetValue is ignored, and AddValue
		/// and touch are ignored unless AllowSetVariable is set.
		/// </summary>
		private bool useVariableValue = false;

		private TextDrawer textDrawer = null;
		private SharpBrimeTix.Font font = null;

		/// <summary>
		/// True when the previous UpdateCallback changed the value by dragging; it decides whether
		/// the select sound plays.
		/// </summary>
		private bool haveTouchedSliderCurrentFrame = false;

		private SlicingTouchCollieder sliderCollider;
		/// <summary>
		/// A margin added to every side of the touch hit area.
		/// </summary>
		private Vector2 expandedColliderSize;

		/// <summary>
		/// The content last passed to UpdateGameContent, reused when UpdateCallback refreshes the
		/// variable; ResetProperty clears it.
		/// </summary>
		private AbstractRenderObject.GameContent currentGameContent;

		/// <summary>
		/// When the fill percentage is at or below a ratio, its color replaces the fill color; Low
		/// is checked after Mid, so Low wins when both match.
		/// </summary>
		private bool changeSliderColorMid = false;
		private int changeSliderColorMidRatio;
		private Color sliderColorMid;
		private bool changeSliderColorLow = false;
		private int changeSliderColorLowRatio;
		private Color sliderColorLow;

		/// <summary>
		/// Set by Show and cleared by the next UpdateCallback, which forces one variable refresh.
		/// </summary>
		private bool isUpdateVariableRequested = false;

		/// <summary>
		/// Holds the second item from GetMenuIndexAndPageIndex; a change in it triggers a variable
		/// refresh.
		/// </summary>
		public int PageIndex { get; private set; } = 0;
		public bool HasVariable { get; set; } = false;
		public string VariableText { get; private set; } = null;
		public bool ShouldDrawVariableSlider { get; set; } = true;
		public bool AllowSetVariable { get; set; } = false;

		/// <summary>
		/// Invoked through WriteBackValue only, so it never fires while AllowSetVariable is false.
		/// </summary>
		public Action<float> ChangeValueHandler { get; set; } = null;

		public float Value { get; private set; } = 0.0f;
		public float MaximumValue { get; private set; } = 0.0f;

		/// <summary>
		/// Parsed lazily from VariableText; ResetProperty sets it to null so the next evaluation
		/// parses again.
		/// </summary>
		internal GameContentParser.CachedResult Cache { get; set; } = null;

		/// <summary>
		/// Any container may be null; GetMenuIndexAndPageIndex prefers MenuSubContainer, then
		/// RenderContainer.
		/// </summary>
		internal class SliderProperty {
			internal MenuSubContainer MenuSubContainer { get; set; }
			internal MenuContainer MenuContainer { get; set; }
			internal RenderContainer RenderContainer { get; set; }
			internal SliderProperty() {
				MenuSubContainer = null;
				RenderContainer = null;
				MenuContainer = null;
			}
			internal SliderProperty(MenuSubContainer menuSubContainer, MenuContainer menuContainer, RenderContainer renderContainer) {
				MenuSubContainer = menuSubContainer;
				MenuContainer = menuContainer;
				RenderContainer = renderContainer;
			}
		}

		/// <summary>
		/// The containers, text drawer and font are assigned before ResetProperty, because
		/// ResetProperty may evaluate the variable, and that reads the containers.
		/// </summary>
		internal SliderRenderer(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, int insertIndex, MenuSettings.MenuItem menuItem, bool isPreview, bool isThumbnail, SliderProperty sliderProperty) : base(menuItem, Guid.Empty, parent, insertIndex, menuItem.drawable, menuItem.pos, menuItem.size, menuItem.scale, 1.0f, isPreview, isThumbnail) {
			this.gameMain = gameMain;
			this.catalog = catalog;

			menuSubContainer = sliderProperty.MenuSubContainer;
			menuContainer = sliderProperty.MenuContainer;
			renderContainer = sliderProperty.RenderContainer;

			textDrawer = new TextDrawer();
			font = Graphics.sInstance.mLayoutFont;

			HasVariable = false;

			PageIndex = 0;

			ShouldDrawVariableSlider = true;

			ResetProperty();

			sliderCollider = (menuItem.sliderDirection == MenuSettings.MenuItem.SliderDirections.Horizontal) ? (SlicingTouchCollieder)new TouchCollidersForColumn() : (SlicingTouchCollieder)new TouchCollidersForRow();
		}

		public override Vector2 GetRenderPosition() {
			return base.GetRenderPosition();
		}

		/// <summary>
		/// Parses and refreshes the variable, then asks the battle getter for the slider value of
		/// the first content; it does nothing when parsing yields no contents.
		/// </summary>
		public override void CreateBattleContent() {
			var menuAndPageIndex = GetMenuIndexAndPageIndex();
			var menuIndex = menuAndPageIndex.Item1;

			PageIndex = menuAndPageIndex.Item2;

			if (Cache == null) {
				Cache = GameContentParser.Parse(VariableText);
			}
			Cache?.UpdateVariable(gameMain.data);

			if (Cache.contents.Count == 0) {
				return;
			}

			// For engine version 1.x below minor 6, or exactly 1.6.0, a first content of type
			// VALUE becomes constant positive when attrs[0] is 0 and constant negative otherwise;
			// 1.5.x and 1.6.0 convert, 1.6.1 does not.
			if (BattleSequenceManagerBase.version[0] == 1) {
				if (BattleSequenceManagerBase.version[1] == 6 && BattleSequenceManagerBase.version[2] == 0
					|| BattleSequenceManagerBase.version[1] < 6) {
					if (Cache.contents[0].type == GameContentParser.ContentType.VALUE) {
						Cache.contents[0].type = Cache.contents[0].attrs[0] == 0 ? GameContentParser.ContentType.VALUE_CONST_POS : GameContentParser.ContentType.VALUE_CONST_NEG;
					}
				}
			}

			Mellero.Engine.GameContentCreatorSub.BattleContentGetterBase.Get().GetSliderValue(Cache.contents[0], currentGameContent, gameMain, menuIndex, this);
		}

		public override bool IsClippingSelf() {
			return MenuItem?.useClipping ?? false;
		}

		/// <summary>
		/// Unloads every loaded texture before the base release.
		/// </summary>
		public override void Release() {
			if (backgroundTexture != null) {
				Graphics.UnloadImage(backgroundTexture);
				backgroundTexture = null;
			}
			if (sliderTexture != null) {
				Graphics.UnloadImage(sliderTexture);
				sliderTexture = null;
			}
			if (thumbTexture != null) {
				Graphics.UnloadImage(thumbTexture);
				thumbTexture = null;
			}

			base.Release();
		}

		/// <summary>
		/// Makes the next UpdateCallback re-read the variable, so a shown slider reflects current
		/// data.
		/// </summary>
		public override void Show() {
			isUpdateVariableRequested = true;
			base.Show();
		}

		public override void Hide() {
			base.Hide();
		}

		/// <summary>
		/// Stores the content for later refreshes, but evaluates it now only when a variable text
		/// exists.
		/// </summary>
		public override void UpdateGameContent(AbstractRenderObject.GameContent gameContent, bool skipBattleReplace = false) {
			currentGameContent = gameContent;

			if (!String.IsNullOrEmpty(VariableText)) {
				CreateGameVariableValue(gameContent);
			}
		}

		/// <summary>
		/// Raises to the minimum first, then lowers to the maximum; with min 0 and max 10, 15 gives
		/// 10 and -3 gives 0. If the minimum exceeds the maximum, the result is the maximum.
		/// </summary>
		private float ClampMaxMin(float val) {
			val = Math.Max(val, minimumValue);
			val = Math.Min(val, MaximumValue);

			return val;
		}

		private void WriteBackValue(float val) {
			if (AllowSetVariable) {
				ChangeValueHandler?.Invoke(val);
			}
		}

		/// <summary>
		/// Ignored for variable-driven sliders; otherwise the value is clamped, with no sound and
		/// no write-back.
		/// </summary>
		internal void SetValue(float value) {
			if (useVariableValue) {
				return;
			}

			Value = ClampMaxMin(value);
		}

		/// <summary>
		/// The select sound plays only when the clamped value actually moves. At max 10, adding 1
		/// keeps 10 and stays silent, but the value is still written back.
		/// </summary>
		internal void AddValue(float addedValue) {
			if (useVariableValue && !AllowSetVariable) {
				return;
			}

			var prevValue = Value;

			Value = ClampMaxMin(Value + addedValue);

			if (Value != prevValue) {
				Audio.PlaySound(gameMain.se.select, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
			}

			WriteBackValue(Value);
		}

		/// <summary>
		/// Orders the bounds, so swapped arguments still work: min 10 and max 0 give the range
		/// 0..10. Only variable mode clamps the value, and the value is written back only when
		/// clamping changed it.
		/// </summary>
		public void SetVariable(string name, int val, int max, int min, bool useVariable) {
			MaximumValue = Math.Max(min, max);
			minimumValue = Math.Min(min, max);

			useVariableValue = useVariable;
			Value = val;
			if (useVariableValue) {
				Value = ClampMaxMin(Value);
			}
			if (Value != val) {
				WriteBackValue(Value);
			}
		}

		/// <summary>
		/// Takes the range from MenuItem instead of the caller.
		/// </summary>
		public void SetVariable(string name, int val, bool useVariable) {
			var max = MenuItem.sliderMaximumValue;
			var min = MenuItem.sliderMinimumValue;
			SetVariable(name, val, max, min, useVariable);
		}

		/// <summary>
		/// Toggles drawing of the parent only when the parent is a TabContainer or a
		/// RenderContainer.
		/// </summary>
		public void ChangeDrawableParentContainer(bool enable) {
			if (Parent == null) {
				return;
			}

			if (Parent.GetRenderObjectType() == LayoutObjectType.TabContainer
				|| Parent.GetRenderObjectType() == LayoutObjectType.RenderContainer)
			{
				Parent.EnableDrawable(enable);
			}
		}

		protected override void UpdateCallback() {
			// Variable mode refreshes on dirty system data (when HasVariable), a page change, or a
			// pending Show request; it then stops here unless writing back is allowed.
			if (useVariableValue) {
				var change = false;
				if (HasVariable && gameMain.data.system.isDirty > 0) {
					change = true;
				}
				var prevPageIndex = PageIndex;
				var menuAndPageIndex = GetMenuIndexAndPageIndex();
				PageIndex = menuAndPageIndex.Item2;
				if (prevPageIndex != PageIndex) {
					change = true;
				}
				if (isUpdateVariableRequested) {
					change = true;
					isUpdateVariableRequested = false;
				}
				if (change) {
					CreateGameVariableValue(currentGameContent);
				}
				if (!AllowSetVariable) {
					return;
				}
			}

			if (locked) {
				return;
			}

			var pos = GetRenderPosition();
			var size = GetScaledSize();

			// With a nine-slice background and a thumb, the track is narrowed by half of each
			// side's padding, matching where DrawCallback places the thumb.
			if (backgroundTexture != null && thumbTexture != null && backgroundWindow != null) {
				pos.X += backgroundWindow.paddingLeft * 0.5f;
				size.X -= backgroundWindow.paddingLeft * 0.5f + backgroundWindow.paddingRight * 0.5f;
			}

			// The hit area grows by the margin on every side; pos (100,50), size (200,20) and
			// margin (8,4) give pos (92,46) and size (216,28).
			var colliderPos = new SharpZalvabexMath.Vector2(pos.X - expandedColliderSize.X, pos.Y - expandedColliderSize.Y);
			var colliderSize = new SharpZalvabexMath.Vector2(size.X, size.Y) + new SharpZalvabexMath.Vector2(expandedColliderSize.X * 2, expandedColliderSize.Y * 2);

			// The number of whole-number steps: min 0 and max 10 give 11. A nonpositive count
			// becomes 1.
			var count = (int)(MaximumValue - minimumValue) + 1;

			count = ( count <= 0 ) ? 1 : count;

			var changedValue = false;

			var tracker = gameMain.GetLayoutDrawerFocusTracker();
			// A touch that starts inside the area takes focus. Later held frames with that focus
			// map the touch to a step, and releasing clears the focus.
			if (tracker != null) {
				if (tracker.IsTouchTrigger) {
					if (TouchCollieders.IsMouseOnSlider(colliderPos, colliderSize, Touch.GetTouchPosition(0))) {
						focusedTouchId = tracker.GetTouchId();
					}
				}
				else if(Touch.IsHold()) {
					if (tracker.IsFocus(focusedTouchId)) {

						var valueTemp = 0;
						if (MenuItem.sliderDirection == MenuSettings.MenuItem.SliderDirections.Horizontal) {
							valueTemp = TouchCollieders.GetSliderValueFromMouseHorizontalPosition(colliderPos, colliderSize, count, Touch.GetTouchPosition(0));
						}
						else {
							valueTemp = TouchCollieders.GetSliderValueFromMouseVerticalPosition(colliderPos, colliderSize, count, Touch.GetTouchPosition(0));
						}
						// The getters return a step counted from zero, so the minimum is added
						// back.
						valueTemp += (int)minimumValue;

						Value = ClampMaxMin(valueTemp);

						// Dragging also selects the surrounding menu entry.
						if (menuSubContainer != null) {
							menuSubContainer.SelectMyself();
						}

						// This is set on every focused held frame, even when the step does not
						// change.
						changedValue = true;

						WriteBackValue(Value);
					}

				}
				else {
					ResetFocusedTouchId();
				}
			}

			// After a frame that changed the value, the sound plays when this frame does not
			// change it, or when it does while a touch is just going down.
			if (haveTouchedSliderCurrentFrame && !changedValue) {
				Audio.PlaySound(gameMain.se.select, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
			}
			else if (Touch.IsDown() && haveTouchedSliderCurrentFrame) {
				Audio.PlaySound(gameMain.se.select, 0.0f, 1.0f, 1.0f, Audio.SoundType.Normal);
			}

			haveTouchedSliderCurrentFrame = changedValue;
		}

		/// <summary>
		/// Always returns false. It draws the value text, then the background, then the fill, then
		/// the thumb, and puts pos and size back after each inset.
		/// </summary>
		protected override bool DrawCallback() {

			if (!drawable) {
				return false;
			}

			if (!ShouldDrawVariableSlider) {
				return false;
			}

			var pos = GetRenderPosition();
			var size = GetScaledSize();

			// Each color is premultiplied: RGB is scaled by A/255, then the whole color by the
			// render alpha; (200,100,0,128) becomes about (100,50,0,128) before render alpha.
			var alpha = sliderColor.A / 255.0f;
			var tlColor = new Color((int)(byte)(sliderColor.R * alpha), (int)(byte)(sliderColor.G * alpha),
					(int)(byte)(sliderColor.B * alpha), (int)sliderColor.A);
			var tempcolor = tlColor * GetRenderAlpha();

			alpha = backgroundColor.A / 255.0f;
			tlColor = new Color((int)(byte)(backgroundColor.R * alpha), (int)(byte)(backgroundColor.G * alpha),
					(int)(byte)(backgroundColor.B * alpha), (int)backgroundColor.A);
			var backgroundDrawColor = tlColor * GetRenderAlpha();

			alpha = sliderTextColor.A / 255.0f;
			tlColor = new Color((int)(byte)(sliderTextColor.R * alpha), (int)(byte)(sliderTextColor.G * alpha),
					(int)(byte)(sliderTextColor.B * alpha), (int)sliderTextColor.A);
			var textColor = tlColor * GetRenderAlpha();

			alpha = color.A / 255.0f;
			tlColor = new Color((int)(byte)(color.R * alpha), (int)(byte)(color.G * alpha),
					(int)(byte)(color.B * alpha), (int)color.A);
			// The tlColor left here, taken from the text color, tints the thumb later.
			tlColor = tlColor * GetRenderAlpha();

			var clips = IsClippingSelf();
			if (drawValue) {
				var textScale = GetValueTextScale();
				textDrawer.DrawStringSoloColor(font, Value.ToString(),
					new Vector2(pos.X, pos.Y) + valueStringOffset,
					size,
					TextDrawer.HorizontalAlignment.Center, TextDrawer.VerticalAlignment.Top,
					textColor, clips, textScale);
            }

			var current = Value;

			// Only variable mode clamps the drawn value; in other modes Value is already clamped
			// when it is set.
			if (useVariableValue) {
				current = Math.Max(current, minimumValue);
				current = Math.Min(current, MaximumValue);
			}

			// The fill fraction: min 0, max 10 and value 4 give 0.4. A zero range gives 0.
			float currentNormalized = 0.0f;
			float range = MaximumValue - minimumValue;
			if (range != 0.0f) {
				currentNormalized = (current - minimumValue) / range;
			}

			// The outline cannot exceed half the smaller side; size 200x12 with thickness 8 gives
			// 6.
			var backgroungOutLineThicknessTmp = backgroungOutLineThickness;
			var sizeTmp = size.X;
			if(sizeTmp > size.Y) {
				sizeTmp = size.Y;
			}
			if (backgroungOutLineThicknessTmp * 2 > sizeTmp) {
				backgroungOutLineThicknessTmp = (int)(sizeTmp / 2.0f);
			}

			// The ratios are compared as percentages: ratio 30 with fraction 0.25 (25) applies the
			// mid color.
			if (changeSliderColorMid && changeSliderColorMidRatio >= currentNormalized * 100.0f) {
				alpha = sliderColorMid.A / 255.0f;
				tlColor = new Color((int)(byte)(sliderColorMid.R * alpha), (int)(byte)(sliderColorMid.G * alpha),
						(int)(byte)(sliderColorMid.B * alpha), (int)sliderColorMid.A);
				tempcolor = tlColor * GetRenderAlpha();
			}

			if (changeSliderColorLow && changeSliderColorLowRatio >= currentNormalized * 100.0f) {
				alpha = sliderColorLow.A / 255.0f;
				tlColor = new Color((int)(byte)(sliderColorLow.R * alpha), (int)(byte)(sliderColorLow.G * alpha),
						(int)(byte)(sliderColorLow.B * alpha), (int)sliderColorLow.A);
				tempcolor = tlColor * GetRenderAlpha();
			}
			
			if (useBackgroundRect) {
				alpha = backgroundOutLineColor.A / 255.0f;
				var tlColor2 = new Color((int)(byte)(backgroundOutLineColor.R * alpha), (int)(byte)(backgroundOutLineColor.G * alpha),
						(int)(byte)(backgroundOutLineColor.B * alpha), (int)backgroundColor.A);
				tlColor2 = tlColor2 * GetRenderAlpha();
				// A positive thickness draws the outline as the full rectangle, then the
				// background inset by the thickness, and then restores pos and size.
				if (backgroungOutLineThicknessTmp > 0) {
					Graphics.DrawFillRect((int)pos.X, (int)pos.Y,
						(int)size.X, (int)size.Y,
						tlColor2.R, tlColor2.G, tlColor2.B, tlColor2.A, clips, 1);
					pos.X += backgroungOutLineThicknessTmp;
					pos.Y += backgroungOutLineThicknessTmp;
					size.X -= backgroungOutLineThicknessTmp * 2;
					size.Y -= backgroungOutLineThicknessTmp * 2;
					Graphics.DrawFillRect((int)pos.X, (int)pos.Y,
						(int)size.X, (int)size.Y,
						backgroundDrawColor.R, backgroundDrawColor.G, backgroundDrawColor.B, backgroundDrawColor.A, clips, 1);
					pos.X -= backgroungOutLineThicknessTmp;
					pos.Y -= backgroungOutLineThicknessTmp;
					size.X += backgroungOutLineThicknessTmp * 2;
					size.Y += backgroungOutLineThicknessTmp * 2;
				}
				else {
					// With zero thickness both rectangles coincide, so the background covers the
					// outline.
					pos.X += backgroungOutLineThicknessTmp;
					pos.Y += backgroungOutLineThicknessTmp;
					size.X -= backgroungOutLineThicknessTmp * 2;
					size.Y -= backgroungOutLineThicknessTmp * 2;
					Graphics.DrawFillRect((int)pos.X, (int)pos.Y,
						(int)size.X, (int)size.Y,
						tlColor2.R, tlColor2.G, tlColor2.B, tlColor2.A, clips, 1);
					pos.X -= backgroungOutLineThicknessTmp;
					pos.Y -= backgroungOutLineThicknessTmp;
					size.X += backgroungOutLineThicknessTmp * 2;
					size.Y += backgroungOutLineThicknessTmp * 2;
					Graphics.DrawFillRect((int)pos.X, (int)pos.Y,
						(int)size.X, (int)size.Y,
						backgroundDrawColor.R, backgroundDrawColor.G, backgroundDrawColor.B, backgroundDrawColor.A, clips, 1);
				}
			}
			else {
				// Texture mode: nine-slice drawing when a window drawer exists, otherwise the
				// whole texture stretched over the rectangle.
				var drawDestRect = new Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);
				var drawSrcRect = new Rectangle(0, 0, Graphics.GetImageWidth(backgroundTexture), Graphics.GetImageHeight(backgroundTexture));
				if (backgroundWindow != null) {
					backgroundWindow.Draw(pos, size, backgroundDrawColor, true, clips);
				}
				else {
					Graphics.DrawImage(backgroundTexture, drawDestRect, drawSrcRect, clips, 0, backgroundDrawColor, 1);
				}
			}

			// The fill area is inset by the outline in both rect and texture modes.
			if (backgroungOutLineThicknessTmp > 0) {
				pos.X += backgroungOutLineThicknessTmp;
				pos.Y += backgroungOutLineThicknessTmp;
				size.X -= backgroungOutLineThicknessTmp * 2;
				size.Y -= backgroungOutLineThicknessTmp * 2;
			}

			var orgSize = size;

			// The fill shrinks along the slider axis. Shifting Y by the lost height makes a
			// vertical fill grow from the bottom; for a horizontal fill the shift is 0.
			if (MenuItem.sliderDirection == MenuSettings.MenuItem.SliderDirections.Horizontal) {
				size.X = size.X * currentNormalized;
			}
			else {
				size.Y = size.Y * currentNormalized;
			}
			pos.Y += (int)(orgSize.Y - size.Y);

			if (useSliderRect) {
				Graphics.DrawFillRect((int)pos.X, (int)pos.Y,
					(int)size.X, (int)size.Y,
					tempcolor.R, tempcolor.G, tempcolor.B, tempcolor.A, clips, 1);
			}
			else {

				var drawDestRect = new Rectangle((int)pos.X, (int)pos.Y, (int)size.X, (int)size.Y);
				var drawSrcRect = new Rectangle(0, 0, Graphics.GetImageWidth(sliderTexture), Graphics.GetImageHeight(sliderTexture));

				if (sliderWindow != null) {
					sliderWindow.Draw(pos, size, tempcolor, false, clips);
				}
				else {
					Graphics.DrawImage(sliderTexture, drawDestRect, drawSrcRect, clips, 0, tempcolor, 1);
				}

			}
			// Undoes the fill shift and size so the thumb is placed against the full track.
			pos.Y -= (int)(orgSize.Y - size.Y);
			size = orgSize;

			if (backgroungOutLineThicknessTmp > 0) {
				pos.X -= backgroungOutLineThicknessTmp;
				pos.Y -= backgroungOutLineThicknessTmp;
				size.X += backgroungOutLineThicknessTmp * 2;
				size.Y += backgroungOutLineThicknessTmp * 2;
			}

			// The thumb is centered on the value's position along the axis. Vertical sliders use 1
			// minus the fraction, so the maximum is at the top. On a horizontal track 200 wide at
			// 0.4, a 16-wide thumb starts 72 in.
			if (thumbTexture != null) {
				var texWidth = (float)Graphics.GetImageWidth(thumbTexture);
				var texHeight = (float)Graphics.GetImageHeight(thumbTexture);

				if (backgroundWindow != null) {
					pos.X += backgroundWindow.paddingLeft * 0.5f;
					size.X -= backgroundWindow.paddingLeft * 0.5f + backgroundWindow.paddingRight * 0.5f;
				}

				var alignedPosX = (MenuItem.sliderDirection == MenuSettings.MenuItem.SliderDirections.Horizontal) ? currentNormalized : 0.5f;
				var alignedPosY = (MenuItem.sliderDirection == MenuSettings.MenuItem.SliderDirections.Vertical) ? 1.0f - currentNormalized : 0.5f;
				pos.X += (size.X * alignedPosX) - texWidth * 0.5f;
				pos.Y += (size.Y * alignedPosY) - texHeight * 0.5f;

				var drawDestRect = new Rectangle((int)pos.X, (int)pos.Y, (int)texWidth, (int)texHeight);
				var drawSrcRect = new Rectangle(0, 0, (int)texWidth, (int)texHeight);

				// A nine-slice thumb is drawn through its window drawer, and the plain texture is
				// drawn over it as well.
				if (thumbWindow != null) {
					thumbWindow.Draw(pos, new Vector2(texWidth, texHeight), tlColor, false, clips);
				}

				Graphics.DrawImage(thumbTexture, drawDestRect, drawSrcRect, clips, 0, tlColor, 1);
			}

			return false;
		}

		protected override void ResetLayoutProperties() {
			base.ResetLayoutProperties();
			ResetProperty();
        }

		/// <summary>
		/// Rebuilds all state from MenuItem. The variable is evaluated before the static range, so
		/// the static range applies only when no variable took over.
		/// </summary>
		private void ResetProperty() {
			if (backgroundTexture != null) {
				Graphics.UnloadImage(backgroundTexture);
				backgroundTexture = null;
			}
			if (sliderTexture != null) {
				Graphics.UnloadImage(sliderTexture);
				sliderTexture = null;
			}
			if (thumbTexture != null) {
				Graphics.UnloadImage(thumbTexture);
				thumbTexture = null;
			}
			backgroundWindow = null;
			sliderWindow = null;
			thumbWindow = null;

			currentGameContent = null;

			Cache = null;

			color = MenuItem.GetTextColor();

			// The initial value is set first, so the variable evaluation below can replace it.
			Value = MenuItem.sliderInitialValue;

			useVariableValue = false;
			if (!String.IsNullOrEmpty(MenuItem.sliderVariable)) {
				VariableText = MenuItem.sliderVariable;
				if (isPreview) {
					CreatePreviewVariableValue();
				}
				else {
					CreateGameVariableValue(currentGameContent);
				}
			}

			if (!useVariableValue) {
				minimumValue = MenuItem.sliderMinimumValue;
				MaximumValue = MenuItem.sliderMaximumValue;
				// The static range keeps the maximum at least 1 and the minimum no greater than
				// the maximum; min 5 and max 0 become min 1 and max 1.
				MaximumValue = Math.Max(MaximumValue, 1.0f);
				minimumValue = Math.Min(minimumValue, MaximumValue);
				Value = Math.Max(Value, minimumValue);
				Value = Math.Min(Value, MaximumValue);
			}

			useBackgroundRect = false;
			if (MenuItem.sliderBackgroundImage == (new Guid())) {
				useBackgroundRect = true;
			}
			else {
				backgroundTexture = catalog.getItemFromGuid(MenuItem.sliderBackgroundImage, false) as Texture;
				if (backgroundTexture != null) {
					Graphics.LoadImage(backgroundTexture);
					if (backgroundTexture.slice == Texture.Slice.WINDOW) {
						backgroundWindow = new WindowDrawer(backgroundTexture);
					}
				}
			}

			useSliderRect = false;
			if (MenuItem.sliderImage == (new Guid())) {
				useSliderRect = true;
			}
			else {
				sliderTexture = catalog.getItemFromGuid(MenuItem.sliderImage, false) as Texture;
				if (sliderTexture != null) {
					Graphics.LoadImage(sliderTexture);
					if (sliderTexture.slice == Texture.Slice.WINDOW) {
						sliderWindow = new WindowDrawer(sliderTexture);
					}
				}
			}

			// The thumb is optional: it is loaded whenever the catalog returns a texture, with no
			// empty-Guid check.
			thumbTexture = catalog.getItemFromGuid(MenuItem.sliderThumbImage, false) as Texture;
			if (thumbTexture != null) {
				Graphics.LoadImage(thumbTexture);
				if (thumbTexture.slice == Texture.Slice.WINDOW) {
					thumbWindow = new WindowDrawer(thumbTexture);
				}
			}

			drawValue = MenuItem.drawSliderValue;
			valueStringOffset = MenuItem.offset;
			valueStringScale = MenuItem.textScale;

			haveTouchedSliderCurrentFrame = false;

			sliderCollider = new TouchCollidersForColumn();
			expandedColliderSize = MenuItem.expandedColliderSize;

			backgroundColor = MenuItem.GetSliderBackgroundColor();
			sliderColor = MenuItem.GetSliderColor();
			sliderTextColor = MenuItem.GetSliderTextColor();

			changeSliderColorMid = MenuItem.changeSliderColorMid;
			changeSliderColorMidRatio = MenuItem.changeSliderColorMidRatio;
			sliderColorMid = MenuItem.GetSliderColorMid();
			changeSliderColorLow = MenuItem.changeSliderColorLow;
			changeSliderColorLowRatio = MenuItem.changeSliderColorLowRatio;
			sliderColorLow = MenuItem.GetSliderColorLow();

			backgroungOutLineThickness = MenuItem.sliderBackgroundOutLineThickness;
			backgroundOutLineColor = MenuItem.GetSliderBackgroundOutLineColor();

			font = Graphics.LoadFont(Graphics.sInstance.mLayoutFont, MenuItem.font);
		}

		/// <summary>
		/// The battle getter runs first; if it returns true, the general getter, which also gets
		/// the catalog and preview flag, is skipped.
		/// </summary>
		private void CreatePreviewVariableValue() {
			var menuAndPageIndex = GetMenuIndexAndPageIndex();
			var menuIndex = menuAndPageIndex.Item1;

			PageIndex = menuAndPageIndex.Item2;

			if (Cache == null) {
				Cache = GameContentParser.Parse(VariableText);
			}
			Cache?.UpdateVariable(gameMain.data);

			if (Cache.contents.Count == 0) {
				return;
			}

			if (Mellero.Engine.GameContentCreatorSub.BattleContentGetterBase.Get().GetSliderValue(Cache.contents[0], currentGameContent, gameMain, menuIndex, this)) {
				return;
			}

			Mellero.Engine.GameContentCreatorSub.GameContentGetter.GetSliderValue(Cache.contents[0], currentGameContent, gameMain, catalog, isPreview, this);
		}

		/// <summary>
		/// A missing content is replaced by an empty one, so the getters always receive an
		/// instance. A missing battle getter counts as not handled.
		/// </summary>
		private void CreateGameVariableValue(AbstractRenderObject.GameContent gameContent) {
			if (gameContent == null) {
				gameContent = new AbstractRenderObject.GameContent();
			}

			var menuAndPageIndex = GetMenuIndexAndPageIndex();
			var menuIndex = menuAndPageIndex.Item1;

			PageIndex = menuAndPageIndex.Item2;

			if (Cache == null) {
				Cache = GameContentParser.Parse(VariableText);
			}
			Cache?.UpdateVariable(gameMain.data);

			if (Cache.contents.Count == 0) {
				return;
			}

			if (Mellero.Engine.GameContentCreatorSub.BattleContentGetterBase.Get()?.GetSliderValue(Cache.contents[0], gameContent, gameMain, menuIndex, this) ?? false) {
				return;
			}

			Mellero.Engine.GameContentCreatorSub.GameContentGetter.GetSliderValue(Cache.contents[0], gameContent, gameMain, catalog, isPreview, this);
		}

		/// <summary>
		/// Scales the configured text scale by the parent's render scale and returns only the X
		/// component.
		/// </summary>
		private float GetValueTextScale() {
			var scale = new Vector2(valueStringScale, valueStringScale);
			if (Parent != null) {
				scale *= Parent.GetRenderScale();
			}
			return scale.X;
		}

		/// <summary>
		/// Returns (menu index, limit). For a sub container the limit is MenuIndex +
		/// OnePageContentAmount × Page; MenuIndex 2, page size 5 and page 3 give 17. A render
		/// container uses MenuIndex + Page × PageSize when a menu container exists, otherwise
		/// MenuIndex alone. Negative values become 0, and with no container the result is (0,0).
		/// </summary>
		private Tuple<int, int> GetMenuIndexAndPageIndex() {
			var menuIndex = 0;
			var maxLimit = 0;
			if (menuSubContainer != null) {
				menuIndex = menuSubContainer.MenuIndex;
				maxLimit = menuSubContainer.MenuIndex + menuSubContainer.OnePageContentAmount * menuSubContainer.Page;
			}
			else if (renderContainer != null) {
				menuIndex = renderContainer.MenuIndex;
				maxLimit = menuIndex;
				if (menuContainer != null) {
					maxLimit = renderContainer.MenuIndex + menuContainer.Page * menuContainer.PageSize;
				}
			}

			if (menuIndex < 0) {
				menuIndex = 0;
			}
			if (maxLimit < 0) {
				maxLimit = 0;
			}

			return new Tuple<int, int> (menuIndex, maxLimit);
		}

		/// <summary>
		/// Does nothing for a variable slider that may not write back. Otherwise it writes back the
		/// unclamped initial value, then applies it truncated to int (3.7 becomes 3) with
		/// MenuItem's range; SetVariable may write back again if clamping changes it.
		/// </summary>
		public void ResetFromMenuItem() {
			if (MenuItem == null) {
				return;
			}

			if (useVariableValue && !AllowSetVariable) {
				return;
			}

			WriteBackValue(MenuItem.sliderInitialValue);
			SetVariable(VariableText, (int)MenuItem.sliderInitialValue, useVariableValue);
		}
	}
}
