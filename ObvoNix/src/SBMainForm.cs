/*
 * Implements a borderless top-level window that draws its own 33-pixel caption, border and icon,
 * hosts its own minimize, maximize and close buttons, and answers WM_NCHITTEST itself so edges
 * resize and the caption drags. The constructor builds the buttons and two blind panels, while
 * OnShown and OnSizeChanged re-lay the buttons from the right edge. WndProc keeps maximized bounds
 * on the working area and toggles the size grip. Each time the form becomes visible in the normal
 * state, OnVisibleChanged parks it off screen behind a blind panel, and a 10 ms timer moves it
 * back once the first Shown has happened, then raises LocationFixed. For other states,
 * LocationFixed is raised by a 0x0400 message the form posts to itself.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

using ObvoNix.Util;
using ObvoNixLibrary;

namespace ObvoNix {
    public class SBMainForm : SBForm {
        /// <summary>
        /// Chooses what CloseButton_ClickedHandler does: Close goes through the normal closing
        /// path, Hide only hides the form.
        /// </summary>
        public enum CloseButtonOperationType {
            Close,
            Hide
        };

        /// <summary>
        /// When true, resize hit testing and the size grip stay active even with the maximize
        /// button hidden; WndProc and OnPaint both test IsVisibleMaximize || UseResizeForced.
        /// </summary>
        [DefaultValue(false)]
        public bool UseResizeForced {
            get;
            set;
        }

        /// <summary>
        /// Backing field read directly by the constructor and fixButtonsLocation; through WndProc
        /// and OnPaint it also turns edge resizing and the grip on or off.
        /// </summary>
        public bool isVisibleMaximize = true;
        [DefaultValue(true)]
        public bool IsVisibleMaximize {
            get => isVisibleMaximize;
            set {
                isVisibleMaximize = value;
                // The null check lets the value be stored when no maximize button exists; the
                // constructor copies the field into the new button.
                if (maximizeButton != null) {
                    maximizeButton.Visible = value;
                }
            }
        }
        /// <summary>
        /// Reads the button's Visible, which the ShowInTaskbar setter drives.
        /// </summary>
        protected bool IsVisibleMinimize {
            get => minimizeButton.Visible;
        }

        [DefaultValue(CloseButtonOperationType.Close)]
        public CloseButtonOperationType CloseButtonOperation {
            get;
            set;
        }
        
        /// <summary>
        /// WM_POPUPSYSTEMMENU shows the system menu at the point packed in lParam; WM_NCLBUTTONDOWN
        /// with HT_CAPTION starts a caption drag.
        /// </summary>
        private const int WM_POPUPSYSTEMMENU = 0x313;
        private const int WM_NCLBUTTONDOWN = 0x00A1;
        private const int HT_CAPTION = 0x0002;

        /// <summary>
        /// The constructor raises MinimumSize to at least 96 by 34 pixels.
        /// </summary>
        private const int MIN_WIDTH = 0x60;
        private const int MIN_HEIGHT = 0x22;

        private Color captionBackColor = SystemColors.Window;
        protected Color CaptionBackColor {
            get => captionBackColor;
            set {
                // The chained assignment gives the three caption buttons the same color as the
                // caption strip painted in OnPaint.
                minimizeButton.BackColor =
                maximizeButton.BackColor =
                closeButton.BackColor =
                captionBackColor = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Border color while active; OnPaint picks it or InactiveBorderColor by comparing
        /// Form.ActiveForm with this form.
        /// </summary>
        private Color activeBorderColor = DwmGetColorizationColor();
        protected Color ActiveBorderColor {
            get => activeBorderColor;
            set {
                activeBorderColor = value;
                Invalidate();
            }
        }
        private Color inactiveBorderColor = SystemColors.InactiveBorder;
        protected Color InactiveBorderColor {
            get => inactiveBorderColor;
            set {
                inactiveBorderColor = value;
                Invalidate();
            }
        }

        protected void popSystemMenu() {
            // Packs the screen cursor position into lParam, X in the low word and Y in the high
            // word; cursor (100, 50) gives 100 + 50 * 65536 = 3276900.
            int pos = Control.MousePosition.X + Control.MousePosition.Y * 0x10000;
            SendMessage(Handle, WM_POPUPSYSTEMMENU, (IntPtr)0, (IntPtr)pos);
        }

        public bool EnableCloseButton {
            get => closeButton.Enabled;
            set => closeButton.Enabled = value;
        }

        public bool ShowCloseButton {
            get => closeButton.Visible;
            set => closeButton.Visible = value;
        }
        
        /// <summary>
        /// Pixel sizes: cGrip is the side of the bottom-right grip square, cCaption the caption
        /// height that also sets the top Padding, and cBorderWidth = 1 * 2 + 2 = 4 is how far from
        /// an edge a point still counts as a resize border.
        /// </summary>
        const int cGrip = 16;
        protected const int cCaption = 33;
        const int cBorderLineWidth = 1;
        const int cBorderWidth = cBorderLineWidth * 2 + 2;

        protected Button maximizeButton;
        protected Button closeButton;
        protected Button minimizeButton;

        /// <summary>
        /// DateTime ticks of the last press in the caption band, used by WndProc to detect a double
        /// click.
        /// </summary>
        long recentClickTick;

        /// <summary>
        /// Raised after OnVisibleChanged's timer has moved the form back to its saved location, and
        /// when WndProc sees the 0x0400 message this form posts to itself.
        /// </summary>
        public EventHandler LocationFixed;

        public SBMainForm() {
            // With no system frame, caption, border and hit areas all come from this class;
            // ResizeRedraw makes each resize repaint the whole border.
            FormBorderStyle = FormBorderStyle.None;
            DoubleBuffered = true;
            SetStyle(ControlStyles.ResizeRedraw, true);

            // Docked children stay below the caption and inside the 4-pixel border.
            Padding = new Padding(4, cCaption, 4, 4);
            {
                // Each caption button is flat with only its background image showing; the
                // Top|Right anchor keeps it at the right edge, and fixButtonsLocation sets its
                // real size and position.
                var control = closeButton = new Button();
                Controls.Add(control);
                control.FlatStyle = FlatStyle.Flat;
                control.FlatAppearance.BorderSize = 0;
                control.BackgroundImage = Properties.Resources.win_close;
                control.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                control.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                control.MouseClick += CloseButton_MouseClick;
                control.BackColor = SystemColors.Window;

                control.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            }
            {
                var control = maximizeButton = new Button();
                Controls.Add(control);
                control.FlatStyle = FlatStyle.Flat;
                control.FlatAppearance.BorderSize = 0;
                control.BackgroundImage = Properties.Resources.win_max;
                control.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                control.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                control.MouseClick += MaximizeButton_MouseClick;
                control.BackColor = SystemColors.Window;
                control.Visible = isVisibleMaximize;
                control.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            }
            {
                var control = minimizeButton = new Button();
                Controls.Add(control);
                control.FlatStyle = FlatStyle.Flat;
                control.FlatAppearance.BorderSize = 0;
                control.BackgroundImage = Properties.Resources.win_min;
                control.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                control.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                control.MouseClick += MinimizeButton_MouseClick;
                control.BackColor = SystemColors.Window;

                control.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            }
            if (MinimumSize.Width < MIN_WIDTH)
                MinimumSize = new Size(MIN_WIDTH, MinimumSize.Height);
            if (MinimumSize.Height < MIN_HEIGHT)
                MinimumSize = new Size(MinimumSize.Width, MIN_HEIGHT);
            // The blinds are added after the buttons and brought to front, so when sized they lie
            // above them.
            CreateBlind();
        }

        protected override void OnLocationChanged(EventArgs e) {
            // While maximized, any move is answered by placing the window back over the working
            // area of its current screen.
            if (WindowState == System.Windows.Forms.FormWindowState.Maximized) {
                var rc = Screen.FromHandle(this.Handle).WorkingArea;
                SBWinDef.SetWindowPos(Handle, System.IntPtr.Zero, rc.X, rc.Y, rc.Width, rc.Height, 0);
            }
            base.OnLocationChanged(e);
        }

        /// <summary>
        /// Sizes all three buttons to 20 by 32 and places them right to left from 4 pixels inside
        /// the right edge, one button width per step. For a 300-pixel form with all shown: close at
        /// x 276, maximize 256, minimize 236; with close hidden, maximize takes 276 and minimize
        /// 256. The minimize button always gets a slot, visible or not.
        /// </summary>
        private void fixButtonsLocation() {
            int btnWidth = 20;
            int btnHeight = 32;

            {
                var control = closeButton;
                control.Width = btnWidth;
                control.Height = btnHeight;
            }
            {
                var control = maximizeButton;
                this.Controls.Add(control);
                control.Width = btnWidth;
                control.Height = btnHeight;
            }
            {
                var control = minimizeButton;
                this.Controls.Add(control);
                control.Width = btnWidth;
                control.Height = btnHeight;
            }

            int flag = 1;
            if (ShowCloseButton) {
                closeButton.Location = new System.Drawing.Point(Width - closeButton.Width * flag++ - 4, 1);
            }
            if (isVisibleMaximize) {
                maximizeButton.Location = new System.Drawing.Point(Width - closeButton.Width * flag++ - 4, 1);
                // Shows the restore image while maximized; since OnSizeChanged calls this, the
                // image swaps on each maximize or restore.
                maximizeButton.BackgroundImage = WindowState == FormWindowState.Maximized ? Properties.Resources.win_maxmin: Properties.Resources.win_max;
            }
            minimizeButton.Location = new System.Drawing.Point(Width - closeButton.Width * flag++ - 4, 1);
        }

        /// <summary>
        /// Hides Form.ShowInTaskbar with new; a form kept out of the taskbar also loses its
        /// minimize button.
        /// </summary>
        public new bool ShowInTaskbar {
            get => base.ShowInTaskbar;
            set {
                base.ShowInTaskbar = value;
                minimizeButton.Visible = value;
            }
        }

        /// <summary>
        /// Each private click handler forwards to a public virtual one, so subclasses can replace
        /// the caption button behavior.
        /// </summary>
        private void MinimizeButton_MouseClick(object sender, MouseEventArgs e) {
            MinimizeButton_ClickedHandler(sender, e);
        }
        public virtual void MinimizeButton_ClickedHandler(object sender, MouseEventArgs e) {
            // A minimized form returns to Normal; any other state minimizes.
            WindowState = WindowState == FormWindowState.Minimized ? System.Windows.Forms.FormWindowState.Normal : System.Windows.Forms.FormWindowState.Minimized;
        }
        private void MaximizeButton_MouseClick(object sender, MouseEventArgs e) {
            MaximizeButton_ClickedHandler(sender, e);
        }
        public virtual void MaximizeButton_ClickedHandler(object sender, MouseEventArgs e) {
            // Toggles Maximized and Normal; a caption double click in WndProc also lands here with
            // null sender and arguments, so overrides must accept nulls.
            WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
        }
        private void CloseButton_MouseClick(object sender, MouseEventArgs e) {
            CloseButton_ClickedHandler(sender, e);
        }
        public virtual void CloseButton_ClickedHandler(object sender, MouseEventArgs e) {
            switch (CloseButtonOperation) {
                case CloseButtonOperationType.Close:
                    Close();
                    break;
                case CloseButtonOperationType.Hide:
                    Hide();
                    break;
            }
        }


        protected override void OnShown(EventArgs e) {
            // Sets the icon and lays out the buttons before base.OnShown raises Shown, which runs
            // the private OnShown handler attached in CreateBlind.
            Icon = Properties.Resources.AppIcon;
            fixButtonsLocation();
            base.OnShown(e);
        }
        protected override void OnSizeChanged(EventArgs e) {
            // Every size change, including maximize and restore, re-lays the buttons and refreshes
            // the maximize image.
            fixButtonsLocation();
            base.OnSizeChanged(e);
        }


        /// <summary>
        /// MaximizedBounds is relative to the screen's own origin, so the working area is shifted
        /// by the screen bounds. With bounds (1920, 0, 1920, 1080) and working area (1920, 0, 1920,
        /// 1040), the result is (0, 0, 1920, 1040), leaving the taskbar uncovered.
        /// </summary>
        private void resetMaximumSize() {
            Rectangle workingAreaRectangle = Screen.GetWorkingArea(this);
            Rectangle allRectangle = Screen.GetBounds(this);

            MaximizedBounds = new Rectangle(
                workingAreaRectangle.X - allRectangle.X,
                workingAreaRectangle.Y - allRectangle.Y,
                workingAreaRectangle.Width,
                workingAreaRectangle.Height
                );
        }

        protected override CreateParams CreateParams {
            get {
                CreateParams cp = base.CreateParams;
                // ClassStyle bit 0x00020000 is CS_DROPSHADOW, giving the frameless window a
                // shadow; in Style, 0x00020000 is WS_MINIMIZEBOX.
                cp.ClassStyle |= 0x00020000;
                cp.Style |= 0x00020000 | 8;
                return cp;
            }
        }

        protected static class Dwmapi {
            [DllImport("Dwmapi.dll")]
            public static extern void DwmGetColorizationColor(out int pcrColorization, out bool pfOpaqueBlend);
        }

        /// <summary>
        /// Feeds the initial active border color; the value returned is SystemColors.ActiveCaption,
        /// and a missing Dwmapi.dll or entry point is caught so the field initializer cannot throw.
        /// </summary>
        protected static Color DwmGetColorizationColor() {
            try {
                Dwmapi.DwmGetColorizationColor(out _, out _);
            }
            catch (EntryPointNotFoundException) { }
            catch (DllNotFoundException) { }
            return SystemColors.ActiveCaption;
        }


        protected override void OnPaint(PaintEventArgs e) {
            // Active state comes from Form.ActiveForm, which is why OnActivated and OnDeactivate
            // invalidate: the border color must switch.
            bool isActive = ReferenceEquals(Form.ActiveForm, this);

            using (SolidBrush brush = new SolidBrush(CaptionBackColor))
            using (Pen borderPen = isActive ? new Pen(ActiveBorderColor) : new Pen(InactiveBorderColor)) {
                Rectangle rc = new Rectangle(0, 0, ClientSize.Width, cCaption);
                // The grip is drawn only when the form is resizable and WM_SIZE handling has not
                // hidden it for the maximized state.
                if ( IsVisibleMaximize || UseResizeForced ) {
                    if ( SizeGripStyle != SizeGripStyle.Hide ) {
                        ControlPaint.DrawSizeGrip( e.Graphics, BackColor, ClientSize.Width - cGrip, ClientSize.Height - cGrip, cGrip, cGrip );
                    }
                }
                e.Graphics.FillRectangle( brush, rc );
                // Width and height minus 1 because DrawRectangle covers one extra pixel, so the
                // 1-pixel border lands on the last column and row.
                e.Graphics.DrawRectangle(borderPen, 
                    new Rectangle(0, 0, ClientSize.Width - 1, ClientSize.Height - 1));

                // The 16 by 16 icon sits 9 pixels in from the top-left, inside the caption; a
                // drawing failure is reported and swallowed so painting goes on.
                int iconDist = 9;
                if (Icon != null) {
                    try {
                        e.Graphics.DrawIcon(Icon, new Rectangle(iconDist, iconDist, 16, 16));
                    }
                    catch (Exception ex) {
                        ControlUtils.ReportSwallowedException(ex);
                    }
                }
            }
            base.OnPaint(e);

        }

        protected override void OnDeactivate(EventArgs e) {
            base.OnDeactivate(e);
            Invalidate(); // OnPaintを呼ぶ
        }

        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            Invalidate(); // OnPaintを呼ぶ
        }


        protected override void WndProc(ref Message m) {
            // Without either flag, hit testing is left to base.WndProc, so no edge resize and no
            // HTCAPTION drag come from here.
            if (IsVisibleMaximize || UseResizeForced) {
                if (m.Msg == 0x84) {
                    // lParam carries screen coordinates, converted to client coordinates before
                    // comparing with the border widths.
                    Point pt = new Point(m.LParam.SafeToInt32());
                    pt = PointToClient(pt);
                    // WM_NCHITTEST
                    // Hit test the frame for resizing and moving.
                    if (WindowState != System.Windows.Forms.FormWindowState.Maximized) {
                        // flag is column plus row: 1, 2 or 3 for left, middle or right, plus 10,
                        // 20 or 30 for top, middle or bottom. A point at (2, 100) on a 300 by 200
                        // client gives 1 + 20 = 21, answered with HTLEFT.
                        int flag = 0;
                        if (pt.X <= cBorderWidth) {
                            flag = 1;
                        }
                        else if (pt.X >= ClientSize.Width - cBorderWidth) {
                            flag = 3;
                        }
                        else {
                            flag = 2;
                        }

                        if (pt.Y <= cBorderWidth) {
                            flag += 10;
                        }
                        else if (pt.Y >= ClientSize.Height - cBorderWidth) {
                            flag += 30;
                        }
                        else {
                            flag += 20;
                        }

                        // Results are Win32 hit-test codes: HTLEFT 10, HTRIGHT 11, HTTOP 12,
                        // HTTOPLEFT 13, HTTOPRIGHT 14, HTBOTTOM 15, HTBOTTOMLEFT 16, HTBOTTOMRIGHT
                        // 17.
                        switch (flag) {
                            case 21:
                                m.Result = (System.IntPtr)10;
                                return;
                            case 23:
                                m.Result = (System.IntPtr)11;
                                return;
                            case 12:
                                m.Result = (System.IntPtr)12;
                                return;
                            case 11:
                                m.Result = (System.IntPtr)13;
                                return;
                            case 13:
                                m.Result = (System.IntPtr)14;
                                return;
                            case 32:
                                m.Result = (System.IntPtr)15;
                                return;
                            case 31:
                                m.Result = (System.IntPtr)16;
                                return;
                            case 33:
                                m.Result = (System.IntPtr)17;
                                return;
                            default:
                                // Only the interior zone 22 reaches here; its bottom-right
                                // 16-pixel grip square also reports HTBOTTOMRIGHT.
                                if (pt.X >= ClientSize.Width - cGrip && pt.Y >= ClientSize.Height - cGrip) {
                                    m.Result = (System.IntPtr)17;    // HTBOTTOMRIGHT
                                    return;
                                }
                                break;
                        }
                    }
                    // The rest of the caption band, maximized or not, reports HTCAPTION so the
                    // system drags the window; the caption buttons are child windows and get their
                    // own clicks.
                    if (pt.Y < cCaption) {
                        m.Result = (System.IntPtr)2; //HTCAPTION
                        return;
                    }
                }
            }

            // WM_WINDOWPOSCHANGED
            // 最大化時に枠を表示させるため、MaximizedBoundsをリセットする。
            if (m.Msg == 0x1A) {
                resetMaximumSize();
            }

            // WM_NCRBUTTONUP
            // 表示メニューを表示。
            if (m.Msg == 0x00A4) {
                // Shows the system menu at the cursor; the message still continues to
                // base.WndProc.
                popSystemMenu();
            }

            // WM_SYSCOMMAND
            // 表示メニューから「最大化」を選んだときは、MaximizedBoundsをリセット。
            if (m.Msg == 0x0112) {
                // The low four bits of a WM_SYSCOMMAND wParam belong to the system, so they are
                // masked before comparing with SC_MAXIMIZE (0xF030) and SC_CLOSE (0xF060).
                long sw = m.WParam.ToInt64() & 0xFFF0;
                if (sw == 0xF030) {
                    resetMaximumSize();
                }
                else if (sw == 0xF060 && !ShowCloseButton) {
                    // With the close button hidden, SC_CLOSE never reaches base.WndProc, so the
                    // system menu or Alt+F4 cannot close the form.
                    return;
                }
            }

            // WM_NCLBUTTONDOWN
            if (m.Msg == WM_NCLBUTTONDOWN) {
                Point cp = new Point(m.LParam.SafeToInt32());
                cp = PointToClient(cp);
                // Any press in the caption band refreshes recentClickTick, but only a second press
                // on HTCAPTION within the system double-click time toggles maximize.
                if (cp.Y< cCaption) {
                    // ダブルクリック判定
                    if ((DateTime.Now.Ticks - recentClickTick) / TimeSpan.TicksPerMillisecond < System.Windows.Forms.SystemInformation.DoubleClickTime
                        && m.WParam == (System.IntPtr)HT_CAPTION
                        ) {
                        MaximizeButton_MouseClick(null, null);
                    }
                    recentClickTick = DateTime.Now.Ticks;
                }
            }

            // WM_SIZE
            if (m.Msg == 0x0005) {
                // wParam 2 is SIZE_MAXIMIZED: the window is stretched over the working area and
                // the grip hidden; any other size type shows the grip again for OnPaint.
                if (m.WParam.ToInt32() == 2) {
                    var rc = Screen.FromHandle(this.Handle).WorkingArea;
                    SBWinDef.SetWindowPos(Handle, System.IntPtr.Zero, rc.X, rc.Y, rc.Width, rc.Height, 0);
                    SizeGripStyle = SizeGripStyle.Hide;
                }
                else {

                    SizeGripStyle = SizeGripStyle.Show;
                }
            }
            // 0x0400 is WM_USER, posted by the private OnShown and OnVisibleChanged for non-normal
            // states, so LocationFixed fires after messages already queued.
            if (m.Msg == 0x0400) {
                LocationFixed?.Invoke(this, null);
            }

            base.WndProc(ref m);
        }
        /// <summary>
        /// As a child's mouse handler, a left button releases mouse capture and sends
        /// WM_NCLBUTTONDOWN with HT_CAPTION, starting the system move loop so dragging the child
        /// moves the window.
        /// </summary>
        public void CommonClickThruHandler(object sender, MouseEventArgs e) {
            if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                ReleaseCapture();
                SendMessage(Handle, WM_NCLBUTTONDOWN, (IntPtr)HT_CAPTION, IntPtr.Zero);
            }
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SBMainForm));
            SuspendLayout();
            ClientSize = new Size(284, 261);
            Font = new Font("Meiryo UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0x80);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "SBMainForm";
            ResumeLayout(false);
        }

        /// <summary>
        /// All three buttons share this width, set to 20 by fixButtonsLocation.
        /// </summary>
        protected int GetButtonWidth() {
            return closeButton.Width;
        }

        /// <summary>
        /// Forces an immediate synchronous repaint of the form and all child windows; skipped
        /// before the handle exists or after disposal, and a missing RedrawWindow entry point is
        /// ignored.
        /// </summary>
        private void updateWindowNow() {
            if (!IsHandleCreated || IsDisposed) {
                return;
            }
            try {
                RedrawWindow(Handle, IntPtr.Zero, IntPtr.Zero, RDW_UPDATENOW | RDW_ALLCHILDREN);
            }
            catch (EntryPointNotFoundException) { }
        }

        /// <summary>
        /// Both blinds start at zero size in the top-left corner and on top of the z-order;
        /// OnVisibleChanged sizes startBlind to the form while it is parked off screen, and
        /// disposing the form disposes any pending location timer.
        /// </summary>
        private void CreateBlind() {
            startBlind = new Panel();
            startBlind.Location = Point.Empty;
            startBlind.Size = Size.Empty;
            Controls.Add(startBlind);
            startBlind.BringToFront();

            endBlind = new Panel();
            endBlind.Location = Point.Empty;
            endBlind.Size = Size.Empty;
            Controls.Add(endBlind);
            endBlind.BringToFront();

            //doublebufferedかつ、画面を消すと難しくなる。
            //画面終了用なので一瞬なら画面が消えてもいいとした。
            endBlind.SetDoubleBuffered(true);

            // Method group resolution picks the private OnShown(object, EventArgs) overload, not
            // the protected override.
            Shown += new EventHandler(OnShown);
            Disposed += (s, e) => {
                locationFixTimer?.Dispose();
                locationFixTimer = null;
            };
        }
        //このフォームが表示された時にだけ使用する
        private void OnShown(object sender, EventArgs e) {
            if (DesignMode) {
                return;
            }

            // Clearing isFirstDrawing releases the timer started in OnVisibleChanged, which waits
            // for it.
            if (isFirstDrawing) {
                isFirstDrawing = false;
            }

            // After this, OnVisibleChanged no longer sets isFirstDrawing, so later shows restore
            // the location on the first timer tick.
            isShown = true;

            // A minimized or maximized show skips the timer path, so LocationFixed comes through
            // the posted 0x0400 message instead.
            if (WindowState != FormWindowState.Normal) {
                SBWinDef.PostMessage(Handle, 0x0400, 0, 0);
            }
        }
        /// <summary>
        /// isShown turns true at the first Shown; isFirstDrawing is true from a first visible
        /// change until that Shown; locationFixTimer holds the one pending restore timer.
        /// </summary>
        private Panel startBlind;
        private Panel endBlind;
        private bool isShown;
        protected Bitmap closingBmp;
        private bool isFirstDrawing;
        private Timer locationFixTimer;

        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            if (DesignMode || !Visible) {
                return;
            }

            // Non-normal states skip the off-screen parking: the closing bitmap and end blind are
            // dropped, and an already shown maximized form gets LocationFixed through the posted
            // message.
            if (WindowState != FormWindowState.Normal) {
                closingBmp?.Dispose();
                closingBmp = null;
                endBlind.Visible = false;

                if (WindowState == FormWindowState.Maximized && isShown) {
                    SBWinDef.PostMessage(Handle, 0x0400, 0, 0);
                }
                return;
            }

            if (!isShown) {
                isFirstDrawing = true;
            }

            // The real location is saved and the form moved far off screen so its first paints
            // stay out of view until the timer puts it back.
            Point loc = this.Location;
            Location = new System.Drawing.Point(10000, 10000);

            // Any earlier timer is disposed, so only the newest parking is restored.
            locationFixTimer?.Dispose();
            locationFixTimer = new Timer();
            var t = locationFixTimer;

            closingBmp?.Dispose();
            closingBmp = null;
            endBlind.Visible = false;

            // startBlind covers the whole form while it is off screen.
            startBlind.Size = this.Size;
            startBlind.BringToFront();
            startBlind.Visible = true;

            // Ticks every 10 ms until isFirstDrawing is false, then clears locationFixTimer only
            // if it is still this timer, hides the blind, repaints, moves back to loc, repaints
            // again and raises LocationFixed with the captured arguments.
            t.Tick += (sender2, e2) => {
                if (!isFirstDrawing) {
                    t.Dispose();
                    if (ReferenceEquals(locationFixTimer, t)) {
                        locationFixTimer = null;
                    }

                    startBlind.Visible = false;
                    updateWindowNow();
                    Location = loc;
                    updateWindowNow();

                    LocationFixed?.Invoke(this, e);
                }
            };
            t.Interval = 10;
            t.Start();
        }

        protected override void OnFormClosing(FormClosingEventArgs e) {
            base.OnFormClosing(e);
            // When a FormClosing handler cancelled, endBlind is hidden again since the form stays
            // open.
            if (e.Cancel) {
                endBlind.Visible = false;
            }
        }


        #region message process

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(
            IntPtr hWnd,
            int msg,
            IntPtr wParam,
            IntPtr lParam
            );

        [DllImport("user32.dll")]
        static extern bool ReleaseCapture();

        /// <summary>
        /// RDW_UPDATENOW paints at once and RDW_ALLCHILDREN extends that to child windows;
        /// updateWindowNow combines them.
        /// </summary>
        const uint RDW_ALLCHILDREN = 0x0080;
        const uint RDW_UPDATENOW = 0x0100;
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

        #endregion
    }

    public static class ExPanel {
        /// <summary>
        /// DoubleBuffered is a protected Control property, so reflection with NonPublic, Instance
        /// and SetProperty sets it from outside the Panel.
        /// </summary>
        public static void SetDoubleBuffered(this Panel blind, bool flag) {
            blind.GetType().InvokeMember("DoubleBuffered",
              System.Reflection.BindingFlags.NonPublic |
              System.Reflection.BindingFlags.Instance |
              System.Reflection.BindingFlags.SetProperty,
              null, blind, new object[] { flag });
        }
    }
}
