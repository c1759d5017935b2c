/*
 * Asks how to open an executable found in an archive. OK means extract the whole archive and
 * Cancel means extract only the executable. Each button saves a setting and leaves its choice in
 * the public field for the caller to read after the window closes.
 */
using RaldaLor.Controls;
using System.Windows;
using System.Windows.Controls;

namespace RaldaLor.Views
{
    /// <summary>
    /// OpenExeSetting.xaml 的交互逻辑
    /// </summary>
    public partial class OpenExeSettingWindow : Window
    {
        /// <summary>
        /// The value is 0 after OK and 1 after Cancel. If the window is closed any other way, it
        /// keeps its starting value of 2.
        /// </summary>
        public int OpenExeInArchiveWay = 2;

        public OpenExeSettingWindow()
        {
            InitializeComponent();
            GAManager.SendEvent(nameof(OpenExeSettingWindow), "Show", "Times");
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // With the box checked, the chosen way (0 here, 1 for Cancel) is saved through
            // ConfigManager. Unchecked saves 2 for either button.
            if (checkBox.IsChecked.Value)
            {
                GAManager.SendEvent(nameof(OpenExeSettingWindow), "Checked", "Times");
                ConfigManager.SetOpenExeInArchiveWay(0);
            }
            else
            {
                GAManager.SendEvent(nameof(OpenExeSettingWindow), "UnChecked", "Times");
                ConfigManager.SetOpenExeInArchiveWay(2);
            }
            GAManager.SendEvent(nameof(OpenExeSettingWindow), "ExtractAllArchive", "Times");
            OpenExeInArchiveWay = 0;
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox.IsChecked.Value)
            {
                GAManager.SendEvent(nameof(OpenExeSettingWindow), "Checked", "Times");
                ConfigManager.SetOpenExeInArchiveWay(1);
            }
            else
            {
                GAManager.SendEvent(nameof(OpenExeSettingWindow), "UnChecked", "Times");
                ConfigManager.SetOpenExeInArchiveWay(2);
            }
            GAManager.SendEvent(nameof(OpenExeSettingWindow), "ExtractExeOnly", "Times");
            OpenExeInArchiveWay = 1;
            Close();
        }
    }
}
