/*
 * Paints owner-drawn buttons from shared background bitmaps and applies a shared color theme to
 * trees of WinForms controls. Process-wide static fields hold the theme colors and two sets of
 * four state bitmaps, plain and N-prefixed. SetColor, MultiplyColorButton and SetNewButtonImage
 * replace these fields, and every later paint reads them. An instance is bound to one control by
 * Management, which hooks mouse events to move its state among NORMAL, HOVER and MOUSEDOWN and
 * hooks Paint to choose a routine from the control's ISBButton.CustomDrawType; each routine fills
 * with the nearest non-transparent ancestor color, stretches a state bitmap as a 9-patch, then
 * draws the icon and text. Separate helpers walk control trees, read and set radio selection,
 * widen combo drop-downs and keep a single child panel sized to its parent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms.VisualStyles;
using File = System.IO.File;
using ContentAlignment = System.Drawing.ContentAlignment;
using ObvoNix.Util;
using ObvoNix.Properties;

namespace ObvoNix.Util
{
    /// <summary>
    /// The static members are shared by every instance, so a theme or bitmap change reaches every
    /// managed button at its next paint; the instance fields describe only the one control passed
    /// to Management or SetTargetWithoutManagement.
    /// </summary>
    public class ControlUtils
    {
        /// <summary>
        /// Optional hook for exceptions that callers chose to swallow; while it is null,
        /// ReportSwallowedException drops the exception without doing anything.
        /// </summary>
        public static Action<Exception> SwallowedExceptionLogger;

        /// <summary>
        /// Hands the exception to the hook and discards anything the hook itself throws, so
        /// reporting a swallowed exception can never raise a new one in the caller.
        /// </summary>
        public static void ReportSwallowedException(Exception e)
        {
            try
            {
                SwallowedExceptionLogger?.Invoke(e);
            }
            catch (Exception)
            {
            }
        }

        public static char SEPARATOR_ITEM = '|';

        /// <summary>
        /// Builds a ResourceManager from a base name and an assembly; by default it makes the
        /// standard one, and SetFactory can swap in a different builder.
        /// </summary>
        public static Func<string, Assembly, ResourceManager> ResManFactory = (name, asm) =>
        {
            return new System.Resources.ResourceManager(name, asm);
        };

        public static Func<Type, ComponentResourceManager> ComponentResManFactory = (type) =>
        {
            return new ComponentResourceManager(type);
        };

        /// <summary>
        /// Sets Properties.Resources.ResourceManager to null and then installs both delegates as
        /// given; a null argument leaves that factory null.
        /// </summary>
        public static void SetFactory(Func<string, Assembly, ResourceManager> resManFactory,
            Func<Type, ComponentResourceManager> componentResManFactory)
        {
            Properties.Resources.ResourceManager = null;
            ResManFactory = resManFactory;
            ComponentResManFactory = componentResManFactory;
        }

        /// <summary>
        /// Pulls the vertical margin toward keeping the overall row height at baseHeight +
        /// 2*baseMargin, clamped to 1..3 px; Left and Right margins are kept, and nothing changes
        /// when the height already matches.
        /// </summary>
        public static void AdjustHeight(Control inControl, int baseHeight, int baseMargin)
        {
            if (inControl.Height != baseHeight)
            {
                Padding mergin = inControl.Margin;
                // Integer division truncates toward zero. Example with baseHeight 24 and
                // baseMargin 2: height 20 gives 2 + 4/2 = 4, clamped to 3; height 27 gives 2 +
                // (-3)/2 = 1; height 28 gives 2 + (-4)/2 = 0, raised to 1.
                mergin.Top = mergin.Bottom = Math.Min(3, Math.Max(1, baseMargin + (baseHeight - inControl.Height) / 2));
                inControl.Margin = mergin;
            }
        }

        /// <summary>
        /// Master switch for theming: while false, SetThemeColor returns at once and
        /// _CreateMultiplyGrayScaleImage hands back its input untouched.
        /// </summary>
        public static bool UseThemeColor { get; set; } = false;
        /// <summary>
        /// Background that SetThemeColor gives opaque or forced controls; SetColor replaces it.
        /// </summary>
        public static Color DefaultBackColor { get; set; } = SystemColors.Control;

        public static Color SelectedTabForeColor { get; set; } = Color.White;
        public static Color SelectedTabBackColor { get; set; } = Color.DarkGray;
        public static Color TabForeColor { get; set; } = Color.Black;
        public static Color TabBackColor { get; set; } = Color.Gray;
        /// <summary>
        /// Background that SetThemeColor gives to each SplitContainer in place of DefaultBackColor.
        /// </summary>
        public static Color SplitterColor { get; set; } = SystemColors.Control;

        /// <summary>
        /// Group colors, replaced together with the other theme colors by SetColor.
        /// </summary>
        public static Color DefaultGroupBackColor { get; set; } = Color.FromArgb(255,128, 160, 208);
        public static Color DefaultGroupForeColor { get; set; } = Color.White;

        public static Color DefaultReadOnlyGroupBackColor { get; set; } = Color.FromArgb(160, 160, 160);
        public static Color DefaultReadOnlyGroupForeColor { get; set; } = Color.FromArgb(112, 112,  112);
        /// <summary>
        /// Also replaced by SetColor together with the other theme colors.
        /// </summary>
        public static Color CaptionImageTextColor { get; set; } = Color.FromArgb(112, 112, 112);
        



        /// <summary>
        /// Per-channel R, G and B multipliers for theme icons; _CreateMultiplyGrayScaleImage uses
        /// them only when the array holds exactly three entries.
        /// </summary>
        public static float[] MultiplyGrayScale { get; set; }
        /// <summary>
        /// Text colors for drawNormalButton: FORE_COLOR normally, HOVER_COLOR while the state is
        /// HOVER, and DISABLED_COLOR for a disabled control, which takes priority over hover.
        /// </summary>
        internal static Color FORE_COLOR = Color.Black;
        internal static Color HOVER_COLOR = Color.White;
        internal static Color DISABLED_COLOR = Color.DimGray;
        /// <summary>
        /// Plain state backgrounds, loaded from resources when the type initializes;
        /// MultiplyColorButton reloads and tints them, and GetImageImpl returns these shared
        /// instances without copying.
        /// </summary>
        static Bitmap CHECKED_BG = Properties.Resources.button_checked24;
        static Bitmap NORMAL_BG = Properties.Resources.button_normal24;
        static Bitmap HOVER_BG = Properties.Resources.button_hover24;
        static Bitmap PRESSED_BG = Properties.Resources.button_pressed24;
        /// <summary>
        /// Alternative backgrounds for the NSTYLED draw type; they stay null until
        /// SetNewButtonImage, and GetImageImpl falls back to the plain bitmap for any that are
        /// null.
        /// </summary>
        public static Bitmap NCHECKED_BG = null;
        public static Bitmap NNORMAL_BG = null;
        public static Bitmap NHOVER_BG = null;
        public static Bitmap NPRESSED_BG = null;
        public static Func<ToolStripProfessionalRenderer> GetThemeRenderer { get; set; } = null;
        /// <summary>
        /// Color.Empty in these backing fields means not yet set; each getter fills its field on
        /// first read.
        /// </summary>
        static Color defaultHighlightBackColor = Color.Empty;
        static Color defaultHighlightForeColor = Color.Empty;
        static Color defaultNonActiveHighlightBackColor = Color.Empty;
        static Color defaultNonActiveHighlightForeColor = Color.Empty;
        static Color defaultDropTargetLineColor = Color.Empty;
        public static Color DefaultForeColor
        {
            get { return FORE_COLOR; }
        }

        public static Color DefaultDisabledColor
        {
            get { return DISABLED_COLOR; }
        }

        /// <summary>
        /// On first read this copies SystemColors.Highlight into a plain ARGB value; Color.FromArgb
        /// drops the known-color identity, so the cached value stays fixed after later system color
        /// changes. If SetColor stores Color.Empty, the next read falls back to the system color
        /// again.
        /// </summary>
        public static Color DefaultHighlightBackColor
        {
            get
            {
                if (defaultHighlightBackColor.IsEmpty)
                {
                    Color color = SystemColors.Highlight;
                    defaultHighlightBackColor = Color.FromArgb(color.A, color.R, color.G, color.B);
                }
                return defaultHighlightBackColor;
            }
            private set
            {
                defaultHighlightBackColor = value;
            }
        }
        public static Color DefaultHighlightForeColor
        {
            get
            {
                if (defaultHighlightForeColor.IsEmpty)
                {
                    Color color = SystemColors.HighlightText;
                    defaultHighlightForeColor = Color.FromArgb(color.A, color.R, color.G, color.B);
                }
                return defaultHighlightForeColor;
            }
            private set
            {
                defaultHighlightForeColor = value;
            }
        }

        /// <summary>
        /// Until SetColor supplies its own value, this starts from the same system Highlight color
        /// as the active variant.
        /// </summary>
        public static Color DefaultNonActiveHighlightBackColor
        {
            get
            {
                if (defaultNonActiveHighlightBackColor.IsEmpty)
                {
                    Color color = SystemColors.Highlight;
                    defaultNonActiveHighlightBackColor = Color.FromArgb(color.A, color.R, color.G, color.B);
                }
                return defaultNonActiveHighlightBackColor;
            }
            private set
            {
                defaultNonActiveHighlightBackColor = value;
            }
        }
        /// <summary>
        /// Starts from SystemColors.HighlightText, like the active variant, until SetColor stores a
        /// separate value.
        /// </summary>
        public static Color DefaultNonActiveHighlightForeColor
        {
            get
            {
                if (defaultNonActiveHighlightForeColor.IsEmpty)
                {
                    Color color = SystemColors.HighlightText;
                    defaultNonActiveHighlightForeColor = Color.FromArgb(color.A, color.R, color.G, color.B);
                }
                return defaultNonActiveHighlightForeColor;
            }
            private set
            {
                defaultNonActiveHighlightForeColor = value;
            }
        }

        // ドロップ位置インジケータの色
        public static Color DefaultDropTargetLineColor
        {
            // An Empty value, whether from the start, from the setter or from SetColor, turns back
            // into red on the next read.
            get
            {
                if (defaultDropTargetLineColor.IsEmpty)
                {
                    defaultDropTargetLineColor = Color.Red;
                }
                return defaultDropTargetLineColor;
            }
            set { defaultDropTargetLineColor = value; }
        }

        /// <summary>
        /// 通知する ControlUtilsのハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public delegate void ControlUtilsOperationEventHandler(object sender,
            ControlUtilsOperationEventHandlerEventArgs e);
        /// <summary>
        /// Process-wide notification raised through CallOperation; handlers stay attached until
        /// they remove themselves.
        /// </summary>
        public static event ControlUtilsOperationEventHandler Operation;

        /// <summary>ControlUtils.OperationEvent通知用イベント
        /// </summary>
        internal static void CallOperation(object inSender, EventArgs e, OperationType inOperation,string inTag=null)
        {
            // Does nothing when nobody subscribes; the Control field of the args is null whenever
            // the sender is not a Control.
            Operation?.Invoke(inSender,
                new ControlUtilsOperationEventHandlerEventArgs(inSender as Control, e, inOperation, inTag));
        }

        /// <summary> ControlUtils.OperationType 用Enum
        /// </summary>
        public enum OperationType
        {
            Enter,
            Leave,
            KeyDown,
            KeyUp,
            KeyPress,
            MouseEnter,
            MouseLeave,
            MouseDown,
            MouseUp,
            MouseClick,
            MouseDoubleClick,
            MouseWheel,
            MouseMove,
            MouseHover,
            Click,
            DoubleClick,
            Resize,
            DragEnter,
            DragLeave,
            DragOver,
            DragDrop,
            GotFocus,
            LostFocus,
            TextChanged,
        }

        /// <summary>
        /// Immutable carrier for one notification: the control, the original event args, the
        /// operation kind and the optional tag string, exposed as object.
        /// </summary>
        public class ControlUtilsOperationEventHandlerEventArgs : EventArgs
        {
            public readonly Control Control;
            public readonly EventArgs EventArgs;
            public readonly OperationType Operation;
            public readonly object Tag;

            public ControlUtilsOperationEventHandlerEventArgs(Control inControl, EventArgs inEventArgs,
                OperationType inOperation, string inTag)
            {
                this.Control = inControl;
                this.EventArgs = inEventArgs;
                this.Operation = inOperation;
                this.Tag = inTag;
            }
        }

        /// <summary>
        /// 色を設定します。
        /// </summary>
        /// <param name="inForeColor">表示クラスの前景色</param>
        /// <param name="inHoverColor">表示クラスの前景色（マウスホバー時）</param>
        /// <param name="inDisableForeColor">表示クラスの前景色（Disable時）</param>
        /// <param name="inBackColor">表示クラスの背景色</param>
        public static void SetColor(Color inForeColor, Color inHoverColor, Color inDisableForeColor, Color inBackColor,
            Color inDefaultHighlightBackColor, Color inDefaultHighlightForeColor,
            Color inNonActiveHighlightBackColor, Color inNonActiveHighlightForeColor, Color inDefaultDropTargetLineColor,
            Color inGroupBackColor, Color inGroupForeColor,Color inCaptionImageTextColor)
        {
            // Writes the backing fields directly and bypasses the lazy getters, so an Empty
            // argument sends the matching getter back to its system or red default. Buttons use
            // the new colors at their next paint, while controls already themed keep their old
            // BackColor and ForeColor until SetThemeColor runs on them again.
            FORE_COLOR = inForeColor;
            HOVER_COLOR = inHoverColor;
            DISABLED_COLOR = inDisableForeColor;
            DefaultBackColor = inBackColor;

            defaultHighlightBackColor = inDefaultHighlightBackColor;
            defaultHighlightForeColor = inDefaultHighlightForeColor;
            defaultNonActiveHighlightBackColor = inNonActiveHighlightBackColor;
            defaultNonActiveHighlightForeColor = inNonActiveHighlightForeColor;
            defaultDropTargetLineColor = inDefaultDropTargetLineColor;

            DefaultGroupBackColor = inGroupBackColor;
            DefaultGroupForeColor = inGroupForeColor;
            CaptionImageTextColor = inCaptionImageTextColor;
        }

        /// <summary>
        /// The four plain bitmaps are reloaded from resources before tinting, so repeated calls
        /// never compound on them; white counts as no tint. The N bitmaps are not reloaded here:
        /// each call multiplies whatever they currently hold, so calling SetNewButtonImage first
        /// gives them a fresh base.
        /// </summary>
        public static void MultiplyColorButton(Color inColor)
        {
            CHECKED_BG = Properties.Resources.button_checked24;
            NORMAL_BG = Properties.Resources.button_normal24;
            HOVER_BG = Properties.Resources.button_hover24;
            PRESSED_BG = Properties.Resources.button_pressed24;

            if (inColor != Color.White)
            {
                CHECKED_BG = HsvColor.MultiplyColor(CHECKED_BG, inColor);
                NORMAL_BG = HsvColor.MultiplyColor(NORMAL_BG, inColor);
                HOVER_BG = HsvColor.MultiplyColor(HOVER_BG, inColor);
                PRESSED_BG = HsvColor.MultiplyColor(PRESSED_BG, inColor);
                if (NCHECKED_BG != null)
                {
                    NCHECKED_BG = HsvColor.MultiplyColor(NCHECKED_BG, inColor);
                }
                if (NNORMAL_BG != null)
                {
                    NNORMAL_BG = HsvColor.MultiplyColor(NNORMAL_BG, inColor);
                }
                if (NHOVER_BG != null)
                {
                    NHOVER_BG = HsvColor.MultiplyColor(NHOVER_BG, inColor);
                }
                if (NPRESSED_BG != null)
                {
                    NPRESSED_BG = HsvColor.MultiplyColor(NPRESSED_BG, inColor);
                }
            }
        }

        /// <summary>
        /// Replaces any earlier N bitmaps, tinted ones included, with fresh resource copies; after
        /// this, GetImageImpl serves them to NSTYLED buttons.
        /// </summary>
        public static void SetNewButtonImage()
        {
            NCHECKED_BG = Properties.Resources.button_nchecked24;
            NNORMAL_BG = Properties.Resources.button_nnormal24;
            NHOVER_BG = Properties.Resources.button_nhover24;
            NPRESSED_BG = Properties.Resources.button_npressed24;
        }
        #region private制御用
        /// <summary>
        /// Visual state of the managed control: the mouse handlers write it and the paint routines
        /// read it. It starts as NORMAL, the first enum value; CHECKED is never set by these
        /// handlers.
        /// </summary>
        internal ControlUtils.State state;
        /// <summary>管理対象のコントロール
        /// </summary>
        private Control target;
        /// <summary>
        /// Returns the image it is given; the matrix-based version is
        /// _CreateMultiplyGrayScaleImage.
        /// </summary>
        public static Image CreateMultiplyGrayScaleImage(Image inImage)
        {
            return inImage;
        }
        /// <summary>
        /// Produces a recolored copy only when theming is on, exactly three multipliers are set and
        /// the image is a Bitmap; in every other case the original image comes back.
        /// </summary>
        public static Image _CreateMultiplyGrayScaleImage(Image inImage)
        {
            if (UseThemeColor)
            {
                if ((MultiplyGrayScale?.Length ?? 0) == 3)
                {
                    {
                        Bitmap OrgBmp = inImage as Bitmap;
                        if (OrgBmp != null)
                        {
                            // Diagonal matrix that scales R, G and B by their multipliers and
                            // keeps alpha. For example, {0.5, 0.5, 0.5} halves every channel, so
                            // 200 becomes 100.
                            ColorMatrix grayMatrix = new ColorMatrix(new float[][]
                            {
                                new float[] {MultiplyGrayScale[0], 0, 0, 0, 0},
                                new float[] {0, MultiplyGrayScale[1], 0, 0, 0},
                                new float[] {0, 0, MultiplyGrayScale[2], 0, 0},
                                new float[] {0, 0, 0, 1, 0},
                                new float[] {0, 0, 0, 0, 0}
                            });
                            return HsvColor.MultiplyColor(OrgBmp, grayMatrix,true);
                        }
                    }
                }
            }
            return inImage;
        }
        #endregion

        #region 表示補助API Management関連
        /// <summary>管理対象と通知対象のハンドラの登録
        /// </summary>
        internal void SetTargetWithoutManagement(Control target)
        {
            // Binds the control for FillBackground and the draw routines without subscribing any
            // handler, so state changes only when code here sets it and no painting happens
            // automatically.
            this.target = target;
        }

        /// <summary>管理対象と通知対象のハンドラの登録
        /// </summary>
        internal void Management(Control target)
        {
            // Subscribes the instance handlers with no matching unsubscribe; calling this twice on
            // one control attaches every handler twice. The control's events then keep this
            // instance reachable.
            this.target = target;
            target.MouseEnter += Target_MouseEnter;
            target.MouseDown += Target_MouseDown;
            target.MouseUp += Target_MouseUp;
            target.MouseLeave += Target_MouseLeave;
            target.Paint += Target_Paint;
        }

        /// <summary>背景色の塗り潰し
        /// </summary>
        /// <param name="g"></param>
        internal void FillBackground(Graphics g)
        {
            // With no bound control, nothing is painted.
            if (target == null)
            {
                return;
            }
            // The walk starts at the parent, so the target's own BackColor is ignored, and it
            // climbs while colors are Transparent. Example: a button on a transparent panel on a
            // form colored Control fills with Control.
            Control ctrl = target.Parent;
            Color color = ctrl.BackColor;

            for (; ctrl != null && color == Color.Transparent;
                ctrl = ctrl.Parent, color = ctrl.BackColor)
            {
            }

            using (SolidBrush brush = new SolidBrush(color))
            {
                // Fills the whole current clip region, not just the control's client area.
                g.FillRectangle(brush, g.ClipBounds);
            }
        }

        /// <summary>
        /// Same ancestor-color search as the single-argument overload, but fills only the given
        /// rectangle.
        /// </summary>
        internal void FillBackground(Graphics g, Rectangle clipRectangle)
        {
            if (target == null)
            {
                return;
            }

            // Starts at the parent and climbs until it finds a BackColor that is not Transparent.
            Control ctrl = target.Parent;
            Color color = ctrl.BackColor;

            for (; ctrl != null && color == Color.Transparent;
                ctrl = ctrl.Parent, color = ctrl.BackColor)
            {
            }

            using (SolidBrush brush = new SolidBrush(color))
            {
                g.FillRectangle(brush, clipRectangle);
            }
        }

        /// <summary>色をImageAttributesへ反映
        /// </summary>
        public static ImageAttributes applyOverrideColor(Color color)
        {
            // Scales each channel by the matching component of the color divided by 255.
            // Color.Gray (128,128,128) gives about 0.502, roughly halving brightness, and an alpha
            // of 255 keeps opacity at 1. The caller owns the returned ImageAttributes.
            ColorMatrix cm = new ColorMatrix();
            cm.Matrix00 = color.R / 255f;
            cm.Matrix11 = color.G / 255f;
            cm.Matrix22 = color.B / 255f;
            cm.Matrix33 = color.A / 255f;
            cm.Matrix44 = 1.0f;

            ImageAttributes ia = new ImageAttributes();
            ia.SetColorMatrix(cm);
            return ia;
        }

        /// <summary>Disabled色をImageAttributesへ反映
        /// </summary>
        public static ImageAttributes applyDisabledColor(float disabledAlpha)
        {
            // Keeps RGB and multiplies alpha only; DISABLED_ALPHA 0.25 draws the image at a
            // quarter of its opacity.
            ColorMatrix cm = new ColorMatrix();
            cm.Matrix00 = cm.Matrix11 = cm.Matrix22 = cm.Matrix44 = 1.0f;
            cm.Matrix33 = disabledAlpha;

            ImageAttributes ia = new ImageAttributes();
            ia.SetColorMatrix(cm);
            return ia;
        }

        /// <summary>状態に対応した背景画像の取得
        /// </summary>
        internal static System.Drawing.Image GetImageImpl(ControlUtils.State state,ControlUtils.OwnerDrawType drawType)
        {
            // NSTYLED prefers the N bitmap for the state when one is loaded, and every other draw
            // type always gets the plain bitmap. A state outside the four cases returns null. The
            // results are shared static bitmaps, so callers must not dispose them.
            switch (state)
            {
                case State.NORMAL:
                    if (drawType == OwnerDrawType.NSTYLED)
                    {
                        if (NNORMAL_BG != null)
                        {
                            return NNORMAL_BG;
                        }
                    }
                    return NORMAL_BG;

                case State.CHECKED:
                    if (drawType == OwnerDrawType.NSTYLED)
                    {
                        if (NCHECKED_BG != null)
                        {
                            return NCHECKED_BG;
                        }
                    }
                    return CHECKED_BG;

                case State.HOVER:
                    if (drawType == OwnerDrawType.NSTYLED)
                    {
                        if (NHOVER_BG != null)
                        {
                            return NHOVER_BG;
                        }
                    }
                    return HOVER_BG;

                case State.MOUSEDOWN:
                    if (drawType == OwnerDrawType.NSTYLED)
                    {
                        if (NPRESSED_BG != null)
                        {
                            return NPRESSED_BG;
                        }
                    }
                    return PRESSED_BG;

                default:
                    return null;
            }
        }
        #endregion

        #region 表示補助API
        /// <summary>
        /// Slices bg into three columns: the left and right columns are BORDER_SIZE wide and copied
        /// unscaled, and the middle is stretched. The height stays at bg.Height, centered within
        /// rect.Height.
        /// </summary>
        internal void DrawH3Patch(Graphics g, Rectangle rect, Image bg, int BORDER_SIZE)
        {
            // ポタンの描画
            for (int horizontal = 0; horizontal < 3; horizontal++)
            {
                Rectangle trg = rect;
                trg.Height = bg.Height;
                // The center comes from rect.Height alone, not rect.Y. Example: a rect 40 high and
                // a bg 24 high give Y = 8.
                trg.Y = (rect.Height - bg.Height) / 2;
                Rectangle src = new Rectangle(0, 0, bg.Width, bg.Height);
                switch (horizontal)
                {
                    // Example with rect width 100, BORDER_SIZE 6 and a bg 24 wide: left target
                    // 0..6 from source 0..6, middle target X 6 width 88 from source X 6 width 12,
                    // right target X 94 width 6 from source X 18 width 6.
                    case 0:

                        trg.Width = BORDER_SIZE;
                        src.Width = BORDER_SIZE;
                        break;
                    case 1:
                        trg.X += BORDER_SIZE;
                        trg.Width -= BORDER_SIZE * 2;
                        src.X += BORDER_SIZE;
                        src.Width -= BORDER_SIZE * 2;
                        break;
                    case 2:
                        // trg is rebuilt from rect on every pass, so trg.Width here still equals
                        // rect.Width.
                        trg.X += trg.Width - BORDER_SIZE;
                        trg.Width = BORDER_SIZE;
                        src.X += src.Width - BORDER_SIZE;
                        src.Width = BORDER_SIZE;
                        break;
                }
                g.DrawImage(bg, trg, src, GraphicsUnit.Pixel);
            }
        }

        /// <summary>指定したコントロールへSBButtonの表示の表示
        /// </summary>
        public static void Draw9Patch(Graphics g, Rectangle rect, Image bg, int BORDER_SIZE,ImageAttributes inBackImageAttributes = null)
        {
            // ポタンの描画
            for (int cell = 0; cell < 9; cell++)
            {
                // Walks a 3x3 grid in which cell % 3 picks the column and cell / 3 the row.
                // Corners are copied unscaled, edges stretch in one direction and the center
                // stretches in both. Example: rect 100x30 with border 6 gives columns 0..6, 6..94,
                // 94..100 and rows 0..6, 6..24, 24..30.
                Rectangle trg = rect;
                Rectangle src = new Rectangle(0, 0, bg.Width, bg.Height);
                switch (cell % 3) // 横方向
                {
                    case 0:

                        trg.Width = BORDER_SIZE;
                        src.Width = BORDER_SIZE;
                        break;
                    case 1:
                        trg.X += BORDER_SIZE;
                        trg.Width -= BORDER_SIZE * 2;
                        src.X += BORDER_SIZE;
                        src.Width -= BORDER_SIZE * 2;
                        break;
                    case 2:
                        trg.X += trg.Width - BORDER_SIZE;
                        trg.Width = BORDER_SIZE;
                        src.X += src.Width - BORDER_SIZE;
                        src.Width = BORDER_SIZE;
                        break;
                }

                switch (cell / 3) // 縦方向
                {
                    case 0:
                        trg.Height = BORDER_SIZE;
                        src.Height = BORDER_SIZE;
                        break;
                    case 1:
                        trg.Y += BORDER_SIZE;
                        trg.Height -= BORDER_SIZE * 2;
                        src.Y += BORDER_SIZE;
                        src.Height -= BORDER_SIZE * 2;
                        break;
                    case 2:
                        trg.Y += trg.Height - BORDER_SIZE;
                        trg.Height = BORDER_SIZE;
                        src.Y += src.Height - BORDER_SIZE;
                        src.Height = BORDER_SIZE;
                        break;
                }
                // With no attributes, the plain rectangle overload is used; otherwise the overload
                // that takes source coordinates applies the color matrix to every cell.
                if (inBackImageAttributes == null)
                {
                    g.DrawImage(bg, trg, src, GraphicsUnit.Pixel);
                }
                else
                {
                    g.DrawImage(bg, trg, src.Left, src.Top, src.Width, src.Height, GraphicsUnit.Pixel, inBackImageAttributes);

                }
            }
        }

        /// <summary>管理対象からマウスが離れた時に呼び出されるハンドラ
        /// </summary>
        private void Target_MouseLeave(object sender, EventArgs e)
        {
            // Any exit returns to NORMAL, even while a button is still held.
            state = State.NORMAL;
        }

        /// <summary>管理対象でマウスボタンが離された時に呼び出されるハンドラ
        /// </summary>
        private void Target_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing the button returns to NORMAL, not HOVER, even while the pointer is still
            // over the control.
            state = State.NORMAL;
        }

        /// <summary>管理対象でマウスボタンが押された時に呼び出されるハンドラ
        /// </summary>
        private void Target_MouseDown(object sender, MouseEventArgs e)
        {
            // Any mouse button sets MOUSEDOWN; the button pressed is not checked.
            state = State.MOUSEDOWN;
        }

        /// <summary>管理対象にマウスが入った時に呼び出されるハンドラ
        /// </summary>
        private void Target_MouseEnter(object sender, EventArgs e)
        {
            state = State.HOVER;
            // Only this handler asks for a repaint; the other mouse handlers change state without
            // invalidating the control.
            target.Invalidate();
        }

        /// <summary>POS用のTHEME色を自動で設定します。設定不要なコントロールはTagにUnUseを設定しておく必要があります。
        /// </summary>
        public static void SetThemeColor(Control inControl, bool inSetBackColorForce = false)
        {
            // With theming off, the control is left exactly as it is.
            if (UseThemeColor == false)
            {
                return;
            }
            // Only the UnUse tag opts a control out here; Use, DEFAULT and any other Tag value all
            // proceed.
            if (inControl.Tag is ControlUtils.UseThemeColorTag)
            {
                ControlUtils.UseThemeColorTag tag =(ControlUtils.UseThemeColorTag)inControl.Tag;
                if (tag == UseThemeColorTag.UnUse)
                {
                    return;
                }
            }
            if (inControl is SplitContainer)
            {
                // A SplitContainer gets the splitter color in place of the regular background.
                inControl.BackColor = UseThemeColor ? SplitterColor : SystemColors.Control;
            }
            else if ((inControl.BackColor.A == 255 || inSetBackColorForce) && !(inControl is SBCaptionBar))
            {
                // Only an opaque BackColor (alpha 255) is replaced unless the caller forces it, so
                // transparent or semi-transparent backgrounds survive; SBCaptionBar never has its
                // background replaced, but like every other control that gets this far its
                // ForeColor is still set.
                inControl.BackColor = UseThemeColor ? DefaultBackColor : SystemColors.Control;
            }
            inControl.ForeColor = UseThemeColor ? DefaultForeColor : SystemColors.ControlText;
        }

        /// <summary>
        /// Themes each TabPage itself, not the controls inside the pages.
        /// </summary>
        public static void SetThemeColor(TabControl inTabControl, bool inSetBackColorForce = false)
        {
            foreach (TabPage page in inTabControl.TabPages)
            {
                SetThemeColor(page, inSetBackColorForce);
            }
        }
        /// <summary>
        /// Recurses depth-first over the whole subtree. An UnUse tag skips only that control,
        /// because its children are still visited through control.Controls.
        /// </summary>
        public static void SetThemeColor(Control.ControlCollection inControls, bool inSetBackColorForce = false)
        {
            foreach (Control control in inControls)
            {
                SetThemeColor(control, inSetBackColorForce);
                SetThemeColor(control.Controls, inSetBackColorForce);
            }
        }
        /// <summary>OwnerDraw種別 ButtonOwnerDrawType用Enum
        /// </summary>
        public enum OwnerDrawType
        {
            /// <summary>
            /// Target_Paint sends DISABLED to drawNormalButton, ROUNDED and NSTYLED to
            /// drawRoundedButton and FILL_BY_IMAGE to drawFillImage; the other values paint nothing
            /// from this class.
            /// </summary>
            DISABLED,
            ROUNDED,
            FILL_BY_IMAGE,
            ROUNDED_LEFT,
            ROUNDED_RIGHT,
            NSTYLED,
            NONE
        }
        /// <summary>UseThemeColor用Enum
        /// </summary>
        public enum UseThemeColorTag
        {
            /// <summary>
            /// The two readers differ: SetThemeColor skips only UnUse, while SetColorTable skips
            /// any tagged control whose tag is not Use, DEFAULT included; untagged controls pass
            /// both.
            /// </summary>
            Use,
            UnUse,
            DEFAULT
        }

        public enum State
        {
            /// <summary>
            /// NORMAL is the default value of a fresh State field.
            /// </summary>
            NORMAL,
            HOVER,
            MOUSEDOWN,
            CHECKED
        };

        /// <summary>
        /// Width in pixels of the border slices for 9-patch and 3-patch drawing; a background must
        /// be larger than 12 px in a sliced dimension for its middle slice to have any size.
        /// </summary>
        internal const int BORDER_SIZE = 6;
        /// <summary>
        /// Alpha factor for disabled icons and for the non-normal, non-checked states of
        /// drawFillImage.
        /// </summary>
        internal const float DISABLED_ALPHA = 0.25f;

        /// <summary>管理対象が再描画される時に呼び出されるハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Target_Paint(object sender, PaintEventArgs e)
        {
            // If the target is not an ISBButton, bt is null and this handler draws nothing.
            OwnerDrawType? bt = (target as ISBButton)?.CustomDrawType;

            if (bt != null)
            {
                switch (bt)
                {
                    case ControlUtils.OwnerDrawType.DISABLED:
                        drawNormalButton(e);
                        break;
                    case ControlUtils.OwnerDrawType.ROUNDED:
                    case ControlUtils.OwnerDrawType.NSTYLED:
                        drawRoundedButton(e);
                        break;
                    case ControlUtils.OwnerDrawType.FILL_BY_IMAGE:
                        drawFillImage(e);

                        break;
                }
            }
        }
        private void drawNormalButton(PaintEventArgs e)
        {
            // Order matters: fill the ancestor color, lay the state background over it, then the
            // icon and then the text on top.
            ISBButton btn = target as ISBButton;
            Graphics g = e.Graphics;
            FillBackground(g);

            Image bg = GetImageImpl(state,btn.CustomDrawType);
            Rectangle rect = target.ClientRectangle;

            Draw9Patch(g, rect, bg, ControlUtils.BORDER_SIZE);
            Point pt = rect.Location;
            if (btn?.Image != null)
            {
                Image img = btn.Image;
                if (btn.UseThemeImage)
                {
                // The theme image is created once and cached through SetThemeImage; later paints
                // reuse it until the button clears it.
                if (btn.GetThemeImage() == null)
                        btn.SetThemeImage(_CreateMultiplyGrayScaleImage(btn.Image));

                    img = btn.GetThemeImage();
                }
                // Placement uses the original image's size even when the theme image is drawn.
                // Example: client 100x30 with a 16x16 icon gives diff height 14, so the icon sits
                // at (4,7) and the text starts at 4 + 16 + 2 = 22.
                Size diff = rect.Size - btn.Image.Size;
                pt.X += 4;
                pt.Y +=  diff.Height / 2;
                if (target.Enabled == false)
                {
                    ImageAttributes ia = applyDisabledColor(ControlUtils.DISABLED_ALPHA);
                    g.DrawImage(img, new Rectangle(pt, btn.Image.Size), 0, 0, btn.Image.Width, btn.Image.Height,
                        GraphicsUnit.Pixel, ia);
                }
                else
                {
                    g.DrawImage(img, new Rectangle(pt, btn.Image.Size));
                }
                pt.X += btn.Image.Width+2;
            }
            rect = target.ClientRectangle;
            // Only X moves and the width stays the full client width. With no icon, the text
            // starts 4 px in.
            rect.X = pt.X + ((btn?.Image == null) ? 4 : 0);
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Center;
                format.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
                // MiddleLeft keeps the defaults Near and Center. A null btn yields a null
                // ExTextAlign, which matches no case, so the defaults also remain.
                if (btn?.ExTextAlign != ContentAlignment.MiddleLeft)
                {

                    switch (btn?.ExTextAlign)
                    {
                        case ContentAlignment.TopCenter:
                        case ContentAlignment.MiddleCenter:
                        case ContentAlignment.BottomCenter:
                            format.Alignment = StringAlignment.Center;
                            break;
                        case ContentAlignment.TopRight:
                        case ContentAlignment.MiddleRight:
                        case ContentAlignment.BottomRight:
                            format.Alignment = StringAlignment.Far;
                            break;
                    }
                    switch (btn?.ExTextAlign)
                    {
                        case ContentAlignment.TopLeft:
                        case ContentAlignment.TopCenter:
                        case ContentAlignment.TopRight:
                            format.LineAlignment = StringAlignment.Near;
                            break;
                        case ContentAlignment.BottomLeft:
                        case ContentAlignment.BottomCenter:
                        case ContentAlignment.BottomRight:
                            format.LineAlignment = StringAlignment.Far;
                            break;
                    }
                }

                // Uses the shared FORE_COLOR rather than the control's ForeColor, unlike
                // drawRoundedButton; disabled wins over hover.
                Color color = ControlUtils.FORE_COLOR;
                if (target.Enabled == false)
                {
                    color = ControlUtils.DISABLED_COLOR;
                }
                else if (this.state == State.HOVER)
                {
                    color = ControlUtils.HOVER_COLOR;
                }
                
                
                {
                    using (SolidBrush brush = new SolidBrush(color))
                    {
                        g.DrawString(target.Text, target.Font, brush, rect, format);
                    }
                }
            }
        }

        /// <summary>通常状態のボタンの表示
        /// </summary>
        private void drawRoundedButton(PaintEventArgs e)
        {
            // Same layering as drawNormalButton, but inside the padded rectangle, with an optional
            // checked overlay and scalable icon sizing.
            ISBButton btn = target as ISBButton;
            Graphics g = e.Graphics;
            FillBackground(g);

            Image bg = GetImageImpl(state,btn.CustomDrawType);

            // Padding shifts the origin by Left/Top and shrinks the size by the padding on each
            // side. Example: 100x30 with padding 2 on all sides gives (2,2) 96x26.
            Rectangle rect = new Rectangle(0, 0, target.Width, target.Height);
            rect.X += target.Padding.Left;
            rect.Y += target.Padding.Top;
            rect.Width -= target.Padding.Left + target.Padding.Right;
            rect.Height -= target.Padding.Top + target.Padding.Bottom;

            Draw9Patch(g, rect, bg, ControlUtils.BORDER_SIZE);
            // 選択時の表示。partsがToggleButtonならチェック状態も描く
            if (btn != null && btn.Checked)
            {
                // A checked toggle gets the CHECKED bitmap drawn over the current state's
                // background instead of replacing it.
                Draw9Patch(g, rect, GetImageImpl(State.CHECKED,btn.CustomDrawType), ControlUtils.BORDER_SIZE);
            }

            Rectangle iconRect = rect;
            // SizeToFit makes a square icon as tall as the measured text, or rect height - 4 when
            // there is no text. Example: a padded height of 26 with no text gives 22x22, and text
            // measuring 15 high gives 15x15.
            if (btn != null && btn.ImageScaling == ToolStripItemImageScaling.SizeToFit)
            {
                int sqSize = rect.Height - 4; // 仮にボタンの領域±２ずつを内側に
                if (string.IsNullOrEmpty(target.Text) == false)
                {
                    SizeF strSize = g.MeasureString(target.Text, target.Font);
                    sqSize = (int)strSize.Height;
                }
                iconRect.Width = iconRect.Height = sqSize;
            }
            else if (btn?.Image == null)
                iconRect.Size = Size.Empty;
            else
                iconRect.Size = btn.Image.Size;

            // アイコンの描画
            if (btn?.Image != null)
            {
                Image img = btn.Image;
                if (btn.UseThemeImage)
                {
                    if (btn.GetThemeImage() == null)
                        btn.SetThemeImage(_CreateMultiplyGrayScaleImage(btn.Image));

                    img = btn.GetThemeImage();
                }
                // Centers the icon vertically in the padded rect and insets it 4 px. Example: rect
                // Y 2, height 26 and icon 22 give Y = 2 + 2 = 4 and X = 2 + 4 = 6.
                Size diff = rect.Size - iconRect.Size;
                iconRect.X += 4;
                iconRect.Y += diff.Height / 2;
                if (target.Enabled == false)
                {
                    // The source rectangle is always the original image's full size, even when the
                    // icon is scaled or a theme image is drawn.
                    ImageAttributes ia = applyDisabledColor(ControlUtils.DISABLED_ALPHA);
                    g.DrawImage(img, iconRect, 0, 0, btn.Image.Width, btn.Image.Height, GraphicsUnit.Pixel, ia);
                }
                else
                {
                    g.DrawImage(img, iconRect);
                }
            }
            // テキストの表示
            iconRect.X += (iconRect.Width + 2) ;
            // The text rectangle goes back to the full control bounds with padding ignored; only
            // its X comes from the icon. Example with padding 2: with no icon, X = 2 + 0 + 2 + 4 =
            // 8; with an unscaled 16 px icon, X = 6 + 16 + 2 = 24.
            rect = new Rectangle(0, 0, target.Width, target.Height);
            Size sz=rect.Size;
            if (btn?.Image != null)
            {
                sz -= btn.Image.Size;
            }

            rect.X = iconRect.X + ((btn?.Image == null) ? 4 : 0);
            using (StringFormat format = new StringFormat())
            {
                format.Alignment = StringAlignment.Near;
                format.LineAlignment = StringAlignment.Center;
                format.HotkeyPrefix=System.Drawing.Text.HotkeyPrefix.Show;

                // The same alignment mapping as drawNormalButton: MiddleLeft, or a null
                // ExTextAlign, keeps Near horizontally and Center vertically.
                if (btn?.ExTextAlign != ContentAlignment.MiddleLeft)
                {
                    switch (btn?.ExTextAlign)
                    {
                        case ContentAlignment.TopCenter:
                        case ContentAlignment.MiddleCenter:
                        case ContentAlignment.BottomCenter:
                            format.Alignment = StringAlignment.Center;
                            break;
                        case ContentAlignment.TopRight:
                        case ContentAlignment.MiddleRight:
                        case ContentAlignment.BottomRight:
                            format.Alignment = StringAlignment.Far;
                            break;
                    }
                    switch (btn?.ExTextAlign)
                    {
                        case ContentAlignment.TopLeft:
                        case ContentAlignment.TopCenter:
                        case ContentAlignment.TopRight:
                            format.LineAlignment = StringAlignment.Near;
                            break;
                        case ContentAlignment.BottomLeft:
                        case ContentAlignment.BottomCenter:
                        case ContentAlignment.BottomRight:
                            format.LineAlignment = StringAlignment.Far;
                            break;
                    }
                }

                // Starts from the control's own ForeColor, which SetThemeColor may have set;
                // disabled and hover then override it in that order.
                Color color = target.ForeColor;
                if (target.Enabled == false)
                {
                    color = ControlUtils.DISABLED_COLOR;
                }
                else if (this.state == State.HOVER)
                {
                    color = ControlUtils.HOVER_COLOR;
                }
                using (SolidBrush brush = new SolidBrush(color))
                {
                    g.DrawString(target.Text, target.Font, brush, rect, format);
                }
            }
        }

        /// <summary> 画像塗りつぶしの表示
        /// </summary>
        private void drawFillImage(PaintEventArgs e)
        {
            // Stretches the button image over the whole control with no 9-patch, and draws nothing
            // beyond the background when there is no image.
            ISBButton btn = target as ISBButton;
            Graphics g = e.Graphics;
            FillBackground(g);

            if (btn?.Image == null)
            {
                return;
            }

            // NORMAL draws the image unchanged; the Enabled flag is not consulted anywhere in this
            // routine.
            if (state == State.NORMAL)
            {
                g.DrawImage(btn.Image, new Rectangle(0, 0, target.Width, target.Height));
                return;
            }

            // CHECKED draws the image through Color.Gray, roughly halving each channel.
            if (state == State.CHECKED)
            {
                ImageAttributes ia = applyOverrideColor(Color.Gray);
                g.DrawImage(btn.Image, new Rectangle(0, 0, target.Width, target.Height), 0, 0, btn.Image.Width,
                    btn.Image.Height, GraphicsUnit.Pixel, ia);
                return;
            }

            // The remaining states, HOVER and MOUSEDOWN, both draw at a quarter of the image's
            // alpha.
            ImageAttributes ia2 = applyDisabledColor(ControlUtils.DISABLED_ALPHA);
            g.DrawImage(btn.Image, new Rectangle(0, 0, target.Width, target.Height), 0, 0, btn.Image.Width,
                btn.Image.Height, GraphicsUnit.Pixel, ia2);
        }

        #endregion

        #region 表示コードで使われるAPI
        /// <summary>
        /// Shifts rect by the free space in diff according to the alignment. TopLeft and any
        /// unlisted value leave it unchanged. Example: diff (20,10) with MiddleCenter adds (10,5);
        /// an odd diff truncates, so 15/2 = 7.
        /// </summary>
        internal static void AdjustAlignment(ContentAlignment align, ref Rectangle rect, Size diff)
        {
            switch (align)
            {
                case ContentAlignment.TopCenter:
                    rect.X += (diff.Width / 2);
                    break;
                case ContentAlignment.TopRight:
                    rect.X += diff.Width;
                    break;
                case ContentAlignment.MiddleLeft:
                    rect.Y += (diff.Height / 2);
                    break;
                case ContentAlignment.MiddleCenter:
                    rect.X += (diff.Width / 2);
                    rect.Y += (diff.Height / 2);
                    break;
                case ContentAlignment.MiddleRight:
                    rect.X += diff.Width;
                    rect.Y += (diff.Height / 2);
                    break;
                case ContentAlignment.BottomLeft:
                    rect.Y += diff.Height;
                    break;
                case ContentAlignment.BottomCenter:
                    rect.X += (diff.Width / 2);
                    rect.Y += diff.Height;
                    break;
                case ContentAlignment.BottomRight:
                    rect.X += diff.Width;
                    rect.Y += diff.Height;
                    break;
            }
        }
        #endregion

        #region UTILITY
        public static Control GetAcitveControl(Form inForm)
        {
            // A form with no ActiveControl yields null, because the overload returns whatever it
            // is given when that is not a container.
            return GetAcitveControl(inForm.ActiveControl);
        }
        public static Control GetAcitveControl(Control inControl)
        {
            // Follows the ActiveControl chain down through nested containers and returns the
            // innermost control, stopping at the first non-container or at a container with
            // nothing active.
            ContainerControl ctrl = inControl as ContainerControl;

            if (ctrl == null || ctrl.ActiveControl == null)
            {
                return inControl;
            }
            return GetAcitveControl(ctrl.ActiveControl);
        }

        public static List<Control> GetAllControlList(Control.ControlCollection inControlCollection)
        {
            // Pre-order flattening, so each parent comes before its descendants. Example: a panel
            // holding two buttons gives [panel, button1, button2]. An empty collection gives an
            // empty list.
            List<Control> controls = new List<Control>();
            foreach (Control control in inControlCollection)
            {
                controls.Add(control);
                controls.AddRange(GetAllControlList(control.Controls));
            }
            return controls;
        }

        public static List<Control> GetAllControlList(Control inControl)
        {
            return GetAllControlList(inControl.Controls);
        }

        /// <summary>Radiobuttonのチェック状態を取得
        /// </summary>
        /// <param name="inControls"></param>
        public static int GetCheckedRadio(Control.ControlCollection inControls)
        {
            // Counts only RadioButtons among the direct children, in collection order, and does
            // not look inside nested containers. No checked radio also returns 0, the same result
            // as the first radio being checked.
            int pos = 0;
            foreach (Control control in inControls)
            {
                RadioButton radio = control as RadioButton;
                if (radio != null)
                {
                    if (radio.Checked)
                    {
                        return pos;
                    }
                    pos++;
                }
            }
            return 0;
        }

        /// <summary>Radiobuttonのチェック状態を設定
        /// </summary>
        /// <param name="inControls"></param>
        public static void SetCheckedRadio(Control.ControlCollection inControls, int inIndex)
        {
            // Checks the radio at inIndex in the same counting as GetCheckedRadio; an index out of
            // range changes nothing. Other radios are not unchecked here, so that depends on their
            // own AutoCheck behavior.
            int pos = 0;
            foreach (Control control in inControls)
            {
                RadioButton radio = control as RadioButton;
                if (radio != null)
                {
                    if (inIndex == pos)
                    {
                        radio.Checked = true;
                        return;
                    }
                    pos++;
                }
            }
        }

        public static void SetColorTable(Control.ControlCollection inControls)
        {
            // Works on the flattened subtree. A control tagged with anything other than Use is
            // skipped, along with its reset, its EndInit and its theming.
            foreach (Control control in GetAllControlList(inControls))
            {
                
                if (control.Tag is ControlUtils.UseThemeColorTag)
                {
                    ControlUtils.UseThemeColorTag tag = (ControlUtils.UseThemeColorTag)control.Tag;
                    if (tag != UseThemeColorTag.Use)
                    {
                        continue;
                    }
                }

                // Grid controls rebuild their own colors before the generic theming is applied.
                if (control is SBDataGridView)
                {
                    ((SBDataGridView)control).ResetColor();
                }

                // EndInit runs on every ISupportInitialize control in the tree, every time this
                // method runs.
                if (control is ISupportInitialize)
                {
                    ((ISupportInitialize)control).EndInit();
                }
                // SetThemeColor still returns early while UseThemeColor is false, but the reset
                // and EndInit above have already run.
                SetThemeColor(control);
                if (control is SplitContainer)
                {
                    // The splitter panels are children of the SplitContainer, so the flattened
                    // list reaches them too; these calls theme them once more.
                    SetThemeColor(((SplitContainer)control).Panel1);
                    SetThemeColor(((SplitContainer)control).Panel2);
                }
           }
        }

        /// <summary> ドロップダウンリストのアイテムの文字数を元に ドロップダウンリストの横幅を変更
        /// ComboBoxDropDownAutoWidth.cs のものを流用
        /// </summary>
        /// <param name="inComboBox"></param>
        /// <param name="inScrollbarVisible">縦スクロールバーを見積もるか</param>
        public static void AdjustDropDownWidth( ComboBox inComboBox, bool inScrollbarVisible = false )
        {
            // Widens the drop-down to fit the widest item but never narrows it, capped at the
            // working area of the screen that shows the combo.
            using( Graphics g = inComboBox.CreateGraphics() )
            {
                Rectangle screenBounds = Screen.GetWorkingArea( ( Control )inComboBox );

                float maxItemWidth = 0;

                int dw;

                foreach ( object item in inComboBox.Items )
                {
                    // Each item is measured through its ToString with the combo's font; with no
                    // items the width stays 0, and the existing DropDownWidth is kept.
                    maxItemWidth = Math.Max( maxItemWidth, g.MeasureString( item.ToString(), inComboBox.Font ).Width );
                }

                if ( inScrollbarVisible )
                {
                    maxItemWidth += SystemInformation.VerticalScrollBarWidth;
                }

                // decimal.Round uses round-half-to-even. Example: 180.5 becomes 180, and 197.5,
                // from 180.5 plus a 17 px scrollbar, becomes 198.
                dw = ( int )decimal.Round( ( decimal )maxItemWidth, 0 );
                dw = Math.Min( dw, screenBounds.Width );

                inComboBox.DropDownWidth = Math.Max( dw, inComboBox.DropDownWidth );
            }
        }
        #region ScrollBarの設定
        /// <summary>Autoscroll + FillScroll した場合に、AnchorTopとAnchorLeftの制約をはずした時に
        /// スクロールバーの扱いに反映させる
        /// </summary>
        /// <param name="inControl"></param>
        public static void SetUseBothFillAndScroll(Control inControl)
        {
            // Does nothing without a parent. Each call adds another SizeChanged subscription to
            // that parent, since nothing is removed here.
            if (inControl?.Parent != null)
            {
                if (inControl.Controls.Count > 0)
                {
                    // A zero minimum width or height means it has not been measured yet; a control
                    // with both dimensions set skips the measuring.
                    Size minimumSize = inControl.MinimumSize;
                    if (minimumSize.Width == 0 || minimumSize.Height == 0)
                    {
                        // While AutoSize is on, setting a dimension to 0 lets the layout push it
                        // back up to the size the children need, and that size is read back as the
                        // minimum.
                        inControl.AutoSize = true;
                        if (minimumSize.Width == 0)
                        {
                            inControl.Width = 0;
                            minimumSize.Width = inControl.Width;
                        }
                        if (minimumSize.Height == 0)
                        {
                            inControl.Height = 0;
                            minimumSize.Height = inControl.Height;
                        }
                        // The measured or existing minimum width and the current height are written
                        // back.
                        inControl.MinimumSize = new Size(minimumSize.Width, inControl.Height);
                        // AutoSize is turned off again so Parent_SizeChanged can set Width and
                        // Height freely.
                        inControl.AutoSize = false;
                    }

                }
                // From here on, every resize of the parent re-fits this control through
                // Parent_SizeChanged.
                inControl.Parent.SizeChanged += Parent_SizeChanged;
            }
        }

        /// <summary>Autoscroll + FillScroll した場合に、AnchorTopとAnchorLeftの制約をはずしたときに
        /// スクロールバーの扱いに反映させる。SetUseBothFillAndScrollから呼ばれるイベントハンドラ
        /// 手動で呼ぶことは想定していない。
        /// </summary>
        private static void Parent_SizeChanged(object sender, EventArgs e)
        {
            // Acts only when the resized parent holds exactly one child and that child is a Panel;
            // other layouts are ignored.
            Control ctrl = sender as Control;
            if (ctrl != null)
            {
                if (ctrl.Controls.Count == 1)
                {
                    Panel panel = ctrl.Controls[0] as Panel;
                    if (panel != null)
                    {
                        // Top|Left is the fallback: along an axis where the panel's minimum does
                        // not fit, the panel keeps its size and the parent scrolls.
                        AnchorStyles anchor = AnchorStyles.Top | AnchorStyles.Left;
                        Size panelSize = panel.MinimumSize;
                        int cw = ctrl.Width;
                        int ch = ctrl.Height;

                        // Space taken by visible scrollbars is removed before comparing. Example:
                        // a parent 400 wide with a 17 px vertical bar leaves 383.
                        if (WindowsAPI.User32.IsVScrollBarVisible(ctrl))
                        {
                            cw -= SystemInformation.VerticalScrollBarWidth;
                        }
                        if (WindowsAPI.User32.IsHScrollBarVisible(ctrl))
                        {
                            ch -= SystemInformation.HorizontalScrollBarHeight;
                        }

                        // Example: with 383 available, a minimum width of 300 stretches the panel
                        // to 383 and adds the Right anchor; a minimum of 500 leaves both its width
                        // and its anchor alone.
                        if (panelSize.Width <= cw)
                        {
                            panel.Width = cw;
                            anchor |= AnchorStyles.Right;
                        }
                        if (panelSize.Height <= ch)
                        {
                            panel.Height = ch;
                            anchor |= AnchorStyles.Bottom;
                        }
                        panel.Anchor = anchor;
                    }
                }
            }
        }
        #endregion

        /// <summary>ダーク色を取得
        /// </summary>
        public static bool IsDarkColor(Color color)
        {
            // RGBの計算式：https://www.w3.org/TR/AERT#color-contrast
            const float THRESHOLD = 0.5f;
            // Weighted brightness of the 0..1 channels; alpha is ignored. Example: (128,128,128)
            // gives about 0.502, which is not dark, while pure blue gives 0.114, which is dark.
            float r = color.R / 255.0f;
            float g = color.G / 255.0f;
            float b = color.B / 255.0f;

            return (r * 0.299f + g * 0.587f + b * 0.114f) < THRESHOLD;
        }

        #endregion
    }



}
