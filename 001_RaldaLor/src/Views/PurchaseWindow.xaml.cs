/*
 * Code-behind for a purchase window whose only behavior is closing from its close button; its
 * loaded handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace RaldaLor.Views
{
    /// <summary>
    /// PurchaseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PurchaseWindow : Window
    {
        public PurchaseWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
