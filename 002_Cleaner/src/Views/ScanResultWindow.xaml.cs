/*
 * Code-behind for the scan result window, which only loads its XAML-defined content.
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
    /// ScanResultWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ScanResultWindow : Window
    {
        public ScanResultWindow()
        {
            InitializeComponent();
        }
    }
}
