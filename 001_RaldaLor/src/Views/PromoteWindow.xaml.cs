/*
 * Shows an offer for another app tied to a file extension and records analytics for load, download
 * and the "don't show again" checkbox. Callers set ext and app before showing the window. Every
 * event label joins the two, so ext "x" with app PDFX gives "xPDFX".
 */
using RaldaLor.Utils;
using System.Windows;
using System.Windows.Controls;

namespace RaldaLor.Views
{
    /// <summary>
    /// PromoteWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PromoteWindow : Window
    {
        public string ext = "";
        public PromoteApp app = PromoteApp.PDFX;

        public PromoteWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string action = ext + app.ToString();
            GAManager.SendEvent("PromoteWindow", "Loaded", action, 1);
        }

        private void NoShowCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            string action = ext + app.ToString();
            GAManager.SendEvent("PromoteWindow", "Checked", action, 1);
            // Checking the box stores true for this extension and app pair; unchecking it stores
            // false.
            ConfigManager.SetExtShowPromote(ext, app.ToString(), true);
        }

        private void NoShowCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            string action = ext + app.ToString();
            GAManager.SendEvent("PromoteWindow", "Unchecked", action, 1);
            ConfigManager.SetExtShowPromote(ext, app.ToString(), false);
        }

        private void promoteBtn_Click(object sender, RoutedEventArgs e)
        {
            string action = ext + app.ToString();
            GAManager.SendEvent("PromoteWindow", "Download", action, 1);
            PromoteUtils.JumpToStore(app);
        }
    }
}
