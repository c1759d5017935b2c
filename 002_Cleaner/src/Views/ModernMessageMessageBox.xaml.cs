/*
 * A modal message box with OK and Cancel buttons, which report true or false through DialogResult
 * and close the window. Constructors without an owner centre on screen with the display name first
 * in the title. Constructors with an owner centre on that owner with the option name first.
 */
using System.Windows;

namespace Cleaner.Views
{
    /// <summary>
    /// ModernMessageMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class ModernMessageMessageBox : Window
    {
        public ModernMessageMessageBox(string msg)
        {
            InitializeComponent();
            Title = Properties.Resources.AppDisplayName + " - " + Properties.Resources.AppNameOption;
            tbContent.Text = msg;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public ModernMessageMessageBox(Window ower, string msg)
        {
            InitializeComponent();
            Title =  Properties.Resources.AppNameOption + " - " + Properties.Resources.AppDisplayName;
            Owner = ower;
            tbContent.Text = msg;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// This overload relabels the two buttons: the left text goes on btnOK and the right text
        /// goes on btnCancel.
        /// </summary>
        public ModernMessageMessageBox(string msg, string leftButtonContent, string rightButtonContent)
        {
            InitializeComponent();
            Title = Properties.Resources.AppDisplayName + " - " + Properties.Resources.AppNameOption;
            tbContent.Text = msg;
            btnOK.Content = leftButtonContent;
            btnCancel.Content = rightButtonContent;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public ModernMessageMessageBox(Window ower, string msg, string leftButtonContent, string rightButtonContent)
        {
            InitializeComponent();
            Title = Properties.Resources.AppNameOption + " - " + Properties.Resources.AppDisplayName;
            Owner = ower;
            tbContent.Text = msg;
            btnOK.Content = leftButtonContent;
            btnCancel.Content = rightButtonContent;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // WPF allows DialogResult to be set only when the window was opened with ShowDialog,
            // which then returns this value.
            this.DialogResult = false;
            Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }
    }
}
