/*
 * A control type with no members of its own beyond what Control gives it.
 */
using System.Windows.Forms;

namespace ObvoNix
{
    public class SBCaptionBar : Control
    {
    }
}
