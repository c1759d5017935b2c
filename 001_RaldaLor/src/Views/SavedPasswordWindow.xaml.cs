/*
 * Dialog for entering a password and an optional display name. Callers set Password and
 * DisplayName before showing it and read them back after ShowDialog. OK with a non-blank password
 * returns true, and Abort returns false with both values cleared.
 */
using RaldaLor.Properties;
using System.Windows;
using System.Windows.Controls;

namespace RaldaLor.Views
{
    /// <summary>
    /// SavedPasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SavedPasswordWindow : Window
    {
        public string Password { get; set; }
        public string DisplayName { get; set; }

        public SavedPasswordWindow()
        {
            InitializeComponent();
            pwdTB.Focus();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            pwdTB.Text = this.Password;
            displayNameTB.Text = this.DisplayName;
            GAManager.SendEvent("SavedPasswordWindow", "Show", "Times", 1);
        }

        private void OKBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("SavedPasswordWindow", "OkBtn", "Times", 1);
            this.Password = pwdTB.Text;
            // A blank password keeps the dialog open, shows a warning and clears the box for
            // another try.
            if (!string.IsNullOrWhiteSpace(this.Password))
            {
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                 MessageBox.Show(Properties.Resources.Msg_UnzipPasswordWarn1, Properties.Resources.PasswordListHeadDesc, MessageBoxButton.OK);
                 pwdTB.Text = "";
                 pwdTB.Focus();
            }
            
            // This still runs after the close call, because the handler finishes before ShowDialog
            // returns, so the caller sees the name. A blank name is stored as an empty string.
            if (!string.IsNullOrWhiteSpace(displayNameTB.Text))
            {
                this.DisplayName = displayNameTB.Text;
            }
            else
            {
                this.DisplayName = "";
            }
        }

        private void AbortBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Password = "";
            this.DisplayName = "";
            this.DialogResult = false;
            this.Close();   
        }
    }
}
