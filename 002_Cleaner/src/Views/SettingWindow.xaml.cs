/*
 * Code-behind for the settings window, which only loads its XAML-defined content.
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
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();
        }
    }
}
