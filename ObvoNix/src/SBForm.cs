/*
 * Base window for the program's forms. At construction it applies a shared back color; at load
 * time it applies theme colors and user fonts to every control and forwards a fixed set of each
 * control's input, focus, drag and text events to ControlUtils.CallOperation. ShowDialog records
 * the owning form, so Owner can still return it when the base owner is null. When AllowResize is
 * set, WndProc turns points near the client edges into resize results, and it can also swallow one
 * message entirely. Escape-to-close runs through the form-level KeyPress handler that KeyPreview
 * enables.
 */
using ObvoNix.Util;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObvoNix
{
	public class SBForm : Form
	{
		[DefaultValue(false)]
		public bool AllowResize {
			get;
			set;
		}

		[DefaultValue(false)]
		public bool CloseWithEscapeKey {
			get;
			set;
		}

		/// <summary>
		/// Read in each constructor, so changing it affects only forms created afterwards; OnLoad
		/// may still overwrite BackColor with the theme color.
		/// </summary>
		public static Color DefaultBackColor {
			get;
			set;
		} = SystemColors.Control;

		/// <summary>
		/// Hides Form.Owner and falls back to the form recorded by ShowDialog when the base owner
		/// is null; that fallback is only set through this class's ShowDialog.
		/// </summary>
		public new Form Owner {
			get {
				if (base.Owner == null) {
					return this._owner;
				}
				return base.Owner;
			}
		}

		[DefaultValue(true)]
		public bool UseThemeColor {
			get;
			set;
		} = true;

		/// <summary>
		/// While true, WndProc drops message 20 without passing it to the base window procedure;
		/// derived forms can turn this off.
		/// </summary>
		protected bool UseIntelGPUHack {
			get;
			set;
		} = true;

		/// <summary>
		/// Created in OnLoad; until then it is null and SetControlFont does nothing.
		/// </summary>
		private UserFontApplier fontApply;

		/// <summary>
		/// Last owner form seen by ShowDialog. It keeps its earlier value when that call's owner is
		/// neither a Form nor a UserControl, and becomes null when the UserControl has no parent
		/// form.
		/// </summary>
		private Form _owner;
		private const int cBorderWidth = 4;
        
		public SBForm()
		{
			// KeyPreview lets the form's KeyPress handler see keys typed into child controls, so
			// Escape can close the form whichever control has focus.
			this.KeyPreview = true;
			this.KeyPress += new KeyPressEventHandler(this.SBForm_KeyPress);
			this.BackColor = DefaultBackColor;
		}

		/// <summary>
		/// Declared with new, so it runs only when called through an SBForm-typed reference; a call
		/// through a Form reference goes straight to the base method and records no owner.
		/// </summary>
		public new DialogResult ShowDialog(IWin32Window owner)
		{
			Form a = owner as Form;
			if (a != null) {
				this._owner = a;
			}
			else {
				UserControl userControl = owner as UserControl;
				if (userControl != null) {
					this._owner = userControl.ParentForm;
				}
			}
			return base.ShowDialog(owner);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// When hosted in the designer, theming, fonts and event forwarding are all skipped.
			if (this.DesignMode) {
				return;
			}
			// Both the global switch and this form's own flag must be on.
			if (ControlUtils.UseThemeColor && this.UseThemeColor) {
				this.BackColor = ControlUtils.DefaultBackColor;
				this.ForeColor = ControlUtils.FORE_COLOR;
			}
			this.fontApply = new UserFontApplier();
			this.fontApply.setControlFont(this);
			// Only controls returned at load time are wired. Controls added later get neither
			// forwarding nor theming, though SetControlFont can still give them the user font.
			foreach (Control current in ControlUtils.GetAllControlList(this)) {
				// Each handler passes the sender and event args on with the matching operation
				// type and a null last argument; these anonymous delegates cannot be unsubscribed
				// later.
				current.Enter += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.Enter, null);
				});
				current.Leave += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.Leave, null);
				});
				current.KeyDown += new KeyEventHandler(delegate(object sender, KeyEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.KeyDown, null);
				});
				current.KeyUp += new KeyEventHandler(delegate(object sender, KeyEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.KeyUp, null);
				});
				current.KeyPress += new KeyPressEventHandler(delegate(object sender, KeyPressEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.KeyPress, null);
				});
				current.MouseEnter += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.MouseEnter, null);
				});
				current.MouseLeave += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.MouseLeave, null);
				});
				current.MouseDown += new MouseEventHandler(delegate(object sender, MouseEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.MouseDown, null);
				});
				current.MouseUp += new MouseEventHandler(delegate(object sender, MouseEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.MouseUp, null);
				});
				current.MouseClick += new MouseEventHandler(delegate(object sender, MouseEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.MouseClick, null);
				});
				current.MouseDoubleClick += new MouseEventHandler(delegate(object sender, MouseEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.MouseDoubleClick, null);
				});
				current.MouseWheel += new MouseEventHandler(delegate(object sender, MouseEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.MouseWheel, null);
				});
				current.MouseMove += new MouseEventHandler(delegate(object sender, MouseEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.MouseMove, null);
				});
				current.MouseHover += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.MouseHover, null);
				});
				current.Click += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.Click, null);
				});
				current.DoubleClick += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.DoubleClick, null);
				});
				current.Resize += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.Resize, null);
				});
				current.DragEnter += new DragEventHandler(delegate(object sender, DragEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.DragEnter, null);
				});
				current.DragLeave += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.DragLeave, null);
				});
				current.DragOver += new DragEventHandler(delegate(object sender, DragEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.DragOver, null);
				});
				current.DragDrop += new DragEventHandler(delegate(object sender, DragEventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.DragDrop, null);
				});
				current.GotFocus += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.GotFocus, null);
				});
				current.LostFocus += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.LostFocus, null);
				});
				current.TextChanged += new EventHandler(delegate(object sender, EventArgs ex)
				{
					ControlUtils.CallOperation(sender, ex, ControlUtils.OperationType.TextChanged, null);
				});
				if (ControlUtils.UseThemeColor && this.UseThemeColor) {
					object tag = current.Tag;
					// A control opts out by carrying a non-default UseThemeColorTag in Tag; any
					// other Tag, including null, gets themed. SplitContainer panels are themed
					// separately as well.
					if (!(tag is ControlUtils.UseThemeColorTag) || (ControlUtils.UseThemeColorTag)tag == default(ControlUtils.UseThemeColorTag)) {
						ControlUtils.SetThemeColor(current, false);
						SplitContainer splitContainer = current as SplitContainer;
						if (splitContainer != null) {
							ControlUtils.SetThemeColor(splitContainer.Panel1, false);
							ControlUtils.SetThemeColor(splitContainer.Panel2, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Lets derived forms give controls created after OnLoad the same user font; before OnLoad
		/// it does nothing.
		/// </summary>
		protected void SetControlFont(Control inControl)
		{
			if (this.fontApply != null) {
				this.fontApply.setControlFont(inControl);
			}
		}

		protected override void WndProc(ref Message m)
		{
			// For message 132 with AllowResize on, the point in LParam is converted from screen to
			// client coordinates and placed in a 3x3 grid, using a 4-pixel band along each edge.
			if (this.AllowResize && m.Msg == 132) {
				Point point = new Point(m.LParam.SafeToInt32());
				point = base.PointToClient(point);
				// A maximized form gets no edge result and falls through to normal processing.
				if (base.WindowState != FormWindowState.Maximized) {
					// The units digit picks the column (1 left, 2 middle, 3 right) and the tens
					// digit picks the row (1 top, 2 middle, 3 bottom). For example, in a 284x261
					// client a point at (282, 259) gives 3 + 30 = 33, the bottom-right corner.
					int num = 0;
					if (point.X <= 4) {
						num = 1;
					}
					else if (point.X >= base.ClientSize.Width - 4) {
						num = 3;
					}
					else {
						num = 2;
					}
					if (point.Y <= 4) {
						num += 10;
					}
					else if (point.Y >= base.ClientSize.Height - 4) {
						num += 30;
					}
					else {
						num += 20;
					}
					// Each of the eight edge and corner codes sets its own result and returns
					// without calling the base procedure. Code 22, the interior, matches no case
					// and continues below.
					switch (num) {
					case 11:
						m.Result = new IntPtr(13);
						return;
					case 12:
						m.Result = new IntPtr(12);
						return;
					case 13:
						m.Result = new IntPtr(14);
						return;
					case 21:
						m.Result = new IntPtr(10);
						return;
					case 23:
						m.Result = new IntPtr(11);
						return;
					case 31:
						m.Result = new IntPtr(16);
						return;
					case 32:
						m.Result = new IntPtr(15);
						return;
					case 33:
						m.Result = new IntPtr(17);
						return;
					}
				}
			}
			// Returning here means the base window procedure never processes this message.
			if (m.Msg == 20 && this.UseIntelGPUHack) {
				return;
			}
			base.WndProc(ref m);
		}

		private void SBForm_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (this.CloseWithEscapeKey && e.KeyChar == '\u001b') {
				base.Close();
				e.Handled = true;
			}
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SBForm));
			this.SuspendLayout();
			this.ClientSize = new Size(284, 261);
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.Name = "SBForm";
			this.ResumeLayout(false);
		}
	}
}
