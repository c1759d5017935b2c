/*
 * Collects a new archive password with a confirmation field and hands it back through password_zip
 * when the dialog closes with DialogResult true. Each PasswordBox has a plain TextBox twin kept in
 * sync on key release, and choosing a saved password from the combo box fills all four fields at
 * once. The remember-password checkbox is stored through ConfigManager but stays on only for paid
 * users; for other users it is turned back off, and ticking it opens a purchase window.
 */
using RaldaLor.Utils;
using RaldaLor.ViewModels;
using RaldaLor.Views;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RaldaLor
{
    public partial class ZipPasswordWindow : Window
    {
        private ArchivePasswordInfoViewModel VM { get { return DataContext as ArchivePasswordInfoViewModel; } }
        /// <summary>
        /// Stays "" unless OK is pressed with a non-empty password that matches its confirmation;
        /// Cancel resets it to "".
        /// </summary>
        public string password_zip = "";

        public ZipPasswordWindow()
        {
            this.InitializeComponent();
            this.DataContext = new ArchivePasswordInfoViewModel();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The saved value is applied before the handlers below are attached, so loading it
            // does not run the save logic.
            checkBoxRememberPassword.IsChecked = ConfigManager.IsZipSavePassword();
            checkBoxRememberPassword.Checked += new RoutedEventHandler(checkBoxRememberPassword_Checked);
            checkBoxRememberPassword.Unchecked += new RoutedEventHandler(checkBoxRememberPassword_Checked);

            // Starts disabled; PasswordChanged enables it only when both password boxes are
            // non-empty.
            ButtonOK.IsEnabled = false;

            passwdText.Focus();

            // For a non-paid user with the setting saved as on, this uncheck fires the Unchecked
            // handler attached above, which stores false and opens no purchase window.
            if (checkBoxRememberPassword.IsChecked == true && CouldUserAddNewCachedPassword() == false)
            {
                checkBoxRememberPassword.IsChecked = false;
            }
        }

        // ok
        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("ZipPasswdWin", "OkBtn", "Times", 1);

            string pwd = passwdText.Password;
            string pwd_confirm = passwdConfirmText.Password;
            // Empty or mismatched input, for example "abc" against "abd", shows a warning and
            // clears both boxes so the user has to retype both.
            if (pwd.Length > 0 && pwd.Equals(pwd_confirm))
            {
                this.password_zip = pwd;
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                MessageBox.Show(Properties.Resources.Msg_ZipPasswordWarn1, "", MessageBoxButton.OK);
                passwdText.Password = "";
                passwdConfirmText.Password = "";

                passwdText.Focus();
            }
        }

        // cancel
        private void abortBtn_Click(object sender, RoutedEventArgs e)
        {
            password_zip = "";
            this.DialogResult = false;
            this.Close();
        }

        //PasswordBox1输入，TextBox1的内容相应变化
        private void pwd_box_KeyUp(object sender, KeyEventArgs e)
        {
            // Password box and text box copy each other on every key release, in both directions,
            // so whichever one the user types in, both hold the same text.
            text_box.Text = passwdText.Password;
        }
        private void pwdConfirm_box_KeyUp(object sender, KeyEventArgs e)
        {
            textConfirm_box.Text = passwdConfirmText.Password;
        }

        private void text_box_KeyUp(object sender, KeyEventArgs e)
        {
            passwdText.Password = text_box.Text;
        }
        private void textConfirm_box_KeyUp(object sender, KeyEventArgs e)
        {
            passwdConfirmText.Password = textConfirm_box.Text;
        }

        #region //记住密码
        //设置压缩文件密码窗口，勾选“记住密码”开关
        private void checkBoxRememberPassword_Checked(object sender, RoutedEventArgs e)
        {

            // Handles both Checked and Unchecked. Reverting IsChecked to false re-enters this
            // method through Unchecked, which saves false; the purchase window opens after that,
            // and the return skips a second save.
            if (checkBoxRememberPassword.IsChecked == true && CouldUserAddNewCachedPassword() == false)
            {
                checkBoxRememberPassword.IsChecked = false;

                IAPUtils.ShowPurchaseWindows("ZipWinRememberPassword");
                return;
            }


            ConfigManager.SetZipSavePassword((bool)checkBoxRememberPassword.IsChecked);
        }
        #endregion //记住密码

        #region 缓存密码


        private RaldaLor.ViewModels.ArchiveCachedPasswordViewModel ArchiveCachedPasswordVM
        {
            get
            {
                return GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ArchiveCachedPasswordViewModel>();
            }
        }

        private void PasswordMgmtBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("ZipPasswdWin", "PasswordManager", "Times", 1);

            PasswordMgmtWindow passwordMgmtWindow = new PasswordMgmtWindow();
            // The dialog is owned by and centred on the main window only when one exists and is
            // visible; otherwise it is centred on the screen.
            if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible == true)
            {
                passwordMgmtWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                passwordMgmtWindow.Owner = Application.Current.MainWindow;
            }
            else
            {
                passwordMgmtWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            passwordMgmtWindow.VM.RequriedPasswordMgmtState = PasswordMgmtWindowState.EditPassword;
            passwordMgmtWindow.from = "ZipWin";
            // Modal, so this dialog waits until password management is closed.
            passwordMgmtWindow.ShowDialog();
        }
        private void checkBoxDropDown_Checked(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PasswordMgmt", "ZipLoadFromPasswordMgmt", "Times", 1);

            // Runs each time the drop-down toggle is checked, so the list is reloaded on every
            // opening.
            VM.LoadPassword();
        }

        private void Password_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ArchivePasswordInfoViewModel.ArchivePasswordInfo archivePasswordInfo = (ArchivePasswordInfoViewModel.ArchivePasswordInfo)Password_ComboBox.SelectedItem;
            // SelectedItem is null when the selection is cleared, and the fields are left
            // unchanged then.
            if (archivePasswordInfo != null)
            {
                GAManager.SendEvent("PasswordMgmt", "ZipChooseFromPasswordMgmt", archivePasswordInfo.PasswordType.ToString(), 1);

                // All four fields get the same value, so the confirmation matches and OK can
                // succeed.
                text_box.Text = archivePasswordInfo.Password;
                passwdText.Password = archivePasswordInfo.Password;
                textConfirm_box.Text = archivePasswordInfo.Password;
                passwdConfirmText.Password = archivePasswordInfo.Password;
            }
        }
        #endregion 缓存密码
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.ButtonOK.IsEnabled = !string.IsNullOrEmpty( passwdText.Password) && !string.IsNullOrEmpty(passwdConfirmText.Password);
        }
        private bool CouldUserAddNewCachedPassword()
        {
            // Only paid users may switch on remembering passwords.
            if (StoreManager.Instance.IsPaidUser())
            {
                return true;
            }

            return false;
        }
    }
}
