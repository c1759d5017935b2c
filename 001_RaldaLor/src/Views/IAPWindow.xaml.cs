/*
 * Code-behind for the purchase window; VM returns DataContext as an IAPWindowViewModel, or null,
 * because this constructor sets no DataContext itself.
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
    /// IAPWindow.xaml 的交互逻辑
    /// </summary>

    public partial class IAPWindow
    {
        public IAPWindowViewModel VM
        {
            get => DataContext as IAPWindowViewModel;
        }
        public IAPWindow()
        {
            InitializeComponent();
        }
    }
}
