/*
 * A notice window shown when a restore fails. It closes from its button, and it opens its
 * hyperlink's address with the system handler.
 */
using System.Windows;

namespace Cleaner.Views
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
            System.Windows.Documents.Hyperlink h = sender as System.Windows.Documents.Hyperlink;

            // Only absolute URIs are opened. UseShellExecute is set to true so the address goes to
            // the default handler and is not treated as an executable path.
            if (h.NavigateUri.IsAbsoluteUri)
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(h.NavigateUri.AbsoluteUri) { UseShellExecute = true });
            }
        }
    }
}
