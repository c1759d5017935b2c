/*
 * Code-behind for a WPF window whose bindings come from an UnzipWindowViewModel created in the
 * constructor. Besides handling the guide button and the open-in-Explorer checkbox, it can shrink
 * itself into a borderless, transparent 50×50 box showing only the progress panel, and it stops
 * the progress ring on closing.
 */
using System.Windows;
using RaldaLor.Utils;
using RaldaLor.ViewModels;
using System.Windows.Media;
using RaldaLor.Controls;

namespace RaldaLor
{
    /// <summary>
    /// UnzipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UnzipWindow : Window
    {
        /// <summary>
        /// Null when the DataContext has been replaced by anything other than an
        /// UnzipWindowViewModel.
        /// </summary>
        public UnzipWindowViewModel VM
        {
            get
            {
                return (this.DataContext as UnzipWindowViewModel);
            }
        }

        public UnzipWindow()
        {
            this.InitializeComponent();
            this.DataContext = new UnzipWindowViewModel();
            GAManager.SendEvent("UnzipWin", "show", "Times", 1);
        }

        //-----功能方法-------
        public void SetTransParent()
        {
            // Must run before the window is first shown, because WPF refuses to change
            // AllowsTransparency afterwards, and transparency requires WindowStyle.None.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;

            normal.Visibility = Visibility.Collapsed;
            progress.Visibility = Visibility.Visible;

            Width = 50;
            Height = 50;

            this.Background = new SolidColorBrush(Colors.Transparent);

            ShowInTaskbar = false;
            progressRing.IsActive = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void UserGuideBtn_Click(object sender, RoutedEventArgs e)
        {
            UserGuideUtils.ShowUserGuide(UserGuideType.Extract, "UnzipWindow");
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            progressRing.IsActive = false;
        }

        private void IsOpenExploreChbox_Click(object sender, RoutedEventArgs e)
        {
            ConfigManager.SetOpenInExplore(this.VM.IsOpenInExplore);
        }
    }
}
