/*
 * A ToolStripControlHost that wraps an SBTextBox created without a border and passes a chosen set
 * of its properties, two methods and its TextChanged event straight through. Every forwarding
 * member reaches the box through the SBTextBox property, so placeholder, clear icon, wheel
 * forwarding and theme color behavior all come from SBTextBox itself. Nothing is stored on the
 * host except UseThemeImage.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms.Design;

namespace ObvoNix
{
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.All)]
    public class SBToolStripTextBox : ToolStripControlHost
    {
        [DefaultValue(true)]
        public bool UseThemeImage { get; set; } = true;

        public SBToolStripTextBox()
            : base(CreateSBTextBox())
        {
        }

        /// <summary>
        /// The box has to exist before the base constructor runs, so it is built in a static
        /// method. The object initializer runs after the SBTextBox constructor, so BorderStyle None
        /// replaces the FixedSingle that the constructor may set under theme colors.
        /// </summary>
        private static SBTextBox CreateSBTextBox()
        {
            return new SBTextBox
            {
                BorderStyle = BorderStyle.None
            };
        }

        // ※ SBTextBox をラップしてるので、プロパティなどは主なものに絞ってる
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SBTextBox SBTextBox
        {
            // Control is the box passed to the base constructor, so the cast finds an SBTextBox.
            get { return Control as SBTextBox; }
        }

        [DefaultValue("")]
        public new string Text
        {
            get { return SBTextBox.Text; }
            set { SBTextBox.Text = value; }
        }


        public int TextLength
        {
            get { return SBTextBox.TextLength; }
        }

        [DefaultValue(typeof(HorizontalAlignment), "Left")]
        public HorizontalAlignment TextAlign
        {
            get { return SBTextBox.TextAlign; }
            set { SBTextBox.TextAlign = value; }
        }

        [DefaultValue(false)]
        public bool ReadOnly
        {
            get { return SBTextBox.ReadOnly; }
            set { SBTextBox.ReadOnly = value; }
        }

        /// <summary>
        /// 32767 is the stock TextBox MaxLength, matching what the box starts with.
        /// </summary>
        [DefaultValue(32767)]
        public int MaxLength
        {
            get { return SBTextBox.MaxLength; }
            set { SBTextBox.MaxLength = value; }
        }

        [DefaultValue(false)]
        public bool Multiline
        {
            get { return SBTextBox.Multiline; }
            set { SBTextBox.Multiline = value; }
        }

        [DefaultValue(true)]
        public new bool AutoSize
        {
            get { return base.AutoSize; }
            set { base.AutoSize = value; }
        }

        [Browsable(true)]
        [Category("Additional")]
        [Description("文字列を指定すると、テキスト未入力の場合に表示されます。")]
        public string PlaceholderText
        {
            get
            {
                return SBTextBox.PlaceholderText;
            }
            set
            {
                SBTextBox.PlaceholderText = value;
            }
        }

        [Browsable(true)]
        [Category("Additional")]
        [Description("アイコンを指定すると、テキスト未入力の場合に表示されます。")]
        public Bitmap PlaceholderIcon
        {
            get
            {
                return SBTextBox.PlaceholderIcon;
            }
            set
            {
                SBTextBox.PlaceholderIcon = value;
            }
        }

        [Browsable(true)]
        [Category("Additional")]
        [Description("アイコンを指定すると、テキスト入力済みの場合に、テキストをクリアするボタンとして表示されます。")]
        public Bitmap ClearIcon
        {
            get
            {
                return SBTextBox.ClearIcon;
            }
            set
            {
                SBTextBox.ClearIcon = value;
            }
        }

        [Browsable(true)]
        [Category("Additional")]
        [Description("アイコンの描画開始Xを指定できます。")]
        [DefaultValue(0)]
        public int IconX
        {
            get
            {
                return SBTextBox.IconX;
            }
            set
            {
                SBTextBox.IconX = value;
            }
        }

        [Browsable(true)]
        [Category("Additional")]
        [Description("アイコンの描画開始Yを指定できます。")]
        [DefaultValue(0)]
        public int IconY
        {
            get
            {
                return SBTextBox.IconY;
            }
            set
            {
                SBTextBox.IconY = value;
            }
        }

        [Browsable(true)]
        [Category("Additional")]
        [Description("ホイールによるスクロールイベントを無視するかどうかを設定します")]
        [DefaultValue(false)]
        public bool IgnoreMouseWheel
        {
            get
            {
                return SBTextBox.IgnoreMouseWheel;
            }
            set
            {
                SBTextBox.IgnoreMouseWheel = value;
            }
        }

        [DefaultValue(true)]
        public bool UseThemeColor
        {
            // SBTextBox reads UseThemeColor only in its constructor and in EndInit. A value set
            // here affects the colors only through a later EndInit on the box.
            get
            {
                return SBTextBox.UseThemeColor;
            }
            set
            {
                SBTextBox.UseThemeColor = value;
            }
        }

        public void SelectAll()
        {
            SBTextBox.SelectAll();
        }

        public void Clear()
        {
            SBTextBox.Clear();
        }

        /// <summary>
        /// Handlers are attached to the box itself, so the sender they receive is the SBTextBox,
        /// not this host.
        /// </summary>
        public event EventHandler TextChanged
        {
            add
            {
                SBTextBox.TextChanged += value;
            }
            remove
            {
                SBTextBox.TextChanged -= value;
            }
        }
    }
}
