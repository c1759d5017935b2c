using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace RaldaLor.Controls
{
    /// <summary>
    /// 窗口中使用的按钮
    /// </summary>
    public class ButtonEx : Button
    {
    }

    public class ToggleButtonEx : ToggleButton
    {
    }
}
