/*
 * Provides a base dialog/editor window with a caption toolbar, a bottom status bar and an
 * undo/redo history. The toolbar holds the title (text or a rendered caption bitmap), an optional
 * AI button and an optional search box that raises SearchTextChanged. The bottom bar holds a
 * scrolling status label and a row of dialog buttons; the Show* flags and AddExtraButton all go
 * through UpdatePanel, which decides whether the bar is visible and how wide the button row is.
 * Undo/redo keeps binary snapshots in two stacks of MemoryStream, which subclasses fill and read
 * through SaveUndoRedoData and LoadUndoRedoData. Load, Shown, Layout and resize events finish the
 * theming, sizing and caption setup after the designer code has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Resources;

using ObvoNix.Util;
using System.Drawing;
using System.IO;

namespace ObvoNix
{
  /// <summary>
  /// Derives from SBMainForm and overrides its close-button handler so that closing goes through
  /// the same unsaved-changes check as Cancel.
  /// </summary>
  public class SBEditorForm : SBMainForm
  {
    private bool showOKButton;
    private bool showApplyButton;
    private bool showCancelButton;
    private bool showNextButton;
    private bool showPrevButton;
    private bool showYesButton;
    private bool showNoButton;
    /// <summary>
    /// Holds the number of designer-created buttons in the editor panel, captured right after
    /// InitializeComponent; any control beyond this count was added by AddExtraButton.
    /// </summary>
    private int initial_editButtonCount;

    [System.ComponentModel.DefaultValue(true)]
    public bool EnableApplyButton { get { return sbButton_save.Enabled; } set { sbButton_save.Enabled = value; } }
    [System.ComponentModel.DefaultValue(true)]
    public bool EnableOKButton { get { return sbButton_ok.Enabled; } set { sbButton_ok.Enabled = value; } }
    [System.ComponentModel.DefaultValue(true)]
    public bool EnableCancelButton { get { return sbButton_cancel.Enabled; } set { sbButton_cancel.Enabled = value; } }

    [System.ComponentModel.DefaultValue(true)]
    public bool EnableNextButton { get { return sbButton_next.Enabled; } set { sbButton_next.Enabled = value; } }

    [System.ComponentModel.DefaultValue(true)]
    public bool ShowOKButton
    {
      get { return showOKButton; }
      // Each Show* setter reruns UpdatePanel at once, so the status bar hides as soon as every
      // flag is false and no extra button has been added.
      set { showOKButton = value; UpdatePanel(); }
    }

    public bool ShowApplyButton
    {
      get { return showApplyButton; }
      set { showApplyButton = value; UpdatePanel(); }
    }

    public bool ShowCancelButton
    {
      get { return showCancelButton; }
      set { showCancelButton = value; UpdatePanel(); }
    }

    public bool ShowNextButton
    {
      get { return showNextButton; }
      set { showNextButton = value; UpdatePanel(); }
    }

    public bool ShowPrevButton
    {
      get { return showPrevButton; }
      set { showPrevButton = value; UpdatePanel(); }
    }

    public bool ShowYesButton
    {
      get { return showYesButton; }
      set { showYesButton = value; UpdatePanel(); }
    }
    public bool ShowNoButton
    {
      get { return showNoButton; }
      set { showNoButton = value; UpdatePanel(); }
    }

    [System.ComponentModel.DefaultValue(false)]
    public bool ShowAiButton
    {
      get { return sbToolStripButton_ai.Visible; }
      set { sbToolStripButton_ai.Visible = value; }
    }

    public Image CaptionImage
    {
      get { return toolStripLabel_title.Image; }
      set { toolStripLabel_title.Image = value; }

    }

    /// <summary>
    /// These events attach straight to the buttons' Click, so handlers run in addition to whatever
    /// DialogResult the button itself assigns.
    /// </summary>
    public event EventHandler OnOK { add { sbButton_ok.Click += value; } remove { sbButton_ok.Click -= value; } }
    public event EventHandler OnApply { add { sbButton_save.Click += value; } remove { sbButton_save.Click -= value; } }
    public event EventHandler OnCancel { add { sbButton_cancel.Click += value; } remove { sbButton_cancel.Click -= value; } }
    public event EventHandler OnNext { add { sbButton_next.Click += value; } remove { sbButton_next.Click -= value; } }
    public event EventHandler OnPrev { add { sbButton_prev.Click += value; } remove { sbButton_prev.Click -= value; } }
    public event EventHandler OnAI { add { sbToolStripButton_ai.Click += value; } remove { sbToolStripButton_ai.Click -= value; } }
    public event EventHandler OnYes { add { sbButton_yes.Click += value; } remove { sbButton_yes.Click -= value; } }
    public event EventHandler OnNo { add { sbButton_no.Click += value; } remove { sbButton_no.Click -= value; } }

    public DialogResult OKButtonResult { get { return sbButton_ok.DialogResult; } set { sbButton_ok.DialogResult = value; } }
    [System.ComponentModel.Localizable(true)]
    public string Caption
    {
      get { return toolStripLabel_title.Text; }
      set { toolStripLabel_title.Text = value; }
    }

    public Color CaptionTextBackColor
    {
      get { return toolStripLabel_title.BackColor; }
      set { toolStripLabel_title.BackColor = value; }
    }

    /// <summary>
    /// When non-null, Load and Shown render this text into a caption bitmap, and OnLoad then skips
    /// switching the title to the bold font.
    /// </summary>
    [System.ComponentModel.DefaultValue(null)]
    public string CaptionImageText
    {
      get { return captionImageText; }
      set { captionImageText = value; }
    }

    /// <summary>
    /// If still null when the form is shown, it takes the status label's current text; SetTelop
    /// falls back to it for empty input.
    /// </summary>
    [System.ComponentModel.Localizable(true)]
    [System.ComponentModel.DefaultValue(null)]
    public string InitializeTelop { get; set; }

    [System.ComponentModel.Browsable(false)]
    public string OKButtonText
    {
      get { return sbButton_ok.Text; }
      set { sbButton_ok.Text = value; }
    }

    [System.ComponentModel.Browsable(false)]
    public string CancelButtonText
    {
      get { return sbButton_cancel.Text; }
      set { sbButton_cancel.Text = value; }
    }

    [System.ComponentModel.Browsable(false)]
    public string ApplyButtonText
    {
      get { return sbButton_save.Text; }
      set { sbButton_save.Text = value; }
    }

    [System.ComponentModel.Browsable(false)]
    public string NextButtonText
    {
      get { return sbButton_next.Text; }
      set { sbButton_next.Text = value; }
    }

    [System.ComponentModel.Browsable(false)]
    public string PrevButtonText
    {
      get { return sbButton_prev.Text; }
      set { sbButton_prev.Text = value; }
    }

    public Button OkButton
    {
      get { return sbButton_ok; }
    }

    [System.ComponentModel.DefaultValue(false)]
    public bool CloseWithEnterKey { get; set; }

    [System.ComponentModel.DefaultValue(false)]
    public bool SearchEnabled
    {
      get { return sbToolStripTextBox_Search.Visible; }
      set
      {
        sbToolStripTextBox_Search.Visible = value;
        // The handler is attached when the search box is shown and detached when it is hidden, so
        // SearchTextChanged is only raised while searching is enabled.
        if (value) sbToolStripTextBox_Search.TextChanged += SbToolStripTextBox_Search_TextChanged;
        else sbToolStripTextBox_Search.TextChanged -= SbToolStripTextBox_Search_TextChanged;
      }
    }

    private void SbToolStripTextBox_Search_TextChanged(object sender, EventArgs e)
    {
      SearchTextChanged?.Invoke(sbToolStripTextBox_Search.Text);
    }

    [Browsable(true)]
    [Category("Additional")]
    [Description("検索ボックスの最大幅")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public int SearchBoxMaxWidth
    {
      get { return searchBoxMaxWidth; }
      set
      {
        searchBoxMaxWidth = value;
        // Clamps the current width into [min, max]; e.g. width 250 with max 200 and min 35 gives
        // Max(35,250)=250, then Min(200,250)=200. If max is below min, max wins because Min is
        // applied last.
        sbToolStripTextBox_Search.Width = Math.Min(searchBoxMaxWidth, Math.Max(searchBoxMinWidth, sbToolStripTextBox_Search.Width));
      }
    }

    [Browsable(true)]
    [Category("Additional")]
    [Description("検索ボックスの最小幅")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public int SearchBoxMinWidth
    {
      get { return searchBoxMinWidth; }
      set
      {
        searchBoxMinWidth = value;
        sbToolStripTextBox_Search.Width = Math.Min(searchBoxMaxWidth, Math.Max(searchBoxMinWidth, sbToolStripTextBox_Search.Width));
      }
    }

    public event Action<string> SearchTextChanged;

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string SearchText
    {
      get { return sbToolStripTextBox_Search.Text; }
      set { sbToolStripTextBox_Search.Text = value; }
    }

    public new Color CaptionBackColor
    {
      get { return base.CaptionBackColor; }
      set
      {
        var c = value;
        toolStrip1.BackColor = panel_toolstrip_boarder.BackColor = c;
        base.CaptionBackColor = c;
        // The search box gets the same hue with its HSV brightness shifted by 0.035, lighter under
        // theme colours and darker otherwise, clamped to [0,1]; e.g. V 0.98 plus 0.035 gives
        // 1.015, clamped to 1.
        var cDark = new HsvColor(value);

        var offset = ControlUtils.UseThemeColor ? .035f : -.035f;
        cDark.V = Math.Max(0, Math.Min(1, cDark.V + offset));
        sbToolStripTextBox_Search.BackColor = cDark.ToColor();
      }
    }

    [System.ComponentModel.DefaultValue(true)]
    public bool UseCaptionBoldFont { get; set; } = true;

    [System.ComponentModel.DefaultValue(true)]
    public bool CloseWithEscapeKey { get; set; } = true;

    /// <summary>
    /// When true, Shown applies the shared static MinWidth and MinHeight as the minimum size;
    /// subclasses can clear it to keep their own minimum.
    /// </summary>
    protected bool CommonMinSizeSet = true;

    int searchBoxMaxWidth = 200;
    int searchBoxMinWidth = 35;

    public SBEditorForm()
    {
      InitializeComponent();

      // Must run after InitializeComponent so that the count covers the seven designer buttons.
      initial_editButtonCount = panel_editorButtons.Controls.Count;

      sbToolStripButton_ai.Visible = false;

      // Ctrl+Z and Ctrl+Y are routed to the undo/redo stacks from here.
      this.KeyDown += SBEditorForm_KeyDown;

      panel_toolstrip_boarder.Visible = false;
      toolStrip1.RemoveHilite = true;

      this.BackColor = sBackColor;
      toolStripLabel_title.Tag = ControlUtils.UseThemeColorTag.UnUse;
      toolStripLabel_title.ForeColor = sCaptionForeColor;
      panel_status_button.BackColor = label_status.BackColor = sStatusBackColor;
    }

    // 必要に応じて親フォームから呼び出して下さい
    public new void Dispose()
    {
      captionImage?.Dispose();
      captionImage = null;
      base.Dispose();
    }

    /// <summary>
    /// These statics are shared by every instance; the constructor and Shown read them, so they
    /// must be changed before a form is created or shown to take effect.
    /// </summary>
    static public int MinWidth = 330;
    static public int MinHeight = 150;

    public static Color sBackColor = SystemColors.Control;
    public static Color sCaptionBackColor = SystemColors.Control;
    public static Color sCaptionForeColor = Color.Black;
    public static Color sStatusBackColor = SystemColors.ControlDarkDark;
    public static Color sCaptionNameBGColor;
    private static Font sFont;

    private void SBEditorForm_KeyDown(object sender, KeyEventArgs e)
    {
      var ctrl = ControlUtils.GetAcitveControl(this);
      // Text boxes and controls inside a DataGridView keep their own Ctrl+Z/Ctrl+Y handling, so
      // the form's undo/redo is skipped for them.
      if (ctrl is TextBox) return;
      for (Control parent = ctrl.Parent; parent != null; parent = parent.Parent)
        if (parent is DataGridView) return;

      if (e.Control)
      {
        switch (e.KeyCode)
        {
          case Keys.Y:
            if (IsRedoAvailable)
              DoRedo();
            break;
          case Keys.Z:
            if (IsUndoAvailable)
              DoUndo();
            break;
        }
      }
    }
    private void UpdatePanel()
    {
      // The bar also stays visible when extra buttons were added, even if every Show* flag is
      // false.
      panel_status.Visible = ShowOKButton || ShowApplyButton || ShowCancelButton ||
        ShowNextButton || ShowPrevButton || ShowYesButton || ShowNoButton || initial_editButtonCount < panel_editorButtons.Controls.Count;
      sbButton_ok.Visible = ShowOKButton;
      sbButton_save.Visible = ShowApplyButton;
      sbButton_cancel.Visible = ShowCancelButton;
      sbButton_next.Visible = ShowNextButton;
      sbButton_prev.Visible = ShowPrevButton;
      sbButton_yes.Visible = ShowYesButton;
      sbButton_no.Visible = ShowNoButton;
      if (panel_status.Visible)
      {
        int width = 0;
        // The button row width is the sum of the visible button widths plus the horizontal
        // padding; e.g. OK and Cancel at 90 each with padding 4 give 4+180+4=188.
        foreach (Control cc in panel_editorButtons.Controls)
          if (cc.Visible)
            width += cc.Width;
        panel_editorButtons.Width = panel_editorButtons.Padding.Left + width + panel_editorButtons.Padding.Right;
      }
    }

    public new void CommonClickThruHandler(object sender, MouseEventArgs e)
    {
      base.CommonClickThruHandler(sender, e);
    }

    protected override void OnShown(EventArgs e)
    {
      base.OnShown(e);
      fixToolbarWidth();
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      fixToolbarWidth();
    }

    const int TOOLBAR_BASE_HEIGHT = 32;
    const int TOOLBAR_BASE_MARGIN = 80;
    const int STATUSBAR_BASE_HEIGHT = 40;
    const int STATUSBAR_PADDING = 4;
    const int STATUSBAR_BORDER = 4;

    /// <summary>
    /// Fits the toolbar between its left edge and the caption buttons. E.g. a 600-wide form, X 0,
    /// button width 30 and padding 4 give 566; a visible minimize button brings it to 536.
    /// </summary>
    void fixToolbarWidth()
    {

      toolStrip1.Width = this.Width - toolStrip1.Location.X - GetButtonWidth() - STATUSBAR_PADDING;
      toolStrip1.Height = TOOLBAR_BASE_HEIGHT;
      if (IsVisibleMinimize) toolStrip1.Width -= GetButtonWidth();
      if (IsVisibleMaximize) toolStrip1.Width -= GetButtonWidth();

      panel_toolstrip_boarder.Width = toolStrip1.Width;
      panel_toolstrip_boarder.Top = toolStrip1.Bottom - panel_toolstrip_boarder.Height;

      // The status bar height, button padding and dark strip height are reset only when the height
      // has drifted, which avoids extra layout passes on every resize.
      if (panel_status.Height != STATUSBAR_BASE_HEIGHT)
      {
        panel_status.Height = STATUSBAR_BASE_HEIGHT;
        panel_editorButtons.Padding = new Padding(STATUSBAR_PADDING);
        panel_dark.Height = STATUSBAR_PADDING;
      }
    }

    private void SBEditorForm_Layout(object sender, LayoutEventArgs e)
    {
      UpdatePanel();
      if (closingBmp == null)
      {
        // Toggling the dock forces the status panel to be laid out again at the bottom; this is
        // skipped while the inherited closingBmp is set.
        panel_status.Dock = DockStyle.None;
        panel_status.Dock = DockStyle.Bottom;
      }
    }

    private void SBEditorForm_Shown(object sender, EventArgs e)
    {
      if (captionImageText != null)
      {
        captionImage = CreateCaptionImage(this, captionImageText);
        CaptionImage = captionImage;
      }

      // 継承先でデザイナ開いた時かなんかに呼び出された時のため
      if (DesignMode) return;


      if (ControlUtils.UseThemeColor && UseThemeColor)
      {
        toolStripLabel_title.BackColor = sCaptionBackColor;
        panel_editorButtons.BackColor = panel_editorButtons.Parent.BackColor;
        CaptionBackColor = sCaptionBackColor;
        toolStrip1.BackColor = sCaptionBackColor;
        // Under theme colours, any later change to the toolbar background is immediately reverted
        // to the shared caption colour.
        toolStrip1.BackColorChanged += (_sender, _e) => toolStrip1.BackColor = sCaptionBackColor;
      }
      else
      {
        toolStripLabel_title.BackColor = sCaptionBackColor;
        CaptionBackColor = sCaptionBackColor;
      }

      // The size grip is hidden while the status bar is showing, since the button row sits in that
      // corner.
      SizeGripStyle = panel_status.Visible ? SizeGripStyle.Hide : SizeGripStyle.Auto;

      if(InitializeTelop!=null)
      {
        label_status.TelopText = InitializeTelop;
      }
      else
      {
        InitializeTelop = label_status.Text;
      }
      // The window text becomes the caption only when no caption text and no caption image are
      // set.
      if (string.IsNullOrEmpty(Caption) && !string.IsNullOrEmpty(Text) && CaptionImage == null)
      {
        Caption = Text;
      }
      if (CommonMinSizeSet)
        MinimumSize = new Size(MinWidth, MinHeight);
    }

    /// <summary>
    /// Shows inText, or InitializeTelop when inText is null or empty; if both are empty, the label
    /// is left unchanged.
    /// </summary>
    protected void SetTelop(string inText)
    {
      var text = string.IsNullOrEmpty(inText) ? InitializeTelop : inText;
      if (string.IsNullOrEmpty(text)) return;

      label_status.TelopText = text;
    }

    private void sbButton_cancel_Click(object sender, EventArgs e)
    {
      // With unsaved changes, answering Yes closes with Cancel, and answering No sets None so the
      // form stays open. Without a HaveChangedItem callback, or when it returns false, the
      // button's own result (Cancel in the designer) is used.
      if (HaveChangedItem != null && HaveChangedItem())
      {
        var results = SBMessageBox.Show(ObvoNix.Properties.Resources.str_cancelConfirmDialog, ObvoNix.Properties.Resources.str_Caution,
          MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
        DialogResult = results == DialogResult.Yes ? DialogResult.Cancel : DialogResult.None;
      }
      else
      {
        DialogResult = sbButton_cancel.DialogResult;
      }
    }

    public override void CloseButton_ClickedHandler(object sender, MouseEventArgs e)
    {
      // Reuses the cancel path, then lets the base close the window only if that path did not
      // leave DialogResult as None.
      sbButton_cancel_Click(null, null);
      if (DialogResult != DialogResult.None)
      {
        base.CloseButton_ClickedHandler(sender, e);
      }
    }

    /// <summary>
    /// Optional callback reporting unsaved edits; the cancel and close paths ask it before
    /// discarding.
    /// </summary>
    public Func<bool> HaveChangedItem;

    public void AddExtraButton(Button button)
    {
      if (initial_editButtonCount < panel_editorButtons.Controls.Count)
      {
        // Shifts earlier extras right by the new button's width so the newest sits leftmost; e.g.
        // an extra at X 4 and a new 80-wide button move it to 84 and place the new one at 4.
        for (int i = panel_editorButtons.Controls.Count - 1; i >= initial_editButtonCount; i--)
        {
          panel_editorButtons.Controls[i].Location = new Point(panel_editorButtons.Controls[i].Location.X + button.Width, sbButton_ok.Location.Y);
        }
      }
      panel_editorButtons.Controls.Add(button);
      // Runs before positioning so that the row width already includes the new button.
      UpdatePanel();
      button.Location = new Point(panel_editorButtons.Padding.Left, sbButton_ok.Location.Y);
    }



    /// <summary>
    /// Undo/redo is off unless a subclass overrides this; PushUndo then does nothing and both
    /// availability checks stay false.
    /// </summary>
    protected virtual bool UseUndoRedo { get { return false; } }
    /// <summary>
    /// The top of undoList is always the current state, so undo needs at least two snapshots: the
    /// current one and one to return to.
    /// </summary>
    protected virtual bool IsUndoAvailable { get { return UseUndoRedo && undoList.Count >= 2; } }
    protected virtual bool IsRedoAvailable { get { return UseUndoRedo && redoList.Count >= 1; } }
    protected Stack<MemoryStream> undoList = new Stack<MemoryStream>();
    protected Stack<MemoryStream> redoList = new Stack<MemoryStream>();

    protected virtual void DoUndo()
    {
      // Moves the current snapshot to redo, loads the one below it, then re-captures the loaded
      // state as the new top without clearing redo. E.g. undo [S3,S2,S1] becomes redo [S3], undo
      // [S2',S1].
      redoList.Push(undoList.Pop());
      MemoryStream ms = undoList.Pop();
      ms.Seek(0, SeekOrigin.Begin);
      BinaryReader br = new BinaryReader(ms);
      LoadUndoRedoData(br);
      PushUndo(false);
      FinishUndoRedo();
    }
    protected virtual void DoRedo(bool isClearRedo = true)
    {
      // Loads the newest redo snapshot and puts that same stream back on top of undoList as the
      // current state.
      MemoryStream ms = redoList.Pop();
      ms.Seek(0, SeekOrigin.Begin);
      BinaryReader br = new BinaryReader(ms);
      LoadUndoRedoData(br);
      undoList.Push(ms);

      FinishUndoRedo();
    }
    protected virtual void LoadUndoRedoData(BinaryReader inReader) { }
    protected virtual void SaveUndoRedoData(BinaryWriter inWriter) { }
    /// <summary>
    /// Call after each edit; it snapshots the subclass state, skips it if it is byte-identical to
    /// the current top, trims the history, and by default drops the redo chain because a new edit
    /// branches away from it.
    /// </summary>
    public void PushUndo(bool isClearRedo = true)
    {
      if (!UseUndoRedo) return;

      MemoryStream ms = new MemoryStream();
      BinaryWriter bw = new BinaryWriter(ms);
      SaveUndoRedoData(bw);
      ms.Seek(0, SeekOrigin.Begin);

      // On a Stack, First() returns the most recently pushed item, so the comparison is against
      // the current state.
      if (undoList.Count > 0 && CompareBinary(undoList.First(), ms) == 0)
      {
        Console.WriteLine("Undo not pushed (same binary) : " + undoList.Count);
        return;
      }
      undoList.Push(ms);
      Console.WriteLine("Undo pushed : " + undoList.Count);
      TrimUndoList();

      if (isClearRedo) ClearRedo();
    }

    protected virtual int UndoListMax { get { return 64; } }
    /// <summary>
    /// Keeps the newest UndoListMax snapshots and disposes older ones; a max of zero or less means
    /// no limit. Take enumerates from the top, so the kept items are pushed back in reverse to
    /// restore their order; e.g. 65 entries with max 64 lose only the oldest.
    /// </summary>
    protected void TrimUndoList()
    {
      int max = UndoListMax;
      if (max <= 0) return;

      if (undoList.Count <= max) return;
      var take = undoList.Take(max).ToArray();
      foreach (var ms in undoList.Skip(max))
        ms.Dispose();

      undoList.Clear();
      for (int i = take.Length - 1; i >= 0; i--)
        undoList.Push(take[i]);
    }

    protected void ClearUndo()
    {
      foreach (var ms in undoList)
        ms.Dispose();
      undoList.Clear();
      // Captures the present state as the new baseline, so the next edit brings the count to two
      // and makes undo available.
      PushUndo();
      ClearRedo();
    }
    protected void ClearRedo()
    {
      foreach (var ms in redoList)
        ms.Dispose();
      redoList.Clear();
    }

    /// <summary>
    /// Hook run after a snapshot has been loaded, so subclasses can refresh the UI.
    /// </summary>
    protected virtual void FinishUndoRedo() { }

    /// <summary>
    /// Rewinds both streams, then reports -1 when the lengths differ; otherwise it returns the
    /// 1-based position of the first differing byte, and 0 when the streams are identical.
    /// </summary>
    public static int CompareBinary(Stream a, Stream b)
    {
      // Both streams are left at the end or just after the first mismatch, so callers must seek
      // again before reading.
      a.Seek(0, SeekOrigin.Begin);
      b.Seek(0, SeekOrigin.Begin);
      if (a.Length != b.Length) return -1;
      for (int i = 0; i < a.Length; i++)
        if (a.ReadByte() != b.ReadByte())
          return i + 1;
      return 0;
    }

    Bitmap captionImage;
    string captionImageText;

    private void SBEditorForm_Load(object sender, EventArgs e)
    {
      if (captionImageText != null)
      {
        captionImage = CreateCaptionImage(this, captionImageText);
        CaptionImage = captionImage;
      }

      // The prev, next and save icons are replaced with gray-multiplied versions of their designer
      // images.
      sbButton_prev.Image = ControlUtils._CreateMultiplyGrayScaleImage(sbButton_prev.Image);
      sbButton_next.Image = ControlUtils._CreateMultiplyGrayScaleImage(sbButton_next.Image);
      sbButton_save.Image = ControlUtils._CreateMultiplyGrayScaleImage(sbButton_save.Image);
    }

    protected override void OnLoad(EventArgs e)
    {
      // Status-bar controls are tagged UnUse during base.OnLoad and their original tags are
      // restored afterwards. Controls whose tag was null keep the UnUse tag.
      var oldTags = new Dictionary<Control, object>();
      var allControls = ControlUtils.GetAllControlList(panel_status);
      allControls.Add(panel_status);
      foreach (Control cc in allControls)
      {
        if (cc.Tag != null) oldTags.Add(cc, cc.Tag);
        cc.Tag = ControlUtils.UseThemeColorTag.UnUse;
      }

      base.OnLoad(e);

      foreach (var t in oldTags)
        t.Key.Tag = t.Value;

      if(captionImageText == null && UseCaptionBoldFont)
        toolStripLabel_title.Font = new Font("Meiryo UI", 9, FontStyle.Bold);
    }

    public static Bitmap CreateCaptionImage(Form form, string caption)
    {
      // The font is created on first use and shared by all forms.
      if (sFont == null) sFont = new Font("Impact", 14, FontStyle.Regular);

      Bitmap src = Properties.Resources.captionNameBG;

      if (!sCaptionNameBGColor.IsEmpty)
        src = HsvColor.MultiplyColor(src, sCaptionNameBGColor);
      int width;
      using (Graphics g = form.CreateGraphics())
      {
        var size = g.MeasureString(caption, sFont);
        // Rounds the measured width and adds one pixel; e.g. 57.3 gives (int)57.8 = 57, then 58,
        // so the bitmap is 58+32 = 90 wide with 16 pixels of margin on each side.
        width = (int)(size.Width + 0.5) + 1;
      }

      Bitmap bmp = new Bitmap(width + 16 + 16, src.Height);
      using (var g = Graphics.FromImage(bmp))
      using (SolidBrush trans = new SolidBrush(Color.Transparent))
      using (TextureBrush ss = new TextureBrush(src))
      {
        using (SolidBrush text = new SolidBrush(ControlUtils.CaptionImageTextColor))
        {
          g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
          Rectangle rc = new Rectangle(0, 0, bmp.Width, bmp.Height);
          g.FillRectangle(trans, rc);
          g.FillRectangle(ss, rc);

          using (StringFormat format = new StringFormat())
          {
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            // The caption is drawn at four one-pixel offsets with the transparent brush, then once
            // at the centre with CaptionImageTextColor.
            rc.Y += 1; rc.X -= 1; g.DrawString(caption, sFont, trans, rc, format);
            rc.X += 2; g.DrawString(caption, sFont, trans, rc, format);
            rc.X -= 1; rc.Y -= 1; g.DrawString(caption, sFont, trans, rc, format);
            rc.Y += 2; g.DrawString(caption, sFont, trans, rc, format);
            rc.Y -= 1; g.DrawString(caption, sFont, text, rc, format);
          }
        }

      }
      return bmp;
    }

    private void SBEditorForm_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Esc clicks Cancel when it is usable, otherwise the close button; the key is marked handled
      // even if neither is available.
      if (CloseWithEscapeKey && e.KeyChar == 0x1b)
      {
        if (sbButton_cancel.Visible && sbButton_cancel.Enabled)
          sbButton_cancel.PerformClick();
        else if (closeButton.Visible && closeButton.Enabled)
          CloseButton_ClickedHandler(closeButton, null);
        e.Handled = true;
      }

      // Enter clicks OK only when it is visible and enabled, and the key is not marked handled.
      if (CloseWithEnterKey && e.KeyChar == '\r')
      {
        if (sbButton_ok.Visible && sbButton_ok.Enabled)
          sbButton_ok.PerformClick();
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout; the seven buttons added to panel_editorButtons here make up
    /// initial_editButtonCount, and the SetChildIndex calls set the z-order of the caption buttons,
    /// toolbar and status panels.
    /// </summary>
    private void InitializeComponent()
    {
      ComponentResourceManager resources = ControlUtils.ComponentResManFactory(typeof(SBEditorForm));
      this.toolStrip1 = new ObvoNix.SBToolStrip();
      this.toolStripLabel_title = new ObvoNix.SBToolStripLabel();
      this.sbToolStripButton_ai = new ObvoNix.SBToolStripButton();
      this.sbToolStripTextBox_Search = new ObvoNix.SBToolStripTextBox();
      this.panel_toolstrip_boarder = new System.Windows.Forms.Panel();
      this.panel_dark = new System.Windows.Forms.Panel();
      this.panel_status_button = new System.Windows.Forms.Panel();
      this.label_status = new ObvoNix.SBTelop();
      this.panel_editorButtons = new System.Windows.Forms.Panel();
      this.sbButton_yes = new ObvoNix.SBButton();
      this.sbButton_no = new ObvoNix.SBButton();
      this.sbButton_prev = new ObvoNix.SBButton();
      this.sbButton_next = new ObvoNix.SBButton();
      this.sbButton_save = new ObvoNix.SBButton();
      this.sbButton_ok = new ObvoNix.SBButton();
      this.sbButton_cancel = new ObvoNix.SBButton();
      this.panel_status = new System.Windows.Forms.Panel();
      ((System.ComponentModel.ISupportInitialize)(this.toolStrip1)).BeginInit();
      this.toolStrip1.SuspendLayout();
      this.panel_status_button.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.label_status)).BeginInit();
      this.panel_editorButtons.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_yes)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_no)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_prev)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_next)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_save)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_ok)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_cancel)).BeginInit();
      this.panel_status.SuspendLayout();
      this.SuspendLayout();
      // 
      // maximizeButton
      // 
      resources.ApplyResources(this.maximizeButton, "maximizeButton");
      this.maximizeButton.FlatAppearance.BorderSize = 0;
      this.closeButton.FlatAppearance.BorderSize = 0;
      resources.ApplyResources(this.closeButton, "closeButton");
      this.minimizeButton.FlatAppearance.BorderSize = 0;
      resources.ApplyResources(this.minimizeButton, "minimizeButton");
      // 
      // toolStrip1
      // 
      resources.ApplyResources(this.toolStrip1, "toolStrip1");
      this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel_title,
            this.sbToolStripButton_ai,
            this.sbToolStripTextBox_Search});
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
      this.toolStrip1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CommonClickThruHandler);
      // 
      // toolStripLabel_title
      // 
      this.toolStripLabel_title.CustomDrawType = ObvoNix.Util.ControlUtils.OwnerDrawType.DISABLED;
      resources.ApplyResources(this.toolStripLabel_title, "toolStripLabel_title");
      this.toolStripLabel_title.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
      this.toolStripLabel_title.Name = "toolStripLabel_title";
      this.toolStripLabel_title.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CommonClickThruHandler);
      // 
      // sbToolStripButton_ai
      // 
      resources.ApplyResources(this.sbToolStripButton_ai, "sbToolStripButton_ai");
      this.sbToolStripButton_ai.ForeColor = System.Drawing.SystemColors.ControlText;
      this.sbToolStripButton_ai.Margin = new System.Windows.Forms.Padding(0);
      this.sbToolStripButton_ai.Name = "sbToolStripButton_ai";
      // 
      // sbToolStripTextBox_Search
      // 
      this.sbToolStripTextBox_Search.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      resources.ApplyResources(this.sbToolStripTextBox_Search, "sbToolStripTextBox_Search");
      this.sbToolStripTextBox_Search.ClearIcon = global::ObvoNix.Properties.Resources._16_winClose;
      this.sbToolStripTextBox_Search.ForeColor = System.Drawing.Color.Black;
      this.sbToolStripTextBox_Search.IconY = 2;
      this.sbToolStripTextBox_Search.Name = "sbToolStripTextBox_Search";
      this.sbToolStripTextBox_Search.PlaceholderIcon = global::ObvoNix.Properties.Resources._16_find;
      this.sbToolStripTextBox_Search.PlaceholderText = null;
      // 
      // panel_toolstrip_boarder
      // 
      resources.ApplyResources(this.panel_toolstrip_boarder, "panel_toolstrip_boarder");
      this.panel_toolstrip_boarder.Name = "panel_toolstrip_boarder";
      // 
      // panel_dark
      // 
      resources.ApplyResources(this.panel_dark, "panel_dark");
      this.panel_dark.Name = "panel_dark";
      // 
      // panel_status_button
      // 
      this.panel_status_button.BackColor = System.Drawing.SystemColors.ControlDarkDark;
      this.panel_status_button.Controls.Add(this.label_status);
      this.panel_status_button.Controls.Add(this.panel_editorButtons);
      resources.ApplyResources(this.panel_status_button, "panel_status_button");
      this.panel_status_button.Name = "panel_status_button";
      // 
      // label_status
      // 
      this.label_status.BackColor = System.Drawing.SystemColors.ControlDarkDark;
      resources.ApplyResources(this.label_status, "label_status");
      this.label_status.ForeColor = System.Drawing.SystemColors.Control;
      this.label_status.Name = "label_status";
      this.label_status.TelopColor = System.Drawing.Color.White;
      this.label_status.UseThemeColor = false;
      // 
      // panel_editorButtons
      // 
      this.panel_editorButtons.Controls.Add(this.sbButton_yes);
      this.panel_editorButtons.Controls.Add(this.sbButton_no);
      this.panel_editorButtons.Controls.Add(this.sbButton_prev);
      this.panel_editorButtons.Controls.Add(this.sbButton_next);
      this.panel_editorButtons.Controls.Add(this.sbButton_save);
      this.panel_editorButtons.Controls.Add(this.sbButton_ok);
      this.panel_editorButtons.Controls.Add(this.sbButton_cancel);
      resources.ApplyResources(this.panel_editorButtons, "panel_editorButtons");
      this.panel_editorButtons.Name = "panel_editorButtons";
      // 
      // sbButton_yes
      // 
      resources.ApplyResources(this.sbButton_yes, "sbButton_yes");
      this.sbButton_yes.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(199)))), ((int)(((byte)(217)))), ((int)(((byte)(253)))));
      this.sbButton_yes.CustomDrawType = ObvoNix.Util.ControlUtils.OwnerDrawType.ROUNDED;
      this.sbButton_yes.DialogResult = System.Windows.Forms.DialogResult.Yes;
      this.sbButton_yes.Name = "sbButton_yes";
      this.sbButton_yes.UseVisualStyleBackColor = true;
      // 
      // sbButton_no
      // 
      resources.ApplyResources(this.sbButton_no, "sbButton_no");
      this.sbButton_no.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(199)))), ((int)(((byte)(217)))), ((int)(((byte)(253)))));
      this.sbButton_no.CustomDrawType = ObvoNix.Util.ControlUtils.OwnerDrawType.ROUNDED;
      this.sbButton_no.DialogResult = System.Windows.Forms.DialogResult.No;
      this.sbButton_no.Name = "sbButton_no";
      this.sbButton_no.UseVisualStyleBackColor = true;
      // 
      // sbButton_prev
      // 
      resources.ApplyResources(this.sbButton_prev, "sbButton_prev");
      this.sbButton_prev.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(199)))), ((int)(((byte)(217)))), ((int)(((byte)(253)))));
      this.sbButton_prev.CustomDrawType = ObvoNix.Util.ControlUtils.OwnerDrawType.ROUNDED;
      this.sbButton_prev.Image = global::ObvoNix.Properties.Resources._24_back;
      this.sbButton_prev.Name = "sbButton_prev";
      this.sbButton_prev.UseVisualStyleBackColor = true;
      // 
      // sbButton_next
      // 
      resources.ApplyResources(this.sbButton_next, "sbButton_next");
      this.sbButton_next.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(199)))), ((int)(((byte)(217)))), ((int)(((byte)(253)))));
      this.sbButton_next.CustomDrawType = ObvoNix.Util.ControlUtils.OwnerDrawType.ROUNDED;
      this.sbButton_next.Image = global::ObvoNix.Properties.Resources._24_next;
      this.sbButton_next.Name = "sbButton_next";
      this.sbButton_next.UseVisualStyleBackColor = true;
      // 
      // sbButton_save
      // 
      resources.ApplyResources(this.sbButton_save, "sbButton_save");
      this.sbButton_save.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(199)))), ((int)(((byte)(217)))), ((int)(((byte)(253)))));
      this.sbButton_save.CustomDrawType = ObvoNix.Util.ControlUtils.OwnerDrawType.ROUNDED;
      this.sbButton_save.Image = global::ObvoNix.Properties.Resources._24_fileSave;
      this.sbButton_save.Name = "sbButton_save";
      this.sbButton_save.UseVisualStyleBackColor = true;
      // 
      // sbButton_ok
      // 
      resources.ApplyResources(this.sbButton_ok, "sbButton_ok");
      this.sbButton_ok.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(199)))), ((int)(((byte)(217)))), ((int)(((byte)(253)))));
      this.sbButton_ok.CustomDrawType = ObvoNix.Util.ControlUtils.OwnerDrawType.ROUNDED;
      this.sbButton_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.sbButton_ok.Image = global::ObvoNix.Properties.Resources._24_dlgOK;
      this.sbButton_ok.Name = "sbButton_ok";
      this.sbButton_ok.UseVisualStyleBackColor = true;
      // 
      // sbButton_cancel
      // 
      resources.ApplyResources(this.sbButton_cancel, "sbButton_cancel");
      this.sbButton_cancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(202)))), ((int)(((byte)(215)))));
      this.sbButton_cancel.CustomDrawType = ObvoNix.Util.ControlUtils.OwnerDrawType.ROUNDED;
      this.sbButton_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.sbButton_cancel.Image = global::ObvoNix.Properties.Resources._24_dlgCANSEL;
      this.sbButton_cancel.Name = "sbButton_cancel";
      this.sbButton_cancel.UseVisualStyleBackColor = true;
      this.sbButton_cancel.Click += new System.EventHandler(this.sbButton_cancel_Click);
      // 
      // panel_status
      // 
      this.panel_status.Controls.Add(this.panel_status_button);
      this.panel_status.Controls.Add(this.panel_dark);
      resources.ApplyResources(this.panel_status, "panel_status");
      this.panel_status.Name = "panel_status";
      // 
      // SBEditorForm
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      resources.ApplyResources(this, "$this");
      this.Controls.Add(this.panel_toolstrip_boarder);
      this.Controls.Add(this.panel_status);
      this.Controls.Add(this.toolStrip1);
      this.Name = "SBEditorForm";
      this.ShowCloseButton = true;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.Load += new System.EventHandler(this.SBEditorForm_Load);
      this.Shown += new System.EventHandler(this.SBEditorForm_Shown);
      this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.SBEditorForm_KeyPress);
      this.Layout += new System.Windows.Forms.LayoutEventHandler(this.SBEditorForm_Layout);
      this.Controls.SetChildIndex(this.minimizeButton, 0);
      this.Controls.SetChildIndex(this.maximizeButton, 0);
      this.Controls.SetChildIndex(this.closeButton, 0);
      this.Controls.SetChildIndex(this.toolStrip1, 0);
      this.Controls.SetChildIndex(this.panel_status, 0);
      this.Controls.SetChildIndex(this.panel_toolstrip_boarder, 0);
      ((System.ComponentModel.ISupportInitialize)(this.toolStrip1)).EndInit();
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.panel_status_button.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.label_status)).EndInit();
      this.panel_editorButtons.ResumeLayout(false);
      this.panel_editorButtons.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_yes)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_no)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_prev)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_next)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_save)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_ok)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.sbButton_cancel)).EndInit();
      this.panel_status.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    private System.ComponentModel.IContainer components;
    private ObvoNix.SBToolStripLabel toolStripLabel_title;
    private ObvoNix.SBToolStripButton sbToolStripButton_ai;
    private ObvoNix.SBToolStrip toolStrip1;
    private System.Windows.Forms.Panel panel_toolstrip_boarder;
    private System.Windows.Forms.Panel panel_dark;
    private System.Windows.Forms.Panel panel_status_button;
    private ObvoNix.SBButton sbButton_prev;
    private ObvoNix.SBButton sbButton_next;
    /// <summary>
    /// Save, OK, cancel, yes and no are protected so subclasses can adjust them directly; prev and
    /// next are reachable only through the public properties and events.
    /// </summary>
    protected ObvoNix.SBButton sbButton_save;
    protected ObvoNix.SBButton sbButton_ok;
    protected ObvoNix.SBButton sbButton_cancel;
    private System.Windows.Forms.Panel panel_status;
    private System.Windows.Forms.Panel panel_editorButtons;
    private ObvoNix.SBTelop label_status;
    protected ObvoNix.SBButton sbButton_yes;
    protected ObvoNix.SBButton sbButton_no;
    private ObvoNix.SBToolStripTextBox sbToolStripTextBox_Search;
  }
}
