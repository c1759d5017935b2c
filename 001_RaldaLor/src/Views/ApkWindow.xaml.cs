/*
 * Dialog that either points the user to an APK installer or lets them go on to extraction. The
 * constructor makes it owned by the main window and keeps the file name for later. On load it
 * chooses one of two sets of localized texts, depending on what ApkHelper reports, logs which case
 * applied, and brings itself to the foreground. The action button passes the stored file to
 * PromoteUtils. The extract button closes the window with DialogResult true.
 */
using RaldaLor.Controls;
using RaldaLor.Utils;
using RaldaLor.ViewModels;
using System.Windows;


namespace RaldaLor.Views
{
    public partial class ApkWindow : Window
    {
        private readonly string file;
        public ApkWindow(string fileName)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            this.file = fileName;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A result of 0 selects the not-installed texts; any other value selects the installed
            // ones.
            if (ApkHelper.IsApkInstallerInstalled() == 0)
            {
                GAManager.SendEvent("ApkWindow", "Show", "NotInstalled", 1);
                ApkWindow_Content.Text = ResourceUtil.GetString("ApkWindow_Content_NotInstalled") +" ";
                ApkWindow_Content1.Text = ResourceUtil.GetString("ApkWindow_Content1_NotInstalled");
                ApkWindow_Content_Button.Content = ResourceUtil.GetString("ApkWindow_Content_Button_NotInstalled");
            }
            else
            {
                GAManager.SendEvent("ApkWindow", "Show", "Installed", 1);
                ApkWindow_Content.Text = ResourceUtil.GetString("ApkWindow_Content_Installed") + " ";
                ApkWindow_Content1.Text = ResourceUtil.GetString("ApkWindow_Content1_Installed");
                ApkWindow_Content_Button.Content = ResourceUtil.GetString("ApkWindow_Content_Button_Installed");

            }

            // Runs after the texts are set, so the window is already filled in when it is brought
            // to the front.
            User32.SetWindowToForegroundWithAttachThreadInput(this);
        }

        private void ApkWindow_Content_Button_Click(object sender, RoutedEventArgs e)
        {
            PromoteUtils.CheckAndShowPromoteApp(this.file);
        }

        private void Button_Extract_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is valid only on a window opened with ShowDialog, and WPF
            // throws InvalidOperationException otherwise; the caller reads true as the signal to
            // extract.
            this.DialogResult = true;
            this.Close();
        }
    }

}
