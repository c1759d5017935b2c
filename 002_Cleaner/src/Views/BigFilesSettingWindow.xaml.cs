/*
 * Window whose constructor only loads its XAML-defined content through InitializeComponent, adding
 * no behaviour of its own.
 */
using Cleaner.Utils;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;

namespace Cleaner.Views
{
    /// <summary>
    /// Interaction logic for BigFilesSettingWindow.xaml
    /// </summary>
    public partial class BigFilesSettingWindow : Window
    {
        public BigFilesSettingWindow()
        {
            InitializeComponent();
        }
    }
}
