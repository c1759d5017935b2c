/*
 * Code-behind for the main window. On load it resets the view model to Idle, binds the report
 * element's visibility to Status, and starts a scan. On closing it runs StopCMD.
 */
using Cleaner.Controls;
using Cleaner.Models;
using Cleaner.UserControls;
using Cleaner.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Cleaner.Views
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (this.DataContext is MainViewModel model)
            {
                // The pattern match skips the stop when there is no MainViewModel.
                model.StopCMD.Execute(null);
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // The `as` cast yields null when the DataContext is not a MainViewModel, and the next
            // line would then throw.
            MainViewModel model = this.DataContext as MainViewModel;

            model.Status = ScanStatus.Idle; 
            

            // The binding is built in code, through a converter, so the report's visibility
            // follows Status from Idle onward.
            Binding reportVisibilityBinding = new Binding();
            reportVisibilityBinding.Source = model;
            reportVisibilityBinding.Path = new PropertyPath("Status");
            reportVisibilityBinding.Converter = new Converter.ScanSuccToVisibleConverter();
            this.report.SetBinding(UIElement.VisibilityProperty, reportVisibilityBinding);


            // The scan starts only after the binding exists, so the report reacts to every status
            // change.
            model.StartCMD.Execute(null);


            this.Title = Properties.Resources.AppNameOption + " - " + Properties.Resources.AppDisplayName;

        }
    }
}
