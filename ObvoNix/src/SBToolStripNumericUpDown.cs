/*
 * Hosts a WinForms NumericUpDown as a tool strip item. Minimum, Maximum and Value read and write
 * the hosted control directly, and its ValueChanged is raised again as this item's ValueChanged.
 * SBNumericUpDownToolboxItem supplies the toolbox display name and description for the item.
 */
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System;

namespace ObvoNix
{
    [ToolboxItem(typeof(SBNumericUpDownToolboxItem))]
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.All)]
    public class SBToolstripNumericUpDown : ToolStripControlHost
    {
        public decimal Minimum
        {
            get
            {
                return control.Minimum;
            }
            set
            {
                control.Minimum = value;
            }
        }

        public decimal Maximum
        {
            get
            {
                return control.Maximum;
            }
            set
            {
                control.Maximum = value;
            }
        }

        public decimal Value
        {
            get
            {
                return control.Value;
            }
            set
            {
                // NumericUpDown throws ArgumentOutOfRangeException for a value outside
                // Minimum..Maximum, so set the bounds first.
                control.Value = value;
            }
        }

        private NumericUpDown control
        {
            get
            {
                // Control is the NumericUpDown passed to the base constructor.
                return (NumericUpDown)Control;
            }
        }

        public SBToolstripNumericUpDown(): base(new NumericUpDown())
        {
            control.ValueChanged += new EventHandler(Control_ValueChanged);
        }

        public event EventHandler ValueChanged;

        private void Control_ValueChanged(object sender, EventArgs e)
        {
            // The sender passed on is the hosted NumericUpDown, not this host item.
            ValueChanged?.Invoke(sender, e);
        }
    }

    public class SBNumericUpDownToolboxItem : ToolboxItem
    {
        public SBNumericUpDownToolboxItem()
        {
        }

        public override void Initialize(Type type)
        {
            base.Initialize(type);
            // Set after base.Initialize so these values replace the ones it filled in.
            Description = "Spin numeric input";
            DisplayName = "SBToolstripNumericUpDown";
        }

    }

}
