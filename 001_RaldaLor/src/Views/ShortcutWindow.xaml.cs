/*
 * Dialog offering up to two optional actions: creating a desktop shortcut and making the app the
 * default for suggested archive extensions. The caller sets the two public flags before showing
 * it. Each flag that is set shows its checkbox pre-checked, and a hidden checkbox is left
 * unchecked so OK ignores it. OK carries out the checked actions, reports analytics, confirms with
 * a message and closes, while Cancel closes without acting.
 */
using RaldaLor.Utils;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RaldaLor.Views
{
    /// <summary>
    /// ShortcutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ShortcutWindow : Window
    {
        public bool needtoAskSetExtDefaultApp = false;
        public bool needtoAskedCreateShort = false;

        public ShortcutWindow()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("ShortcutWindow", "Show", "Count", 1);

            if (needtoAskedCreateShort)
            {
                GAManager.SendEvent("DesktopShortcut", "Show", "Count", 1);

                setShortcutCB.Visibility = Visibility.Visible;
                setShortcutCB.IsChecked = true;

                // The config flag is set as soon as the offer is shown, whether or not the user
                // accepts it.
                ConfigManager.SetCreateShortcutFlag(true);
            }
            else
            {
                setShortcutCB.Visibility = Visibility.Collapsed;
                setShortcutCB.IsChecked = false;
            }
            if (needtoAskSetExtDefaultApp)
            {
                GAManager.SendEvent("DefaultApp", "SuggestShow", "Count", 1);
                setDefaultAppCB.Visibility = Visibility.Visible;
                setDefaultAppCB.IsChecked = true;
                // This is likewise recorded when the default-app offer is shown, not when it is
                // applied.
                ConfigManager.SetAskSetExtDefaultAppFlag(true);
            }
            else
            {
                setDefaultAppCB.Visibility = Visibility.Collapsed;
                setDefaultAppCB.IsChecked = false;
            }

            // The resource texts carry the placeholder XXX, which is replaced with the product
            // name.
            tbsetDefaultApp.Text = Properties.Resources.WinShortcutSetAsDefaultAppForArchive.Replace("XXX", UtilManager.GetProductName());
            tbCreatShortCut.Text = Properties.Resources.ShortcutWinTitle.Replace("XXX", UtilManager.GetProductName());
            tbShortCutDesc.Text = Properties.Resources.ShortcutWinDesc.Replace("XXX", UtilManager.GetProductName());
        }

        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("ShortcutWindow", "OkBtn", "Count", 1);
            if (setShortcutCB.IsChecked == true)
            {
                // True means the shortcut was created, as in the settings window.
                if (ShortcutHelper.AddCurrentAppToDesktop("BreeZip") == true)
                {
                    GAManager.SendEvent("DesktopShortcut", "Success", "Count", 1);
                }
                else
                {
                    GAManager.SendEvent("DesktopShortcut", "Fail", "Count", 1);
                }
            }
            if (setDefaultAppCB.IsChecked == true)
            {
                GAManager.SendEvent("DefaultApp", "SuggestSet", "Count", 1);
                DefaultAppManager.SetDefaultAppForSuggestExts();
            }
            // The settings-applied message shows even when neither box was checked.
            MessageBox.Show(RaldaLor.Properties.Resources.WinSettingAreApplied, UtilManager.GetProductName(), MessageBoxButton.OK, MessageBoxImage.Information);
            this.Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
