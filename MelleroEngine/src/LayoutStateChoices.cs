/*
 * Builds a choice menu from SelectProperty.ChoicesStrings and reports the player's pick through
 * SelectProperty.ChoicesResult. InitializeCallback turns each string into a message entry in
 * GameContent. It then picks the selection window named by WindowAlign, or every window when
 * WindowAlign is -1 in preview, and sizes that window's sub-containers to fit the widest and
 * tallest string. The cursor is then reset to the first entry. Decide stores the selection index
 * of the menu container tied to renderObjectIndex. Cancel stores ChoicesCancel only when
 * cancellable is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Mellero.Common.Rom.MenuSettings.MenuItem;
using Mellero.Common.Rom;
using Mellero.Common;

namespace Mellero.Engine {
    internal class LayoutStateChoices : AbstractLayoutState {

        /// <summary>
        /// Negative sentinels for ChoicesResult, so they cannot clash with a list position, which
        /// starts at 0; this class writes only ChoicesCancel.
        /// </summary>
        internal static readonly int ChoicesSelecting = -1;
        internal static readonly int ChoicesCancel = -2;

        /// <summary>
        /// Render object that holds the choices; it keeps its previous value (0 on a fresh
        /// instance) unless WindowAlign selects a window or preview with -1 looks up the top-left
        /// one.
        /// </summary>
        int renderObjectIndex;
        /// <summary>
        /// When false, Cancel still consumes the input but leaves the prompt open and ChoicesResult
        /// untouched.
        /// </summary>
        internal bool cancellable;

        internal LayoutStateChoices(LayoutManager layoutManager) : base(layoutManager) {
            this.layoutManager = layoutManager;
        }

        protected override void InitializeCallback() {
            LayoutDrawer.RestoreSelectIndex = false;

            // A null list is treated as empty so the loops and Count reads below work; with zero
            // strings the aligned branch skips resizing.
            if (SelectProperty.ChoicesStrings == null) {
                SelectProperty.ChoicesStrings = new List<string>();
            }

            // Entries are rebuilt from scratch on every initialize so choices from an earlier
            // prompt never remain.
            GameContent.ChoicesString.Clear();
            foreach (var c in SelectProperty.ChoicesStrings) {
                MessageReader.MessageEntry m = new MessageReader.MessageEntry();
                m.text = c;
                m.separateByCommands(1f, Microsoft.Xna.Framework.Color.White);
                m.time = 32767;
                GameContent.ChoicesString.Add(m);
            }

            LayoutDrawer.UpdateGameContent(GameContent, false);

            // Clears earlier skip marks so that only the window chosen below carries one.
            LayoutDrawer.ClearSkipDrawIndices();

            // WindowAlign 0 to 8 indexes the 3x3 grid below row by row, e.g. 4 is Center and 8 is
            // BottomRight; any value above 8 falls outside the array.
            if (SelectProperty.WindowAlign >= 0) {
                var tagPositions = new AbstractRenderObject.TagPositions[] {
                    AbstractRenderObject.TagPositions.TopLeft,
                    AbstractRenderObject.TagPositions.Top,
                    AbstractRenderObject.TagPositions.TopRight,
                    AbstractRenderObject.TagPositions.Left,
                    AbstractRenderObject.TagPositions.Center,
                    AbstractRenderObject.TagPositions.Right,
                    AbstractRenderObject.TagPositions.BottomLeft,
                    AbstractRenderObject.TagPositions.Bottom,
                    AbstractRenderObject.TagPositions.BottomRight,
                };
                LayoutDrawer.SkipDrawingWithTagPosition(tagPositions[SelectProperty.WindowAlign], AbstractRenderObject.Events.Selection);
                renderObjectIndex = LayoutDrawer.GetIndexWithTagPosition(tagPositions[SelectProperty.WindowAlign], AbstractRenderObject.Events.Selection);
            } else if (SelectProperty.WindowAlign == -1 && LayoutDrawer.IsPreview) {
                renderObjectIndex = LayoutDrawer.GetIndexWithTagPosition(AbstractRenderObject.TagPositions.TopLeft, AbstractRenderObject.Events.Selection);
            }

            // Moves focus to the menu container that owns the chosen render object, so input
            // drives that list.
            LayoutDrawer.ChangeFocusMenuContainer(false, LayoutDrawer.GetMenuContainerIndex(renderObjectIndex));

            if (SelectProperty.WindowAlign >= 0) {
                // サイズを自動算出
                var textDrawer = LayoutDrawer.GetTextDrawer(renderObjectIndex);
                // Each string is measured and scaled, the largest width and height are kept, and
                // 16*scale is added to each. For example, with scale 2 and strings measuring
                // 100x20 and 60x24, the result is 232x80 before margins.
                float maxWidth = 0;
                float maxHeight = 0;
                // Without a text drawer the size stays 0x0, so the margins alone set the
                // sub-container size.
                if (textDrawer != null) {
                    float scale = LayoutDrawer.GetTextScale(renderObjectIndex);

                    foreach (var c in SelectProperty.ChoicesStrings) {
                        var m = textDrawer.MeasureString(c) * scale;
                        maxWidth = Math.Max(m.X, maxWidth);
                        maxHeight = Math.Max(m.Y, maxHeight);
                    }

                    maxWidth += 16 * scale; // ウインドウの厚さ
                    maxHeight += 16 * scale;
                }
                var margins = LayoutDrawer.GetAutoSizeMargin(renderObjectIndex);
                {
                    // Only a non-empty list resizes here, whereas the preview branch below resizes
                    // even at zero entries.
                    if (SelectProperty.ChoicesStrings.Count > 0)
                        LayoutDrawer.ChangeMenuSubContainerAmount(SelectProperty.ChoicesStrings.Count, new Microsoft.Xna.Framework.Vector2(maxWidth, maxHeight) + margins, renderObjectIndex);
                }
            } else if (SelectProperty.WindowAlign == -1 && LayoutDrawer.IsPreview) {

                // In preview with WindowAlign -1, every render object is sized, each with its own
                // text drawer, scale and margins.
                for (int ite = 0; ite < LayoutDrawer.RenderObjectsCount; ite++) {
                    // サイズを自動算出
                    var textDrawer = LayoutDrawer.GetTextDrawer(ite);
                    float maxWidth = 0;
                    float maxHeight = 0;
                    if (textDrawer != null) {
                        float scale = LayoutDrawer.GetTextScale(ite);

                        foreach (var c in SelectProperty.ChoicesStrings) {
                            var m = textDrawer.MeasureString(c) * scale;
                            maxWidth = Math.Max(m.X, maxWidth);
                            maxHeight = Math.Max(m.Y, maxHeight);
                        }

                        maxWidth += 16 * scale; // ウインドウの厚さ
                        maxHeight += 16 * scale;
                    }
                    var margins = LayoutDrawer.GetAutoSizeMargin(ite);
                    {
                        LayoutDrawer.ChangeMenuSubContainerAmount(SelectProperty.ChoicesStrings.Count, new Microsoft.Xna.Framework.Vector2(maxWidth, maxHeight) + margins, ite);
                    }
                }
            }
            // The cursor is reset only after the containers have their final entry count.
            LayoutDrawer.SetSelectIndex(0);

            UpdateGameContent();
            ConfigureContentProperty();
        }

        public override bool Select() {
            if (!base.Select()) return false;

            return true;
        }

        /// <summary>
        /// The result is read after BackToPrevious, from the container mapped from
        /// renderObjectIndex rather than the default one.
        /// </summary>
        public override bool Decide() {
            if (!base.Decide()) return false;

            Audio.PlaySound(GameMain.se.decide, 0, 1, 1, Audio.SoundType.Normal);

            BackToPrevious();
            SelectProperty.ChoicesResult = LayoutDrawer.GetSelectIndex(LayoutDrawer.GetMenuContainerIndex(renderObjectIndex));

            return true;
        }

        /// <summary>
        /// Returns true even when not cancellable, so the cancel input is swallowed and the prompt
        /// stays open.
        /// </summary>
        public override bool Cancel() {
            if (!base.Cancel()) return false;

            if (cancellable) {
                BackToPrevious();
                Audio.PlaySound(GameMain.se.cancel, 0, 1, 1, Audio.SoundType.Normal);
                SelectProperty.ChoicesResult = ChoicesCancel;
            }
            return true;
        }

        protected override void UpdateGameContentCallBack() {

        }

        protected override void ConfigureContentPropertyCallBack() {

        }
    }
}
