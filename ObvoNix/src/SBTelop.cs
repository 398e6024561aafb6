using System.Drawing;

namespace ObvoNix
{
    /// <summary>
    /// Status line label: a telop text replaces the text and is shown in TelopColor.
    /// </summary>
    public class SBTelop : SBLabel
    {
        public Color TelopColor { get; set; }

        public string TelopText
        {
            get { return Text; }
            set
            {
                ForeColor = TelopColor;
                Text = value;
            }
        }
    }
}
