/*
 * Draws a menu item's text when it holds tags, such as a value for the row it sits in. The text is
 * parsed into Cache, and if any tag is found a GameContentCreator builds a RenderContent for the
 * row and page that the containers from SetContentProperty give; with no containers the row is 0,
 * page 0. Each update moves a scrolling text up, rebuilds the content when the row or page has
 * changed, and otherwise copies the refreshed text and message from a fresh update item. Drawing
 * puts the images in the box first, then splits the coloured runs into lines, wraps them if asked,
 * aligns them by the item's origin and draws run after run. The fields chosen by ResetProperty,
 * such as font, colours and alignment, are read by both measuring and drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common;
using Mellero.Common.Rom;
using Microsoft.Xna.Framework;
using static Mellero.Common.Rom.MenuSettings;
using Texture = Mellero.Common.Resource.Texture;

namespace Mellero.Engine
{
    /// <summary>
    /// A menu text holding tags ("HP \PartyMemberHP[0]"). GameContentCreator turns the tags into
    /// coloured text, images and message text for the row the text sits in; this object draws
    /// them. A text with no tag is not drawable here: its panel draws it as plain text.
    /// </summary>
    public class SpecialTextRenderer : AbstractRenderObject
    {
        /// <summary>
        /// What a text shows, as set by the content getters (RenderContent.ElementType).
        /// </summary>
        public enum SpecialTexts
        {
            /// <summary>
            /// Returned by GetContentType while no content has been built.
            /// </summary>
            None,
            Party,
            Reserve,
            SaveParty,
            Save,
            Item,
            ItemDictionary,
            Skill,
            SkillDictionary,
            CastDictionary,
            Status,
            ShopStatusEquipable,
            ShopStatusNotEquipable,
            LearnSkill,
            LevelUp,
            InputBinding,
        }

        // Content types that make a text the window of a layout event.
        static readonly Dictionary<Events, GameContentParser.ContentType[]> sEventContents = new Dictionary<Events, GameContentParser.ContentType[]>
        {
            { Events.Message, new[] { GameContentParser.ContentType.Message } },
            { Events.TelopText, new[] { GameContentParser.ContentType.Message } },
            { Events.Dialogue, new[] { GameContentParser.ContentType.DialogueChar, GameContentParser.ContentType.DialogueNoChar } },
            { Events.DialogueImage, new[] { GameContentParser.ContentType.DialogueCharLeft, GameContentParser.ContentType.DialogueCharRight } },
            { Events.TelopImage, new[] { GameContentParser.ContentType.Telop } },
            { Events.Inn, new[] { GameContentParser.ContentType.INN_PRICE } },
            { Events.Selection, new[] { GameContentParser.ContentType.EventSelection1, GameContentParser.ContentType.EventSelection2 } },
            { Events.InputStrings, new[] { GameContentParser.ContentType.INPUT_STRINGS, GameContentParser.ContentType.OUTPUT_STRINGS } },
        };

        // Pixels per second a scrolling text moves up.
        const float ScrollSpeed = 60.0f;

        /// <summary>
        /// Handed to every new GameContentCreator that CreateContent makes.
        /// </summary>
        private GameMain gameMain;
        private Catalog catalog;
        /// <summary>
        /// Set by SetContentProperty. GetRow prefers the sub-container, then the render container,
        /// which takes its page from the menu container.
        /// </summary>
        private MenuSubContainer menuSubContainer;
        private RenderContainer renderContainer;
        private MenuContainer menuContainer;
        /// <summary>
        /// Only ChangeParentContainerSize uses the panel. It gets the bare text size while the
        /// container also gets the margin.
        /// </summary>
        private AbstractRenderObject textPanel;

        /// <summary>
        /// The creator that built renderContent. Its ContentIndex and ContentPage are compared with
        /// GetRow to see whether the row has moved.
        /// </summary>
        private GameContentCreator creator;
        private GameContentCreator.RenderContent renderContent;
        /// <summary>
        /// The last content given to UpdateGameContent. An empty GameContent is used while this is
        /// null.
        /// </summary>
        private GameContent currentGameContent;

        private TextDrawer textDrawer = new TextDrawer(0);
        private SharpBrimeTix.Font font;
        /// <summary>
        /// Added to the render position, both for images and text.
        /// </summary>
        private Vector2 offset;
        private Color color;
        private Color disableColor;
        /// <summary>
        /// Set only by the spin-option constructor. It forces a centred origin and stops
        /// ResetLayoutProperties from reloading the item's text.
        /// </summary>
        private bool centered;
        private TextDrawer.VerticalAlignment verticalAlignment;
        private TextDrawer.HorizontalAlignment horizontalAlignment;
        private bool scrollText;
        /// <summary>
        /// Vertical shift of a scrolling text from the top of its box. EnableScrollText starts it
        /// at the box's scaled height, and UpdateCallback lowers it by ScrollSpeed per second.
        /// </summary>
        private float scrollY;

        /// <summary>
        /// Parse result of Text. Its contents decide Drawable and which layout events
        /// HasEventObject reports.
        /// </summary>
        internal GameContentParser.CachedResult Cache { get; set; }
        // True when the text holds at least one tag.
        internal bool Drawable { get; private set; }
        internal string Text { get; private set; }

        /// <summary>
        /// Builds no content here: Drawable stays false until CreateSpecialRenderObject runs, for
        /// example from ResetLayoutProperties.
        /// </summary>
        internal SpecialTextRenderer(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, int insertIndex, MenuItem menuItem, bool isPreview, bool isThumbnail)
            : base(menuItem, default, parent, insertIndex, menuItem.drawable, menuItem.pos, menuItem.size, menuItem.scale, 1.0f, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;
            // A null item text becomes empty, so Parse and GetLines always get a string.
            Text = menuItem.text ?? string.Empty;
            ResetProperty();
            offset = menuItem.offset;
        }

        /// <summary>
        /// A spin item's option text: placed and coloured by the property and centred in its box.
        /// </summary>
        internal SpecialTextRenderer(GameMain gameMain, Catalog catalog, AbstractRenderObject parent, int insertIndex, MenuItem menuItem, RenderProperty renderProperty, string text, bool isPreview, bool isThumbnail)
            : base(menuItem, default, parent, insertIndex, renderProperty, isPreview, isThumbnail)
        {
            this.gameMain = gameMain;
            this.catalog = catalog;
            // Must be set before ResetProperty, which reads it to choose the centred origin.
            centered = true;
            Text = text ?? string.Empty;
            ResetProperty();
            // Runs after ResetProperty, so the property's colours and offset replace the item's.
            ResetWithRenderProperty(renderProperty);
            CreateSpecialRenderObject();
        }

        /// <summary>
        /// The containers that give the row (content index and page) this text shows: a menu
        /// sub-container (the first argument or its parent) or a render container, with the menu
        /// container above it. The panel is resized together with the container on auto size.
        /// </summary>
        internal void SetContentProperty(AbstractRenderObject subContainer, AbstractRenderObject panel, AbstractRenderObject container)
        {
            // Accepts either the sub-container itself or a child of one.
            menuSubContainer = subContainer as MenuSubContainer ?? subContainer?.Parent as MenuSubContainer;
            renderContainer = container as RenderContainer;
            menuContainer = null;
            // Walks up from the container, itself included, and stops at the nearest
            // MenuContainer.
            for (var ro = container; ro != null && menuContainer == null; ro = ro.Parent)
            {
                menuContainer = ro as MenuContainer;
            }
            textPanel = panel;
        }

        /// <summary>
        /// Parses the text and builds its content for the current row.
        /// </summary>
        internal void CreateSpecialRenderObject()
        {
            Cache = GameContentParser.Parse(Text);
            // A text with no tag, such as "Hello", yields no contents. Any old content is then
            // released and the text is left to its panel.
            Drawable = Cache.contents.Count > 0;
            if (Drawable)
            {
                CreateContent();
            }
            else
            {
                ReleaseContent();
            }
        }

        internal void ChangeText(string text)
        {
            // Reparses at once, so the content follows the new text in the same call.
            Text = text ?? string.Empty;
            CreateSpecialRenderObject();
        }

        internal void ResetWithRenderProperty(RenderProperty renderProperty)
        {
            // Copies every placement and colour value, so colours set earlier by SetColor are
            // replaced.
            drawable = renderProperty.Drawable;
            Position = renderProperty.Position;
            Size = renderProperty.Size;
            scale = renderProperty.Scale;
            alpha = renderProperty.Alpha;
            offset = renderProperty.Offset;
            color = renderProperty.Color;
            disableColor = renderProperty.DisableColor;
        }

        /// <summary>
        /// True unless the content is graphics only.
        /// </summary>
        internal bool IsDrawingText()
        {
            // False only when the content includes graphics and the parsed text is empty.
            return renderContent == null || !renderContent.IsGraphicContentIncluded() || !string.IsNullOrEmpty(GetParsedText());
        }

        internal bool HasNamePlate()
        {
            return renderContent?.HasNamePlate ?? false;
        }

        internal SpecialTexts GetContentType()
        {
            return renderContent?.ElementType ?? SpecialTexts.None;
        }

        /// <summary>
        /// The text as shown: the message on screen, the merged description or the replaced text.
        /// </summary>
        internal string GetParsedText()
        {
            // A message shown part by part wins unless a merged description exists; the part on
            // screen, or the last part, is returned.
            if (renderContent?.MessageEntry != null && renderContent.MergedDescText == null)
            {
                return renderContent.MessageEntry.getCurrentPartOrLastPart()?.text ?? string.Empty;
            }
            // Fallback order is merged description, then replaced text, then the raw tagged text.
            return renderContent?.MergedDescText ?? renderContent?.DrawText ?? Text;
        }

        internal Vector2 MeasureString()
        {
            var lines = GetLines();
            var textScale = GetTextScale();
            var size = Vector2.Zero;
            foreach (var line in lines)
            {
                var lineSize = MeasureLine(line);
                size.X = Math.Max(size.X, lineSize.X * textScale);
                size.Y += lineSize.Y * textScale + GetLineOffset();
            }
            return size;
        }

        internal void SetColor(Color color)
        {
            this.color = color;
        }

        internal void ChangeParentContainerHeight(float height)
        {
            // The render container is preferred to the parent, and only the height changes.
            var container = (AbstractRenderObject)renderContainer ?? Parent;
            container?.SetSize(new Vector2(container.Size.X, height));
        }

        /// <summary>
        /// Fits the container to the text plus the margin, and the panel to the text.
        /// </summary>
        internal void ChangeParentContainerSize(string text, Vector2 margin)
        {
            // Measures the given text, not the content's runs, and adds no line offset. Lines of
            // 100x20 and 60x20 at scale 1 with margin (8,8) give a text size of 100x40 and a
            // container of 108x48.
            var textScale = GetTextScale();
            var textSize = Vector2.Zero;
            foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
            {
                var lineSize = textDrawer.MeasureString(font, line) * textScale;
                textSize.X = Math.Max(textSize.X, lineSize.X);
                textSize.Y += lineSize.Y;
            }
            var container = (AbstractRenderObject)renderContainer ?? Parent;
            container?.SetSize(textSize + margin);
            if (textPanel != null)
            {
                textPanel.SetSize(textSize);
            }
            else
            {
                // With no panel, this object takes the text size itself.
                Size = textSize;
            }
        }

        public override bool HasSpecialText(SpecialTexts specialText)
        {
            // The content's element type decides first; the base is asked only when it does not
            // match.
            return GetContentType() == specialText || base.HasSpecialText(specialText);
        }

        public override bool HasEventObject(Events layoutEvent)
        {
            // True when any parsed tag has a type listed for the event. For example, Dialogue
            // matches DialogueChar or DialogueNoChar.
            if (Cache != null && sEventContents.TryGetValue(layoutEvent, out var types)
                && Cache.contents.Any(x => types.Contains(x.type)))
            {
                return true;
            }
            return base.HasEventObject(layoutEvent);
        }

        public override void ConfigureContentProperty(int maximumContent)
        {
            base.ConfigureContentProperty(maximumContent);
            // Runs after the base call, so the row is compared once the base has done its part.
            RefreshIfRowChanged();
        }

        public override void ConfigureContentProperty(int maximumContent, bool updateRenderPanel)
        {
            base.ConfigureContentProperty(maximumContent, updateRenderPanel);
            RefreshIfRowChanged();
        }

        public override void UpdateGameContent(GameContent gameContent, bool skipBattleReplace = false)
        {
            // Stored before the rebuild so CreateContent passes it to the creator.
            currentGameContent = gameContent;
            if (Drawable)
            {
                CreateContent(skipBattleReplace);
            }
            base.UpdateGameContent(gameContent, skipBattleReplace);
        }

        public override void UpdateSpecialRenderObject()
        {
            if (Drawable)
            {
                CreateContent();
            }
            base.UpdateSpecialRenderObject();
        }

        public override Vector2 GetAutoSizeMargin()
        {
            // Zero while no content exists.
            return renderContent?.AutoSizeMargin ?? Vector2.Zero;
        }

        public override void GetTextContentType(List<TextContentType> result)
        {
            // EMPTY_TEXT only when there is neither text nor graphics.
            if (string.IsNullOrEmpty(GetParsedText()) && !(renderContent?.IsGraphicContentIncluded() ?? false))
            {
                result.Add(TextContentType.EMPTY_TEXT);
            }
            else
            {
                result.Add(TextContentType.TEXT_OR_SPECIAL_TEXT);
            }
            base.GetTextContentType(result);
        }

        public override void EnableScrollText(bool enable)
        {
            scrollText = enable;
            // The text starts one box height down, just below the box, and moves up from there.
            scrollY = GetScaledSize().Y;
            base.EnableScrollText(enable);
        }

        /// <summary>
        /// A scrolling text is out of screen once its last line has passed the top of its box
        /// (when clipped) or of the screen.
        /// </summary>
        public override bool IsTextOutOfScreen()
        {
            if (scrollText)
            {
                // The limit is the box top when clipped, else the screen top at 0.
                var top = MenuItem.useClipping ? GetRenderPosition().Y : 0;
                // A clipped box at y 100 and 50 high, with offset 0 and text 40 high, starts with
                // scrollY at 50. It is out once scrollY is below -40, that is after 90 pixels or
                // 1.5 seconds at 60 per second.
                return GetRenderPosition().Y + offset.Y + scrollY + MeasureString().Y < top;
            }
            return base.IsTextOutOfScreen();
        }

        public override void Release()
        {
            // Content goes first, then the creator and game content, so nothing keeps the released
            // content.
            ReleaseContent();
            creator = null;
            currentGameContent = null;
            base.Release();
        }

        protected override void UpdateCallback()
        {
            if (scrollText)
            {
                // Scrolling moves on before the early returns, so it also runs for previews and
                // plain texts.
                scrollY -= ScrollSpeed * GameMain.getElapsedTime();
            }

            // Previews and texts without content skip the live refresh.
            if (!Drawable || renderContent == null || isPreview)
            {
                return;
            }

            // A moved row has just been rebuilt whole, so this frame needs no further update.
            if (RefreshIfRowChanged())
            {
                return;
            }

            // Values shown on screen (names, HP, levels, ...) follow the game data.
            var update = creator.CreateUpdateItem(this, currentGameContent ?? new GameContent(), renderContent.MergedDescText != null);
            if (update != null)
            {
                // Only parts the update item sets are taken. Text and runs move together, as do
                // message and merged description.
                if (update.DrawText != null)
                {
                    renderContent.DrawText = update.DrawText;
                    renderContent.DrawTextParams = update.DrawTextParams;
                }
                if (update.MessageEntry != null)
                {
                    renderContent.MessageEntry = update.MessageEntry;
                    renderContent.MergedDescText = update.MergedDescText;
                }
                // The text and runs are cleared before Release because renderContent now refers to
                // them.
                update.DrawText = null;
                update.DrawTextParams = null;
                update.Release();
            }
        }

        protected override bool DrawCallback()
        {
            if (renderContent == null)
            {
                return false;
            }

            var renderPosition = GetRenderPosition() + offset;
            // The alignment box uses the parent's scale only, while text size comes from
            // GetTextScale.
            var scaledSize = GetScaledSizeWithoutMyself();
            var renderAlpha = GetRenderAlpha();

            // Images are drawn before the text, so text lies on top of them.
            DrawImages(renderPosition, GetScaledSize(), renderAlpha);

            var lines = GetLines();
            if (lines.Count == 0)
            {
                return false;
            }

            var textScale = GetTextScale();
            var lineOffset = GetLineOffset();
            var lineSizes = lines.Select(x => MeasureLine(x) * textScale).ToList();
            var wholeHeight = lineSizes.Sum(x => x.Y) + lineOffset * (lines.Count - 1);

            var y = renderPosition.Y;
            // A scrolling text ignores vertical alignment.
            if (scrollText)
            {
                y += scrollY;
            }
            else if (verticalAlignment == TextDrawer.VerticalAlignment.Center)
            {
                // A box 100 high with text 68 high starts 16 pixels down.
                y += (scaledSize.Y - wholeHeight) / 2;
            }
            else if (verticalAlignment == TextDrawer.VerticalAlignment.Bottom)
            {
                y += scaledSize.Y - wholeHeight;
            }

            // Runs in the item's default colour take the current colour, from the item, SetColor
            // or a property. Runs that a tag coloured keep their own colour.
            var baseColor = MenuItem.GetTextColor();
            for (int i = 0; i < lines.Count; i++)
            {
                var x = renderPosition.X;
                if (horizontalAlignment == TextDrawer.HorizontalAlignment.Center)
                {
                    x += (scaledSize.X - lineSizes[i].X) / 2;
                }
                else if (horizontalAlignment == TextDrawer.HorizontalAlignment.Right)
                {
                    x += scaledSize.X - lineSizes[i].X;
                }

                foreach (var run in lines[i])
                {
                    var runColor = run.Item2.Equals(baseColor) ? color : run.Item2;
                    // A disabled colour beats an override, and both beat the run's own colour.
                    if (disable)
                    {
                        runColor = disableColor;
                    }
                    else if (overrideRenderColor.HasValue)
                    {
                        runColor = overrideRenderColor.Value;
                    }
                    runColor = runColor * renderAlpha;
                    var position = new Vector2(x, y);
                    // The shadow is moved by one scaled pixel and drawn first, so the text covers
                    // it.
                    if (MenuItem.useShadow)
                    {
                        textDrawer.DrawString(font, run.Item1, position + new Vector2(textScale, textScale), Vector2.Zero, TextDrawer.HorizontalAlignment.Left, TextDrawer.VerticalAlignment.Top, new Color(0, 0, 0, renderAlpha / 2), MenuItem.useClipping, textScale, 0, MenuItem.useBold, MenuItem.useItalic);
                    }
                    textDrawer.DrawString(font, run.Item1, position, Vector2.Zero, TextDrawer.HorizontalAlignment.Left, TextDrawer.VerticalAlignment.Top, runColor, MenuItem.useClipping, textScale, 0, MenuItem.useBold, MenuItem.useItalic, MenuItem.useOutline);
                    // Runs sit side by side, each moving x by its scaled width.
                    x += textDrawer.MeasureString(font, run.Item1).X * textScale;
                }
                y += lineSizes[i].Y + lineOffset;
            }

            return false;
        }

        protected override void ResetLayoutProperties()
        {
            base.ResetLayoutProperties();
            // A spin option keeps the text and property it was given.
            if (!centered)
            {
                Text = MenuItem.text ?? string.Empty;
                ResetProperty();
                offset = MenuItem.offset;
                CreateSpecialRenderObject();
            }
        }

        private void ResetProperty()
        {
            color = MenuItem.GetTextColor();
            disableColor = MenuItem.GetTextDisableColor();
            // The font is picked from the layout font set by the item's font value.
            font = Graphics.LoadFont(Graphics.sInstance.mLayoutFont, MenuItem.font);

            // The origin gives the alignment as for a plain text; a spin option is centred.
            var origin = centered ? MenuItem.Origin.Center : MenuItem.origin;
            // The origin's name gives the alignment. A name starting with Top and ending with
            // Right gives Top and Right; without a Top or Bottom prefix it is vertically centred,
            // and without a Left or Right suffix horizontally centred.
            var name = origin.ToString();
            verticalAlignment = name.StartsWith("Top") ? TextDrawer.VerticalAlignment.Top
                : name.StartsWith("Bottom") ? TextDrawer.VerticalAlignment.Bottom : TextDrawer.VerticalAlignment.Center;
            horizontalAlignment = name.EndsWith("Left") ? TextDrawer.HorizontalAlignment.Left
                : name.EndsWith("Right") ? TextDrawer.HorizontalAlignment.Right : TextDrawer.HorizontalAlignment.Center;
        }

        /// <summary>
        /// Rebuilds the content when the row or page under this text moved (reused menu slots,
        /// page turns). Returns whether it did.
        /// </summary>
        private bool RefreshIfRowChanged()
        {
            // Nothing can have moved before content was first built.
            if (!Drawable || creator == null)
            {
                return false;
            }
            var row = GetRow();
            // Only index and page are compared; a change in items per page alone does not rebuild.
            if (row.Item1 == creator.ContentIndex && row.Item2 == creator.ContentPage)
            {
                return false;
            }
            CreateContent();
            return true;
        }

        private void CreateContent(bool skipBattleReplace = false)
        {
            var row = GetRow();
            // The new content is created before the old one is released. If Create throws, the old
            // content stays in place.
            var newCreator = new GameContentCreator(gameMain, catalog, row.Item1, row.Item2, this, isPreview, isThumbnail)
            {
                OnePageContenAmount = row.Item3,
                ContentPageSize = row.Item4,
            };
            var content = newCreator.Create(this, currentGameContent ?? new GameContent(), skipBattleReplace);
            ReleaseContent();
            creator = newCreator;
            renderContent = content;
            // The map renderer, if any, gets the current canUse state.
            renderContent.MapRenderer?.EnableCanUse(canUse);
        }

        private void ReleaseContent()
        {
            renderContent?.Release();
            renderContent = null;
        }

        /// <summary>
        /// Content index, page, items per page and last page index of the row this text shows.
        /// </summary>
        private Tuple<int, int, int, int> GetRow()
        {
            if (menuSubContainer != null)
            {
                // A negative MenuIndex, such as -1 when nothing is selected, is clamped to row 0.
                return Tuple.Create(Math.Max(menuSubContainer.MenuIndex, 0), menuSubContainer.Page, menuSubContainer.OnePageContentAmount, menuSubContainer.PageSize);
            }
            if (renderContainer != null)
            {
                if (menuContainer != null)
                {
                    return Tuple.Create(Math.Max(renderContainer.MenuIndex, 0), menuContainer.Page, menuContainer.GetChildrenSubContainerCountWithOutDisableAutoIndex(), menuContainer.PageSize);
                }
                // Without a menu container the page and page sizes are 0.
                return Tuple.Create(Math.Max(renderContainer.MenuIndex, 0), 0, 0, 0);
            }
            return Tuple.Create(0, 0, 0, 0);
        }

        /// <summary>
        /// The lines to draw, each a list of coloured runs: the message part on screen, or the
        /// replaced text (wrapped to the width when the item or the content asks for it).
        /// </summary>
        private List<List<Tuple<string, Color>>> GetLines()
        {
            var runs = new List<Tuple<string, Color>>();
            // Run sources in order: message part, merged description, coloured runs, replaced
            // text, raw text.
            var entry = renderContent?.MessageEntry;
            if (entry != null && renderContent.MergedDescText == null)
            {
                var part = entry.getCurrentPartOrLastPart();
                if (part != null)
                {
                    // A message run takes the entry's own colour.
                    runs.Add(Tuple.Create(part.text, entry.color));
                }
            }
            else if (renderContent?.MergedDescText != null)
            {
                runs.Add(Tuple.Create(renderContent.MergedDescText, MenuItem.GetTextColor()));
            }
            else if (renderContent?.DrawTextParams != null)
            {
                runs.AddRange(renderContent.DrawTextParams);
            }
            else if (renderContent?.DrawText != null)
            {
                runs.Add(Tuple.Create(renderContent.DrawText, MenuItem.GetTextColor()));
            }
            else
            {
                runs.Add(Tuple.Create(Text, MenuItem.GetTextColor()));
            }
            // The text typed in the string input window.
            if (renderContent?.outputStringRenderer != null)
            {
                // Appended after the main runs, so it continues the last line.
                runs.Add(Tuple.Create(renderContent.outputStringRenderer.text, MenuItem.GetTextColor()));
            }

            // A message is always wrapped, even when the item does not ask for multi-line text.
            var wrap = MenuItem.useMultiLineText || (renderContent?.NeedWordWrap ?? false) || entry != null;
            // A width of 0 or less turns wrapping off.
            var width = (int)GetScaledSizeWithoutMyself().X;
            var lines = new List<List<Tuple<string, Color>>>();
            var line = new List<Tuple<string, Color>>();
            foreach (var run in runs)
            {
                // "A\nB" puts A on one line and starts a new line with B. A following run then
                // continues B's line.
                var pieces = (run.Item1 ?? string.Empty).Replace("\r\n", "\n").Split('\n');
                for (int i = 0; i < pieces.Length; i++)
                {
                    if (i > 0)
                    {
                        lines.Add(line);
                        line = new List<Tuple<string, Color>>();
                    }
                    AddRun(line, pieces[i], run.Item2);
                }
            }
            // The last line is always added, so there is at least one line before the empty check.
            lines.Add(line);

            if (wrap && width > 0)
            {
                lines = lines.SelectMany(x => WrapLine(x, width)).ToList();
            }
            // A text that is empty throughout draws nothing.
            if (lines.All(x => x.Count == 0))
            {
                lines.Clear();
            }
            return lines;
        }

        // Adds a run, joined to the previous one when it has the same colour.
        private static void AddRun(List<Tuple<string, Color>> line, string text, Color runColor)
        {
            // Empty pieces are dropped, so a blank line stays an empty list.
            if (text.Length == 0)
            {
                return;
            }
            // ("HP ", white) followed by ("25", white) becomes the single run ("HP 25", white).
            if (line.Count > 0 && line[line.Count - 1].Item2.Equals(runColor))
            {
                line[line.Count - 1] = Tuple.Create(line[line.Count - 1].Item1 + text, runColor);
                return;
            }
            line.Add(Tuple.Create(text, runColor));
        }

        // Wraps one line as MessageReader does and hands each piece its colours back.
        private List<List<Tuple<string, Color>>> WrapLine(List<Tuple<string, Color>> line, int width)
        {
            // The runs are joined and wrapped as one string, and characters are then handed back
            // run by run by counting lengths. "HP " white plus "25" red wrapped into "HP " and
            // "25" gives a white first line and a red second line.
            var text = string.Concat(line.Select(x => x.Item1));
            var wrapped = MessageReader.SplitStringInnerWidth(text, width, textDrawer, GetTextScale(), font);
            var result = new List<List<Tuple<string, Color>>>();
            int run = 0, runPos = 0;
            foreach (var piece in wrapped)
            {
                var newLine = new List<Tuple<string, Color>>();
                int rest = piece.Length;
                // Stops when the runs are used up, even if the piece still has characters left.
                while (rest > 0 && run < line.Count)
                {
                    int take = Math.Min(rest, line[run].Item1.Length - runPos);
                    AddRun(newLine, line[run].Item1.Substring(runPos, take), line[run].Item2);
                    rest -= take;
                    runPos += take;
                    if (runPos == line[run].Item1.Length)
                    {
                        run++;
                        runPos = 0;
                    }
                }
                result.Add(newLine);
            }
            return result;
        }

        private Vector2 MeasureLine(List<Tuple<string, Color>> line)
        {
            // Starts at the height of a space, so an empty line keeps a line's height.
            var size = new Vector2(0, textDrawer.MeasureString(font, " ").Y);
            foreach (var run in line)
            {
                var runSize = textDrawer.MeasureString(font, run.Item1);
                size.X += runSize.X;
                size.Y = Math.Max(size.Y, runSize.Y);
            }
            return size;
        }

        private int GetLineOffset()
        {
            // Only message content has a line offset; otherwise it is 0.
            return renderContent?.MessageEntry?.lineOffset ?? 0;
        }

        /// <summary>
        /// Images of the content, each fitted into the box: whole pictures, icons cut from their
        /// sheets, thumbnails once they are made.
        /// </summary>
        private void DrawImages(Vector2 position, Vector2 size, float renderAlpha)
        {
            var c = renderContent;
            var imageColor = Color.White * renderAlpha;
            // Every image is stretched to fill the whole box.
            var dest = new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)size.Y);
            foreach (var tex in new[] { c.PartyImageId, c.ReserveImageId, c.TelopImageId })
            {
                if (tex != null)
                {
                    // Whole pictures use the full texture as the source.
                    Graphics.DrawImage(tex, dest, new Rectangle(0, 0, Graphics.GetImageWidth(tex), Graphics.GetImageHeight(tex)), MenuItem.useClipping, imageColor);
                }
            }
            var icons = new[]
            {
                Tuple.Create(c.PartyImageIcon, c.PartyIconImageId), Tuple.Create(c.PartySkillIcon, c.PartySkillIconImageId),
                Tuple.Create(c.ItemIcon, c.ItemIconImageId), Tuple.Create(c.SkillIcon, c.SkillIconImageId),
                Tuple.Create(c.EquipmentIcon, c.EquipmentIconImageId), Tuple.Create(c.EquipmentItemIcon, c.EquipmentItemIconImageId),
                Tuple.Create(c.ConditionIcon, c.ConditionIconImageId), Tuple.Create(c.AttributeIcon, c.AttributeIconImageId),
                Tuple.Create(c.JobIcon, c.JobIconImageId), Tuple.Create(c.ReserveImageIcon, c.ReserveIconImageId),
                Tuple.Create(c.ReserveSkillIcon, c.ReserveSkillIconImageId), Tuple.Create(c.NewItemImageIcon, c.NewItemImageId),
            };
            foreach (var icon in icons)
            {
                if (icon.Item1 != null && icon.Item2 != null)
                {
                    // Icon sheets are split into equal cells. A 32x32 cell at icon (2,1) takes the
                    // source (64,32,32,32).
                    var cellWidth = Graphics.GetDivWidth(icon.Item2);
                    var cellHeight = Graphics.GetDivHeight(icon.Item2);
                    Graphics.DrawImage(icon.Item2, dest, new Rectangle(icon.Item1.x * cellWidth, icon.Item1.y * cellHeight, cellWidth, cellHeight), MenuItem.useClipping, imageColor);
                }
            }
            // The speakers' faces, in the layout's order.
            if (c.HasLeftDialogueCharacter || c.HasRightDialogueCharacter)
                GameMain.instance.mapScene?.spriteFaceManager.DrawFace(c.HasLeftDialogueCharacter);
            foreach (var thumbnail in new[] { c.PartyThumbnail, c.PartyIconThumbnail, c.ItemIconThumbnail, c.EquipmentItemIconThumbnail,
                c.ConditionIconThumbnail, c.AttributeIconThumbnail, c.ReserveThumbnail, c.ReserveIconThumbnail })
            {
                // Each thumbnail is asked for a texture at the box size, and is skipped while none
                // is returned.
                var tex = thumbnail?.GetTexture(dest.Width, dest.Height);
                if (tex != null)
                {
                    Graphics.DrawImage(tex, dest, new Rectangle(0, 0, dest.Width, dest.Height), MenuItem.useClipping, imageColor);
                }
            }
        }

        private float GetTextScale()
        {
            // Only X scales are used. An own scale of 0.5 under a parent render scale of 2 draws
            // text at 1.
            return scale.X * (Parent?.GetRenderScale().X ?? 1.0f);
        }

        private Vector2 GetScaledSizeWithoutMyself()
        {
            // The object's own scale is left out, since the text applies it through GetTextScale.
            var parentScale = Parent?.GetRenderScale() ?? Vector2.One;
            return new Vector2(Size.X * parentScale.X, Size.Y * parentScale.Y);
        }
    }
}
