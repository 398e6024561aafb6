/*
 * Declares the contracts that themed tool strip items and buttons implement, so code can read and
 * replace their images and drawing settings without knowing the concrete control type.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace ObvoNix.Util
{
    //ToolStrip専用処理
    internal interface IToolStripItem
    {
        Image GetThemeImage();
        void SetThemeImage(Image image);

        /// <summary>
        /// DefaultValue only tells the designer which value counts as default for serialization and
        /// reset, so implementers must still initialize the property to true themselves.
        /// </summary>
        [DefaultValue(true)]
        bool UseThemeImage { get; set; }
    }

    public interface ISBButton
    {
        // ここから

        [DefaultValue(typeof(ControlUtils.OwnerDrawType), "DISABLED")]
        ControlUtils.OwnerDrawType CustomDrawType { get; set; }

        [DefaultValue(typeof(ToolStripItemImageScaling), "None")]
        ToolStripItemImageScaling ImageScaling { get; set; }

        [DefaultValue(ContentAlignment.MiddleLeft)]
        ContentAlignment ExTextAlign { get; set; }

        // ここまでと　CutomToolStripButtonTheme

        //カスタムテーマが作りにくい
        Image Image { get; set; }

        // Button Checked使用を想定
        bool Checked{ get; set; }

        [DefaultValue(true)]
        bool UseThemeImage { get; set; }

        /// <summary>
        /// This is the same image get/set pair as in IToolStripItem, so an image can be swapped
        /// through either interface.
        /// </summary>
        Image GetThemeImage();
        void SetThemeImage(Image image);
    }
}
