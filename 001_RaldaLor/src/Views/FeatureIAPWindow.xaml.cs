/*
 * Code-behind for the feature purchase window; VM casts DataContext to FeatureIAPWindowViewModel
 * and returns null if none is set, since this constructor assigns nothing.
 */
using System.Windows;
using System.Windows.Controls;
using RaldaLor.ViewModels;
using System.Net.Http;
using Newtonsoft.Json;
using RaldaLor.Utils;
using RaldaLor.Controls;

namespace RaldaLor.Views
{
    /// <summary>
    /// FeatureIAPWindow.xaml 的交互逻辑
    /// </summary>

    public partial class FeatureIAPWindow
    {
        public FeatureIAPWindowViewModel VM
        {
            get => DataContext as FeatureIAPWindowViewModel;
        }
        public FeatureIAPWindow()
        {
            InitializeComponent();
        }
    }
}
