using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RaldaLor.Controls
{
    /// <summary>
    /// The button the windows use
    /// </summary>
    public class ButtonEx : Button
    {
    }

    public class ToggleButtonEx : ToggleButton
    {
    }
}
