/*
 * Code-behind for a purchase window whose only action is closing itself from closeBtn; its Loaded
 * handler does nothing.
 */
using GoogleAnalyticsTracker.Simple;
using System.Windows;
using Cleaner.Controls;
using Cleaner.Utils;
using Cleaner.ViewModel;
using Windows.Services.Store;
using Windows.System;

namespace Cleaner.Views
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
