/*
 * Password prompt for an archive. The caller may preset Password, shows the window as a dialog,
 * and reads Password and DialogResult after it closes. pwd_box and text_box copy into each other
 * on key release, and picking an entry from the password combo box fills both. Remember-password
 * is limited to paid users through StoreManager, both at load and on every toggle; a refused
 * toggle opens the purchase window.
 */
using RaldaLor.Controls;
using RaldaLor.Properties;
using RaldaLor.Utils;
using RaldaLor.ViewModels;
using RaldaLor.Views;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RaldaLor
{
    /// <summary>
    /// UnzipPasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UnzipPasswordWindow : Window
    {
        /// <summary>
        /// Input and output: a non-blank value set before load prefills both boxes, OK sets it to
        /// the typed text, and Abort sets it to empty.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Null when DataContext holds something other than an ArchivePasswordInfoViewModel.
        /// </summary>
        private ArchivePasswordInfoViewModel VM => this.DataContext as ArchivePasswordInfoViewModel;

        public UnzipPasswordWindow()
        {
            InitializeComponent();
            this.DataContext = new ArchivePasswordInfoViewModel();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            User32.SetWindowToForegroundWithAttachThreadInput(this);

            // A preset password ticks remember and enables OK. Otherwise the stored remember
            // setting is shown, and OK stays disabled until PasswordChanged sees input.
            if (!string.IsNullOrWhiteSpace(Password))
            {
                text_box.Text = Password;
                pwd_box.Password = Password;

                checkBoxRememberPassword.IsChecked = true;
                ButtonOK.IsEnabled = true;
            }
            else
            {
                checkBoxRememberPassword.IsChecked = ConfigManager.IsUnzipSavePassword();
                ButtonOK.IsEnabled = false;

                //防止非付费用户开启了，一直是开启状态，故需要关闭！
                if(checkBoxRememberPassword.IsChecked == true && !CouldUserAddNewCachedPassword())
                {
                    checkBoxRememberPassword.IsChecked = false;
                }
            }

            pwd_box.Focus();

            // The handlers are attached only after the initial IsChecked values are set, so
            // loading neither saves the setting nor opens the purchase window.
            checkBoxRememberPassword.Checked += checkBoxRememberPassword_Checked;
            checkBoxRememberPassword.Unchecked += checkBoxRememberPassword_Checked;
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("UnzipPasswdWin", "OkBtn", "Times", 1);
            Password = pwd_box.Password;
            // Blank or whitespace-only input is refused with a warning and the box is cleared,
            // leaving the window open with DialogResult unset.
            if (!string.IsNullOrWhiteSpace(Password))
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_UnzipPasswordWarn1, "", MessageBoxButton.OK);
                pwd_box.Password = "";
                pwd_box.Focus();
            }
        }

        private void AbortBtn_Click(object sender, RoutedEventArgs e)
        {
            Password = "";
            this.DialogResult = false;
            this.Close();
        }

        private void pwd_box_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Copies the masked box into the plain one on each key release; text_box_KeyUp does
            // the reverse.
            text_box.Text = pwd_box.Password;
        }

        private void text_box_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            pwd_box.Password = text_box.Text;
        }

        private void checkBoxRememberPassword_Checked(object sender, RoutedEventArgs e)
        {
            //防止非付费用户开启了，一直是开启状态，故需要关闭！
            if (checkBoxRememberPassword.IsChecked == true && !CouldUserAddNewCachedPassword())
            {
                // Unticking here raises Unchecked, which re-enters this method, takes the else
                // branch and saves false.
                checkBoxRememberPassword.IsChecked = false;
                IAPUtils.ShowPurchaseWindows("UnzipWinRememberPassword");
            }
            else
            {
                ConfigManager.SetUnzipSavePassword(checkBoxRememberPassword.IsChecked.Value);
            }
        }

        private void PasswordMgmtBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("UnzipPasswdWin", "PasswordManager", "Times", 1);
            var passwordMgmtWindow = new PasswordMgmtWindow();
            // The manager is centred on and owned by the main window only when that window exists
            // and is visible; Show opens it without blocking this dialog.
            if (Application.Current.MainWindow != null &&
                Application.Current.MainWindow.IsVisible)
            {
                passwordMgmtWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                passwordMgmtWindow.Owner = Application.Current.MainWindow;
            }
            else
            {
                passwordMgmtWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            passwordMgmtWindow.VM.RequriedPasswordMgmtState = PasswordMgmtWindowState.EditPassword;
            passwordMgmtWindow.from = "UnzipWin";
            passwordMgmtWindow.Show();
        }

        private void checkBoxDropDown_Checked(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PasswordMgmt", "UnzipLoadFromPasswordMgmt", "Times", 1);
            VM.LoadPassword();
        }

        private void Password_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast yields null when the selection is cleared, and that case is skipped.
            var passwordInfo = (ArchivePasswordInfoViewModel.ArchivePasswordInfo)Password_ComboBox.SelectedItem;
            if (passwordInfo != null)
            {
                GAManager.SendEvent("PasswordMgmt", "UnzipChooseFromPasswordMgmt", passwordInfo.PasswordType.ToString(), 1);
                Password = passwordInfo.Password;
                text_box.Text = passwordInfo.Password;
                pwd_box.Password = passwordInfo.Password;
            }
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Keeps Password and the OK button in step with pwd_box, so clearing the box disables
            // OK.
            Password = pwd_box.Password;
            ButtonOK.IsEnabled = !string.IsNullOrWhiteSpace(Password);
        }

        private ArchiveCachedPasswordViewModel ArchiveCachedPasswordVM { get => GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ArchiveCachedPasswordViewModel>(); }

        /// <summary>
        /// 该用户是否可以继续添加新的记忆密码
        /// </summary>
        /// <returns></returns>
        private bool CouldUserAddNewCachedPassword()
        {
            // Only users that StoreManager reports as paid may turn remember-password on.
            if (StoreManager.Instance.IsPaidUser())
            {
                return true;
            }
            return false;
        }
    }
}
