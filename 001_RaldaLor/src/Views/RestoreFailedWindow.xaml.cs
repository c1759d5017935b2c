/*
 * Code-behind for a window that reports a failed restore, with a close button and a link the user
 * can open.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace RaldaLor.Views
{
    /// <summary>
    /// RestoreFailedWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RestoreFailedWindow : Window
    {
        public RestoreFailedWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void restoreLnk_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            // Only absolute links are opened. UseShellExecute hands the address to the shell, so
            // the default handler opens it.
            if (link.NavigateUri.IsAbsoluteUri == true)
            {
                Process.Start(new ProcessStartInfo(link.NavigateUri.AbsoluteUri) { UseShellExecute = true });
            }
        }
    }
}
