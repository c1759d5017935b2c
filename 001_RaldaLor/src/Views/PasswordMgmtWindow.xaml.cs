/*
 * Code-behind for the password manager window. It creates its own view model as DataContext and
 * listens for the view model's close request, which it turns into a DialogResult or a plain Close
 * on the dispatcher. On load it applies the requested management state. On closing it asks for
 * confirmation when the view model reports unsaved edits.
 */
using RaldaLor.Controls;
using RaldaLor.Properties;
using RaldaLor.Utils;
using RaldaLor.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RaldaLor.Views
{
    /// <summary>
    /// PasswordMgmtWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordMgmtWindow : Window
    {
        /// <summary>
        /// This is null if DataContext is set to an object of another type.
        /// </summary>
        public PasswordMgmtWindowViewModel VM
        {
            get
            {
                return this.DataContext as PasswordMgmtWindowViewModel;
            }
        }

        /// <summary>
        /// Sent as the label of the analytics show event, so callers set it before showing the
        /// window.
        /// </summary>
        public string from = "MainWin";
        public PasswordMgmtWindow()
        {
            InitializeComponent();
            this.DataContext = new PasswordMgmtWindowViewModel();
            // The subscription must come after the DataContext assignment, because VM reads
            // DataContext and would be null before it.
            VM.PropertyChanged += VM_PropertyChanged;
        }

        /// <summary>
        /// The view model asks to close through IsWinClose and sets DialogResult just after, so the
        /// close runs once the command has finished. A window shown without ShowDialog takes no
        /// DialogResult.
        /// </summary>
        private void VM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(VM.IsWinClose) && VM.IsWinClose)
            {
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    try
                    {
                        // A new DialogResult closes a modal window by itself
                        if (this.DialogResult != VM.DialogResult)
                        {
                            this.DialogResult = VM.DialogResult;
                            return;
                        }
                    }
                    catch (System.InvalidOperationException)
                    {
                    }
                    // Reached when the DialogResult already matches the view model's value or
                    // could not be set.
                    this.Close();
                }));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PasswordMgmtWin", "Show", from, 1);
            // The requested state is applied only once the window has loaded.
            VM.CurPasswordMgmtState = VM.RequriedPasswordMgmtState;
            showAllPasswordCB.IsChecked = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (VM.IsContentEdited)
            { 
                string title = Properties.Resources.PasswordManagerLabDesc;                
                string info = Properties.Resources.PasswordUnsavedWinTextDescTag;
                MessageBoxButton btns = MessageBoxButton.YesNo;
                // Any answer other than Yes keeps the window open. Closing through DialogResult
                // also raises this event, so the prompt covers that path too.
                if (MessageBox.Show(info, title, btns) != MessageBoxResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }

            }
            e.Cancel = false;
        }

        private void savedPasswordListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Keeps the newly selected item scrolled into view.
            savedPasswordListView.ScrollIntoView(savedPasswordListView.SelectedItem);
        }

        private void UserGuideBtn_Click(object sender, RoutedEventArgs e)
        {
            UserGuideUtils.ShowUserGuide(UserGuideType.PasswordMgmt, "PasswordManagerWindow");
        }
    }
}
