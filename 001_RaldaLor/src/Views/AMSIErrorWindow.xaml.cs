/*
 * Shows a window whose code-behind only loads its XAML and closes the window when closeBtn_Click
 * runs.
 */
using System.Windows;


namespace RaldaLor.Views
{
    /// <summary>
    /// Interaction logic for AMSIErrorWindow.xaml
    /// </summary>

    public partial class AMSIErrorWindow : Window
    {

        public AMSIErrorWindow()
        {
            
            InitializeComponent();
        }

    
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }

}
