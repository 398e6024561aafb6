/*
 * Supplies the colors used to paint tool strips, menu strips, status strips and their panels by
 * extending the WinForms ProfessionalColorTable and making its colors editable. For each read-only
 * virtual color of the base, the class holds a public settable XxxColor property and overrides the
 * base getter to return that property, falling back to the base getter whenever the stored value
 * equals Color.Transparent. The constructor sets UseSystemColors to false and then copies the
 * base's current value into every settable property, so a new instance reports the base palette
 * until a caller assigns new colors. Designer attributes keep the settable properties visible and
 * grouped in a PropertyGrid while hiding the overrides. RoundedEdges and ForeColor are extra
 * stored settings outside that fallback scheme.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace ObvoNix.Util
{
    /// <summary>
    /// Color.Transparent is the one value that means "use the base". The test uses Color's own
    /// equality, which also compares whether a color is a named known color. So Color.FromArgb(0,
    /// 255, 255, 255) has the same ARGB as Transparent, yet it is not equal to it and is returned
    /// as a real, fully see-through color. Color.Empty is not equal to Transparent either.
    /// Assigning default(Color) therefore makes a getter return Empty instead of the base value.
    /// </summary>
    public class ThemeColorTable : ProfessionalColorTable
    {
        /// <summary>
        /// Category("ColorTable") gathers all the settable colors under one heading in a
        /// PropertyGrid, and Description gives the help text shown for the selected entry; neither
        /// attribute affects what any getter returns.
        /// </summary>
        [Description("ボタンがオンの場合に使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color ButtonCheckedGradientBeginColor { get; set; }
        [Description("ボタンがオンの場合に使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color ButtonCheckedGradientEndColor { get; set; }
        [Description("ボタンがオンの場合に使用するグラデーションの中間色を取得します。"),
        Category("ColorTable")]
        public Color ButtonCheckedGradientMiddleColor { get; set; }
        [Description("ボタンがオンの場合に使用する純色を取得します。"),
        Category("ColorTable")]
        public Color ButtonCheckedHighlightColor { get; set; }
        [Description("ButtonCheckedHighlight で使用する境界線の色を取得します。"),
        Category("ColorTable")]
        public Color ButtonCheckedHighlightBorderColor { get; set; }
        /// <summary>
        /// A single border color that sits beside the three pressed gradient colors below. The
        /// class keeps no link between them, so changing the gradient leaves this border at its own
        /// value.
        /// </summary>
        [Description("ButtonPressedGradientBegin、 ButtonPressedGradientMiddle、および ButtonPressedGradientEnd の各色で使用する境界線の色を取得します。"),
        Category("ColorTable")]
        public Color ButtonPressedBorderColor { get; set; }
        [Description("ボタンが押されている場合に使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color ButtonPressedGradientBeginColor { get; set; }
        [Description("ボタンが押されている場合に使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color ButtonPressedGradientEndColor { get; set; }
        [Description("ボタンが押されている場合に使用するグラデーションの中間色を取得します。"),
        Category("ColorTable")]
        public Color ButtonPressedGradientMiddleColor { get; set; }
        [Description("ボタンが押されている場合に使用する純色を取得します。"),
        Category("ColorTable")]
        public Color ButtonPressedHighlightColor { get; set; }
        [Description("ButtonPressedHighlight で使用する境界線の色を取得します。"),
        Category("ColorTable")]
        public Color ButtonPressedHighlightBorderColor { get; set; }
        [Description("ButtonSelectedGradientBegin、 ButtonSelectedGradientMiddle、および ButtonSelectedGradientEnd の各色で使用する境界線の色を取得します。"),
        Category("ColorTable")]
        public Color ButtonSelectedBorderColor { get; set; }
        /// <summary>
        /// The ButtonSelected colors are copied and resolved exactly like the pressed ones but
        /// stored separately, so pressed and selected states can be themed apart.
        /// </summary>
        [Description("ボタンがオンの場合に使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color ButtonSelectedGradientBeginColor { get; set; }
        [Description("ボタンがオンの場合に使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color ButtonSelectedGradientEndColor { get; set; }
        [Description("ボタンがオンの場合に使用するグラデーションの中間色を取得します。"),
        Category("ColorTable")]
        public Color ButtonSelectedGradientMiddleColor { get; set; }
        [Description("ボタンがオンの場合に使用する純色を取得します。"),
        Category("ColorTable")]
        public Color ButtonSelectedHighlightColor { get; set; }
        [Description("ButtonSelectedHighlight で使用する境界線の色を取得します。"),
        Category("ColorTable")]
        public Color ButtonSelectedHighlightBorderColor { get; set; }
        /// <summary>
        /// The three check backgrounds (plain, pressed, selected) are separate values; clearing one
        /// to Color.Transparent returns only that one to the base.
        /// </summary>
        [Description("チェック ボタンがオンで、グラデーションが使用される場合に使用する純色を取得します。"),
        Category("ColorTable")]
        public Color CheckBackgroundColor { get; set; }
        [Description("チェック ボタンがオンで、グラデーションが使用されるときに使用する純色を取得します。"),
        Category("ColorTable")]
        public Color CheckPressedBackgroundColor { get; set; }
        [Description("チェック ボタンがオンで、グラデーションが使用される場合に使用する純色を取得します。"),
        Category("ColorTable")]
        public Color CheckSelectedBackgroundColor { get; set; }
        /// <summary>
        /// The dark and light grip colors are stored and resolved separately, so a theme can
        /// replace just one of them.
        /// </summary>
        [Description("グリップ (移動ハンドル) のシャドウ効果に使用する色を取得します。"),
        Category("ColorTable")]
        public Color GripDarkColor { get; set; }
        [Description("グリップ (移動ハンドル) の強調表示効果に使用する色を取得します。"),
        Category("ColorTable")]
        public Color GripLightColor { get; set; }
        [Description("ToolStripDropDownMenu のイメージのマージンで使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color ImageMarginGradientBeginColor { get; set; }
        [Description("ToolStripDropDownMenu のイメージのマージンで使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color ImageMarginGradientEndColor { get; set; }
        [Description("ToolStripDropDownMenu のイメージのマージンで使用するグラデーションの中間色を取得します。"),
        Category("ColorTable")]
        public Color ImageMarginGradientMiddleColor { get; set; }
        /// <summary>
        /// The revealed image-margin triple is independent of the plain one above it; assigning
        /// ImageMarginGradientBeginColor leaves ImageMarginRevealedGradientBeginColor at its
        /// constructor snapshot.
        /// </summary>
        [Description("ToolStripDropDownMenu に項目が表示される場合にイメージのマージンで使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color ImageMarginRevealedGradientBeginColor { get; set; }
        [Description("ToolStripDropDownMenu に項目が表示される場合にイメージのマージンで使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color ImageMarginRevealedGradientEndColor { get; set; }
        [Description("ToolStripDropDownMenu で項目が表示される場合にイメージのマージンで使用するグラデーションの中間色を取得します。"),
        Category("ColorTable")]
        public Color ImageMarginRevealedGradientMiddleColor { get; set; }
        [Description("MenuStrip の境界線の色を取得します。"),
        Category("ColorTable")]
        public Color MenuBorderColor { get; set; }
        [Description("ToolStripMenuItem で使用する境界線の色を取得します。"),
        Category("ColorTable")]
        public Color MenuItemBorderColor { get; set; }
        [Description("最上位の ToolStripMenuItem が押されている場合に使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color MenuItemPressedGradientBeginColor { get; set; }
        [Description("最上位の ToolStripMenuItem が押されている場合に使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color MenuItemPressedGradientEndColor { get; set; }
        [Description("最上位の ToolStripMenuItem が押されている場合に使用するグラデーションの中間色を取得します。"),
        Category("ColorTable")]
        public Color MenuItemPressedGradientMiddleColor { get; set; }
        /// <summary>
        /// A solid color held apart from the two MenuItemSelectedGradient values that follow; each
        /// is copied and overridden on its own.
        /// </summary>
        [Description("最上位の ToolStripMenuItem 以外の ToolStripMenuItem が選択され場合に使用する純色を取得します。"),
        Category("ColorTable")]
        public Color MenuItemSelectedColor { get; set; }
        [Description("ToolStripMenuItem が選択された場合に使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color MenuItemSelectedGradientBeginColor { get; set; }
        [Description("ToolStripMenuItem が選択された場合に使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color MenuItemSelectedGradientEndColor { get; set; }
        /// <summary>
        /// Menu strip background stops; setting both to the same color gives a flat fill, since the
        /// gradient then has nothing to blend.
        /// </summary>
        [Description("MenuStrip で使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color MenuStripGradientBeginColor { get; set; }
        [Description("MenuStrip で使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color MenuStripGradientEndColor { get; set; }
        [Description("ToolStripOverflowButton で使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color OverflowButtonGradientBeginColor { get; set; }
        [Description("ToolStripOverflowButton で使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color OverflowButtonGradientEndColor { get; set; }
        [Description("ToolStripOverflowButton で使用するグラデーションの中間色を取得します。"),
        Category("ColorTable")]
        public Color OverflowButtonGradientMiddleColor { get; set; }
        /// <summary>
        /// A two-stop pair, begin and end only, backing the RaftingContainerGradientBegin and
        /// RaftingContainerGradientEnd overrides.
        /// </summary>
        [Description("ToolStripContainer で使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color RaftingContainerGradientBeginColor { get; set; }
        [Description("ToolStripContainer で使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color RaftingContainerGradientEndColor { get; set; }
        [Description("ToolStripSeparator のシャドウ効果に使用する色を取得します。"),
        Category("ColorTable")]
        public Color SeparatorDarkColor { get; set; }
        [Description("ToolStripSeparator の強調表示効果に使用する色を取得します。"),
        Category("ColorTable")]
        public Color SeparatorLightColor { get; set; }
        [Description("StatusStrip で使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color StatusStripGradientBeginColor { get; set; }
        [Description("StatusStrip で使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color StatusStripGradientEndColor { get; set; }
        [Description("ToolStrip の下端に使用する境界線の色を取得します。"),
        Category("ColorTable")]
        public Color ToolStripBorderColor { get; set; }
        [Description("ToolStripContentPanel で使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color ToolStripContentPanelGradientBeginColor { get; set; }
        [Description("ToolStripContentPanel で使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color ToolStripContentPanelGradientEndColor { get; set; }
        /// <summary>
        /// A single solid background for drop-downs, not a gradient. Color.Transparent here means
        /// "use the base", not "draw a see-through drop-down".
        /// </summary>
        [Description("ToolStripDropDown の純色の背景色を取得します。"),
        Category("ColorTable")]
        public Color ToolStripDropDownBackgroundColor { get; set; }
        [Description("ToolStrip の背景で使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color ToolStripGradientBeginColor { get; set; }
        [Description("ToolStrip の背景で使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color ToolStripGradientEndColor { get; set; }
        [Description("ToolStrip の背景で使用するグラデーションの中間色を取得します。"),
        Category("ColorTable")]
        public Color ToolStripGradientMiddleColor { get; set; }
        /// <summary>
        /// Backing values for the ToolStripPanel pair, the last two colors the constructor copies.
        /// </summary>
        [Description("ToolStripPanel で使用するグラデーションの開始色を取得します。"),
        Category("ColorTable")]
        public Color ToolStripPanelGradientBeginColor { get; set; }
        [Description("ToolStripPanel で使用するグラデーションの終了色を取得します。"),
        Category("ColorTable")]
        public Color ToolStripPanelGradientEndColor { get; set; }
        /// <summary>
        /// A plain stored flag outside the Transparent fallback scheme. The property initializer
        /// and DefaultValue(true) agree, so a designer treats true as unchanged and writes the
        /// property out only when it is false.
        /// </summary>
        [Description("コントロールの端を、直角または鋭角の外観ではなく、丸い外観にするかどうかを示す値を取得または設定します。"),
        DefaultValue(true)]
        public bool RoundedEdges { get; set; } = true;
        /// <summary>
        /// Also outside the fallback scheme, and not one of the base table's colors. DefaultValue
        /// converts the string "Black" through Color's type converter, which matches the
        /// Color.Black initializer. With no Category attribute, a PropertyGrid lists it under its
        /// miscellaneous heading rather than ColorTable.
        /// </summary>
        [Description("メニューのテキスト色"),
        DefaultValue(typeof(Color), "Black")]
        public Color ForeColor { get; set; } = Color.Black;

        /// <summary>
        /// Seeds every settable color from the base. A fresh instance therefore returns exactly
        /// what a plain ProfessionalColorTable with UseSystemColors set to false would return,
        /// until a caller assigns something.
        /// </summary>
        public ThemeColorTable() : base()
        {
            // Assigned before any base color is read, so every value captured below reflects this
            // setting rather than a mix of both modes.
            UseSystemColors = false;

            // Each copy goes through base., which skips this class's overrides. Without it,
            // ButtonCheckedGradientBegin would reach the override while the backing property is
            // still Color.Empty. Empty is not Transparent, so Empty would be returned and stored.
            ButtonCheckedGradientBeginColor = base.ButtonCheckedGradientBegin;
            ButtonCheckedGradientEndColor = base.ButtonCheckedGradientEnd;
            ButtonCheckedGradientMiddleColor = base.ButtonCheckedGradientMiddle;
            ButtonCheckedHighlightColor = base.ButtonCheckedHighlight;
            ButtonCheckedHighlightBorderColor = base.ButtonCheckedHighlightBorder;
            // The order of these assignments does not matter: each one reads only its own base
            // getter and writes only its own property.
            ButtonPressedBorderColor = base.ButtonPressedBorder;
            ButtonPressedGradientBeginColor = base.ButtonPressedGradientBegin;
            ButtonPressedGradientEndColor = base.ButtonPressedGradientEnd;
            ButtonPressedGradientMiddleColor = base.ButtonPressedGradientMiddle;
            ButtonPressedHighlightColor = base.ButtonPressedHighlight;
            ButtonPressedHighlightBorderColor = base.ButtonPressedHighlightBorder;
            // The selected-state copies start here; they read the selected getters only, never the
            // pressed ones above.
            ButtonSelectedBorderColor = base.ButtonSelectedBorder;
            ButtonSelectedGradientBeginColor = base.ButtonSelectedGradientBegin;
            ButtonSelectedGradientEndColor = base.ButtonSelectedGradientEnd;
            ButtonSelectedGradientMiddleColor = base.ButtonSelectedGradientMiddle;
            ButtonSelectedHighlightColor = base.ButtonSelectedHighlight;
            ButtonSelectedHighlightBorderColor = base.ButtonSelectedHighlightBorder;
            CheckBackgroundColor = base.CheckBackground;
            CheckPressedBackgroundColor = base.CheckPressedBackground;
            CheckSelectedBackgroundColor = base.CheckSelectedBackground;
            GripDarkColor = base.GripDark;
            GripLightColor = base.GripLight;
            // Both image-margin triples are snapshotted here, plain before revealed; the order has
            // no effect because no copy reads another's result.
            ImageMarginGradientBeginColor = base.ImageMarginGradientBegin;
            ImageMarginGradientEndColor = base.ImageMarginGradientEnd;
            ImageMarginGradientMiddleColor = base.ImageMarginGradientMiddle;
            ImageMarginRevealedGradientBeginColor = base.ImageMarginRevealedGradientBegin;
            ImageMarginRevealedGradientEndColor = base.ImageMarginRevealedGradientEnd;
            ImageMarginRevealedGradientMiddleColor = base.ImageMarginRevealedGradientMiddle;
            MenuBorderColor = base.MenuBorder;
            MenuItemBorderColor = base.MenuItemBorder;
            MenuItemPressedGradientBeginColor = base.MenuItemPressedGradientBegin;
            MenuItemPressedGradientEndColor = base.MenuItemPressedGradientEnd;
            MenuItemPressedGradientMiddleColor = base.MenuItemPressedGradientMiddle;
            // MenuItemSelected (solid) and the selected gradient pair come from distinct base
            // getters, so they are captured separately and may already differ at construction.
            MenuItemSelectedColor = base.MenuItemSelected;
            MenuItemSelectedGradientBeginColor = base.MenuItemSelectedGradientBegin;
            MenuItemSelectedGradientEndColor = base.MenuItemSelectedGradientEnd;
            MenuStripGradientBeginColor = base.MenuStripGradientBegin;
            MenuStripGradientEndColor = base.MenuStripGradientEnd;
            OverflowButtonGradientBeginColor = base.OverflowButtonGradientBegin;
            OverflowButtonGradientEndColor = base.OverflowButtonGradientEnd;
            OverflowButtonGradientMiddleColor = base.OverflowButtonGradientMiddle;
            RaftingContainerGradientBeginColor = base.RaftingContainerGradientBegin;
            RaftingContainerGradientEndColor = base.RaftingContainerGradientEnd;
            SeparatorDarkColor = base.SeparatorDark;
            SeparatorLightColor = base.SeparatorLight;
            StatusStripGradientBeginColor = base.StatusStripGradientBegin;
            StatusStripGradientEndColor = base.StatusStripGradientEnd;
            ToolStripBorderColor = base.ToolStripBorder;
            ToolStripContentPanelGradientBeginColor = base.ToolStripContentPanelGradientBegin;
            ToolStripContentPanelGradientEndColor = base.ToolStripContentPanelGradientEnd;
            ToolStripDropDownBackgroundColor = base.ToolStripDropDownBackground;
            ToolStripGradientBeginColor = base.ToolStripGradientBegin;
            ToolStripGradientEndColor = base.ToolStripGradientEnd;
            ToolStripGradientMiddleColor = base.ToolStripGradientMiddle;
            ToolStripPanelGradientBeginColor = base.ToolStripPanelGradientBegin;
            // After this last copy, every backing property holds a concrete color, so each
            // override returns the snapshot. Later values from the base reach a caller only for
            // properties set back to Color.Transparent, or for those whose base value was
            // Transparent at this point.
            ToolStripPanelGradientEndColor = base.ToolStripPanelGradientEnd;
        }

        /// <summary>
        /// Browsable(false) hides this read-only override from a PropertyGrid, leaving
        /// ButtonCheckedGradientBeginColor as the one editable entry for this color. The base
        /// declares the property get-only, so an override cannot add a setter.
        /// </summary>
        [Browsable(false)]
        public override Color ButtonCheckedGradientBegin
        {
            get
            {
                // Worked case: after ButtonCheckedGradientBeginColor = Color.Red, the test passes
                // and Red is returned. After the property is set to Color.Transparent, the test
                // fails and the next line returns the base value as of this read, not the
                // constructor's snapshot.
                if (ButtonCheckedGradientBeginColor != Color.Transparent)
                {
                    return ButtonCheckedGradientBeginColor;
                }
                // Callers of this property never receive the Transparent sentinel unless the base
                // itself reports Color.Transparent.
                return base.ButtonCheckedGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color ButtonCheckedGradientEnd
        {
            get
            {
                if (ButtonCheckedGradientEndColor != Color.Transparent)
                {
                    return ButtonCheckedGradientEndColor;
                }
                return base.ButtonCheckedGradientEnd;
            }
        }

        /// <summary>
        /// Begin, middle and end of the checked gradient resolve independently. Clearing only
        /// ButtonCheckedGradientMiddleColor gives custom ends around the base's middle stop.
        /// </summary>
        [Browsable(false)]
        public override Color ButtonCheckedGradientMiddle
        {
            get
            {
                if (ButtonCheckedGradientMiddleColor != Color.Transparent)
                {
                    return ButtonCheckedGradientMiddleColor;
                }
                return base.ButtonCheckedGradientMiddle;
            }
        }

        /// <summary>
        /// A solid highlight, separate from the gradient above. Its border is the next override and
        /// has its own fallback, so a custom highlight can sit inside the base border.
        /// </summary>
        [Browsable(false)]
        public override Color ButtonCheckedHighlight
        {
            get
            {
                if (ButtonCheckedHighlightColor != Color.Transparent)
                {
                    return ButtonCheckedHighlightColor;
                }
                return base.ButtonCheckedHighlight;
            }
        }

        [Browsable(false)]
        public override Color ButtonCheckedHighlightBorder
        {
            get
            {
                if (ButtonCheckedHighlightBorderColor != Color.Transparent)
                {
                    return ButtonCheckedHighlightBorderColor;
                }
                return base.ButtonCheckedHighlightBorder;
            }
        }

        /// <summary>
        /// The pressed border is one color beside three pressed gradient stops. With
        /// ButtonPressedBorderColor = Color.Transparent and the stops customised, the border comes
        /// from the base while the stops do not.
        /// </summary>
        [Browsable(false)]
        public override Color ButtonPressedBorder
        {
            get
            {
                if (ButtonPressedBorderColor != Color.Transparent)
                {
                    return ButtonPressedBorderColor;
                }
                return base.ButtonPressedBorder;
            }
        }

        [Browsable(false)]
        public override Color ButtonPressedGradientBegin
        {
            get
            {
                if (ButtonPressedGradientBeginColor != Color.Transparent)
                {
                    return ButtonPressedGradientBeginColor;
                }
                return base.ButtonPressedGradientBegin;
            }
        }

        /// <summary>
        /// End stop of the pressed gradient. Nothing here checks that begin, middle and end form a
        /// smooth ramp, so any three colors are passed through as stored.
        /// </summary>
        [Browsable(false)]
        public override Color ButtonPressedGradientEnd
        {
            get
            {
                if (ButtonPressedGradientEndColor != Color.Transparent)
                {
                    return ButtonPressedGradientEndColor;
                }
                return base.ButtonPressedGradientEnd;
            }
        }

        [Browsable(false)]
        public override Color ButtonPressedGradientMiddle
        {
            get
            {
                if (ButtonPressedGradientMiddleColor != Color.Transparent)
                {
                    return ButtonPressedGradientMiddleColor;
                }
                return base.ButtonPressedGradientMiddle;
            }
        }

        /// <summary>
        /// The pressed highlight and its border use the same test as the checked pair; assigning
        /// one does not carry over to the other.
        /// </summary>
        [Browsable(false)]
        public override Color ButtonPressedHighlight
        {
            get
            {
                if (ButtonPressedHighlightColor != Color.Transparent)
                {
                    return ButtonPressedHighlightColor;
                }
                return base.ButtonPressedHighlight;
            }
        }

        [Browsable(false)]
        public override Color ButtonPressedHighlightBorder
        {
            get
            {
                if (ButtonPressedHighlightBorderColor != Color.Transparent)
                {
                    return ButtonPressedHighlightBorderColor;
                }
                return base.ButtonPressedHighlightBorder;
            }
        }

        /// <summary>
        /// The selected-state colors mirror the pressed set: a border, three gradient stops, a
        /// highlight and a highlight border, six values, each with its own Transparent test.
        /// </summary>
        [Browsable(false)]
        public override Color ButtonSelectedBorder
        {
            get
            {
                if (ButtonSelectedBorderColor != Color.Transparent)
                {
                    return ButtonSelectedBorderColor;
                }
                return base.ButtonSelectedBorder;
            }
        }

        [Browsable(false)]
        public override Color ButtonSelectedGradientBegin
        {
            get
            {
                if (ButtonSelectedGradientBeginColor != Color.Transparent)
                {
                    return ButtonSelectedGradientBeginColor;
                }
                return base.ButtonSelectedGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color ButtonSelectedGradientEnd
        {
            get
            {
                if (ButtonSelectedGradientEndColor != Color.Transparent)
                {
                    return ButtonSelectedGradientEndColor;
                }
                return base.ButtonSelectedGradientEnd;
            }
        }

        [Browsable(false)]
        public override Color ButtonSelectedGradientMiddle
        {
            get
            {
                if (ButtonSelectedGradientMiddleColor != Color.Transparent)
                {
                    return ButtonSelectedGradientMiddleColor;
                }
                return base.ButtonSelectedGradientMiddle;
            }
        }

        [Browsable(false)]
        public override Color ButtonSelectedHighlight
        {
            get
            {
                if (ButtonSelectedHighlightColor != Color.Transparent)
                {
                    return ButtonSelectedHighlightColor;
                }
                return base.ButtonSelectedHighlight;
            }
        }

        [Browsable(false)]
        public override Color ButtonSelectedHighlightBorder
        {
            get
            {
                if (ButtonSelectedHighlightBorderColor != Color.Transparent)
                {
                    return ButtonSelectedHighlightBorderColor;
                }
                return base.ButtonSelectedHighlightBorder;
            }
        }

        /// <summary>
        /// Compares only CheckBackgroundColor; the pressed and selected variants below are tested
        /// by their own getters.
        /// </summary>
        [Browsable(false)]
        public override Color CheckBackground
        {
            get
            {
                if (CheckBackgroundColor != Color.Transparent)
                {
                    return CheckBackgroundColor;
                }
                return base.CheckBackground;
            }
        }

        [Browsable(false)]
        public override Color CheckPressedBackground
        {
            get
            {
                if (CheckPressedBackgroundColor != Color.Transparent)
                {
                    return CheckPressedBackgroundColor;
                }
                return base.CheckPressedBackground;
            }
        }

        [Browsable(false)]
        public override Color CheckSelectedBackground
        {
            get
            {
                if (CheckSelectedBackgroundColor != Color.Transparent)
                {
                    return CheckSelectedBackgroundColor;
                }
                return base.CheckSelectedBackground;
            }
        }

        /// <summary>
        /// Grip dark and light are resolved one at a time, so a theme that sets only GripDarkColor
        /// keeps the snapshot light color.
        /// </summary>
        [Browsable(false)]
        public override Color GripDark
        {
            get
            {
                if (GripDarkColor != Color.Transparent)
                {
                    return GripDarkColor;
                }
                return base.GripDark;
            }
        }

        [Browsable(false)]
        public override Color GripLight
        {
            get
            {
                if (GripLightColor != Color.Transparent)
                {
                    return GripLightColor;
                }
                return base.GripLight;
            }
        }

        /// <summary>
        /// The image-margin gradient getters read the plain triple; the revealed triple further
        /// down is read by different getters and is unaffected by these.
        /// </summary>
        [Browsable(false)]
        public override Color ImageMarginGradientBegin
        {
            get
            {
                if (ImageMarginGradientBeginColor != Color.Transparent)
                {
                    return ImageMarginGradientBeginColor;
                }
                return base.ImageMarginGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color ImageMarginGradientEnd
        {
            get
            {
                if (ImageMarginGradientEndColor != Color.Transparent)
                {
                    return ImageMarginGradientEndColor;
                }
                return base.ImageMarginGradientEnd;
            }
        }

        [Browsable(false)]
        public override Color ImageMarginGradientMiddle
        {
            get
            {
                if (ImageMarginGradientMiddleColor != Color.Transparent)
                {
                    return ImageMarginGradientMiddleColor;
                }
                return base.ImageMarginGradientMiddle;
            }
        }

        /// <summary>
        /// Revealed-margin stops: with ImageMarginRevealedGradientBeginColor = Color.Transparent
        /// and the plain begin set to Blue, this returns the base's revealed begin, not Blue,
        /// because no getter falls back across groups.
        /// </summary>
        [Browsable(false)]
        public override Color ImageMarginRevealedGradientBegin
        {
            get
            {
                if (ImageMarginRevealedGradientBeginColor != Color.Transparent)
                {
                    return ImageMarginRevealedGradientBeginColor;
                }
                return base.ImageMarginRevealedGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color ImageMarginRevealedGradientEnd
        {
            get
            {
                if (ImageMarginRevealedGradientEndColor != Color.Transparent)
                {
                    return ImageMarginRevealedGradientEndColor;
                }
                return base.ImageMarginRevealedGradientEnd;
            }
        }

        [Browsable(false)]
        public override Color ImageMarginRevealedGradientMiddle
        {
            get
            {
                if (ImageMarginRevealedGradientMiddleColor != Color.Transparent)
                {
                    return ImageMarginRevealedGradientMiddleColor;
                }
                return base.ImageMarginRevealedGradientMiddle;
            }
        }

        /// <summary>
        /// MenuBorder and MenuItemBorder are distinct getters with distinct backing values; setting
        /// one border leaves the other at its snapshot.
        /// </summary>
        [Browsable(false)]
        public override Color MenuBorder
        {
            get
            {
                if (MenuBorderColor != Color.Transparent)
                {
                    return MenuBorderColor;
                }
                return base.MenuBorder;
            }
        }

        [Browsable(false)]
        public override Color MenuItemBorder
        {
            get
            {
                if (MenuItemBorderColor != Color.Transparent)
                {
                    return MenuItemBorderColor;
                }
                return base.MenuItemBorder;
            }
        }

        /// <summary>
        /// The pressed menu-item stops resolve like the button stops; each of begin, end and middle
        /// can be customised or returned to the base on its own.
        /// </summary>
        [Browsable(false)]
        public override Color MenuItemPressedGradientBegin
        {
            get
            {
                if (MenuItemPressedGradientBeginColor != Color.Transparent)
                {
                    return MenuItemPressedGradientBeginColor;
                }
                return base.MenuItemPressedGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color MenuItemPressedGradientEnd
        {
            get
            {
                if (MenuItemPressedGradientEndColor != Color.Transparent)
                {
                    return MenuItemPressedGradientEndColor;
                }
                return base.MenuItemPressedGradientEnd;
            }
        }

        [Browsable(false)]
        public override Color MenuItemPressedGradientMiddle
        {
            get
            {
                if (MenuItemPressedGradientMiddleColor != Color.Transparent)
                {
                    return MenuItemPressedGradientMiddleColor;
                }
                return base.MenuItemPressedGradientMiddle;
            }
        }

        /// <summary>
        /// Solid selected color. The selected gradient begin and end that follow have separate
        /// backing values, so a caller that changes only this one leaves the gradient at its
        /// snapshot.
        /// </summary>
        [Browsable(false)]
        public override Color MenuItemSelected
        {
            get
            {
                if (MenuItemSelectedColor != Color.Transparent)
                {
                    return MenuItemSelectedColor;
                }
                return base.MenuItemSelected;
            }
        }

        [Browsable(false)]
        public override Color MenuItemSelectedGradientBegin
        {
            get
            {
                if (MenuItemSelectedGradientBeginColor != Color.Transparent)
                {
                    return MenuItemSelectedGradientBeginColor;
                }
                return base.MenuItemSelectedGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color MenuItemSelectedGradientEnd
        {
            get
            {
                if (MenuItemSelectedGradientEndColor != Color.Transparent)
                {
                    return MenuItemSelectedGradientEndColor;
                }
                return base.MenuItemSelectedGradientEnd;
            }
        }

        /// <summary>
        /// The menu strip background is a two-stop pair with each end tested separately. Clearing
        /// one end gives a gradient from the base color to the custom one.
        /// </summary>
        [Browsable(false)]
        public override Color MenuStripGradientBegin
        {
            get
            {
                if (MenuStripGradientBeginColor != Color.Transparent)
                {
                    return MenuStripGradientBeginColor;
                }
                return base.MenuStripGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color MenuStripGradientEnd
        {
            get
            {
                if (MenuStripGradientEndColor != Color.Transparent)
                {
                    return MenuStripGradientEndColor;
                }
                return base.MenuStripGradientEnd;
            }
        }

        /// <summary>
        /// Overflow button stops: three values with independent fallbacks, like the other triples.
        /// </summary>
        [Browsable(false)]
        public override Color OverflowButtonGradientBegin
        {
            get
            {
                if (OverflowButtonGradientBeginColor != Color.Transparent)
                {
                    return OverflowButtonGradientBeginColor;
                }
                return base.OverflowButtonGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color OverflowButtonGradientEnd
        {
            get
            {
                if (OverflowButtonGradientEndColor != Color.Transparent)
                {
                    return OverflowButtonGradientEndColor;
                }
                return base.OverflowButtonGradientEnd;
            }
        }

        [Browsable(false)]
        public override Color OverflowButtonGradientMiddle
        {
            get
            {
                if (OverflowButtonGradientMiddleColor != Color.Transparent)
                {
                    return OverflowButtonGradientMiddleColor;
                }
                return base.OverflowButtonGradientMiddle;
            }
        }

        /// <summary>
        /// Rafting container pair; begin and end each fall back to the base only for their own
        /// value.
        /// </summary>
        [Browsable(false)]
        public override Color RaftingContainerGradientBegin
        {
            get
            {
                if (RaftingContainerGradientBeginColor != Color.Transparent)
                {
                    return RaftingContainerGradientBeginColor;
                }
                return base.RaftingContainerGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color RaftingContainerGradientEnd
        {
            get
            {
                if (RaftingContainerGradientEndColor != Color.Transparent)
                {
                    return RaftingContainerGradientEndColor;
                }
                return base.RaftingContainerGradientEnd;
            }
        }

        /// <summary>
        /// Separator dark and light follow the same per-value fallback as the grip pair.
        /// </summary>
        [Browsable(false)]
        public override Color SeparatorDark
        {
            get
            {
                if (SeparatorDarkColor != Color.Transparent)
                {
                    return SeparatorDarkColor;
                }
                return base.SeparatorDark;
            }
        }

        [Browsable(false)]
        public override Color SeparatorLight
        {
            get
            {
                if (SeparatorLightColor != Color.Transparent)
                {
                    return SeparatorLightColor;
                }
                return base.SeparatorLight;
            }
        }

        /// <summary>
        /// Status strip gradient pair. With StatusStripGradientBeginColor = Color.White and
        /// StatusStripGradientEndColor = Color.Transparent, the strip runs from White to the base's
        /// end color.
        /// </summary>
        [Browsable(false)]
        public override Color StatusStripGradientBegin
        {
            get
            {
                if (StatusStripGradientBeginColor != Color.Transparent)
                {
                    return StatusStripGradientBeginColor;
                }
                return base.StatusStripGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color StatusStripGradientEnd
        {
            get
            {
                if (StatusStripGradientEndColor != Color.Transparent)
                {
                    return StatusStripGradientEndColor;
                }
                return base.StatusStripGradientEnd;
            }
        }

        /// <summary>
        /// ToolStripBorder has no gradient partner. Color.Transparent here selects the base border,
        /// so a see-through border cannot be requested with the named Transparent color, though a
        /// transparent color built from ARGB values can.
        /// </summary>
        [Browsable(false)]
        public override Color ToolStripBorder
        {
            get
            {
                if (ToolStripBorderColor != Color.Transparent)
                {
                    return ToolStripBorderColor;
                }
                return base.ToolStripBorder;
            }
        }

        /// <summary>
        /// Content panel pair, independent of the ToolStripPanel pair at the end of the class.
        /// </summary>
        [Browsable(false)]
        public override Color ToolStripContentPanelGradientBegin
        {
            get
            {
                if (ToolStripContentPanelGradientBeginColor != Color.Transparent)
                {
                    return ToolStripContentPanelGradientBeginColor;
                }
                return base.ToolStripContentPanelGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color ToolStripContentPanelGradientEnd
        {
            get
            {
                if (ToolStripContentPanelGradientEndColor != Color.Transparent)
                {
                    return ToolStripContentPanelGradientEndColor;
                }
                return base.ToolStripContentPanelGradientEnd;
            }
        }

        /// <summary>
        /// Drop-down background: one solid color under the same sentinel rule.
        /// </summary>
        [Browsable(false)]
        public override Color ToolStripDropDownBackground
        {
            get
            {
                if (ToolStripDropDownBackgroundColor != Color.Transparent)
                {
                    return ToolStripDropDownBackgroundColor;
                }
                return base.ToolStripDropDownBackground;
            }
        }

        /// <summary>
        /// Main tool strip gradient, with each of its three stops tested alone.
        /// </summary>
        [Browsable(false)]
        public override Color ToolStripGradientBegin
        {
            get
            {
                if (ToolStripGradientBeginColor != Color.Transparent)
                {
                    return ToolStripGradientBeginColor;
                }
                return base.ToolStripGradientBegin;
            }
        }

        [Browsable(false)]
        public override Color ToolStripGradientEnd
        {
            get
            {
                if (ToolStripGradientEndColor != Color.Transparent)
                {
                    return ToolStripGradientEndColor;
                }
                return base.ToolStripGradientEnd;
            }
        }

        [Browsable(false)]
        public override Color ToolStripGradientMiddle
        {
            get
            {
                if (ToolStripGradientMiddleColor != Color.Transparent)
                {
                    return ToolStripGradientMiddleColor;
                }
                return base.ToolStripGradientMiddle;
            }
        }

        [Browsable(false)]
        public override Color ToolStripPanelGradientBegin
        {
            get
            {
                if (ToolStripPanelGradientBeginColor != Color.Transparent)
                {
                    return ToolStripPanelGradientBeginColor;
                }
                return base.ToolStripPanelGradientBegin;
            }
        }

        /// <summary>
        /// Final stop of the ToolStripPanel pair. As with every getter above, a stored Color.Empty
        /// passes the test and is returned as Empty rather than replaced by the base value.
        /// </summary>
        [Browsable(false)]
        public override Color ToolStripPanelGradientEnd
        {
            get
            {
                if (ToolStripPanelGradientEndColor != Color.Transparent)
                {
                    return ToolStripPanelGradientEndColor;
                }
                return base.ToolStripPanelGradientEnd;
            }
        }
    }
}
