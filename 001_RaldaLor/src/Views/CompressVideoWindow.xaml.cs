/*
 * Code-behind for the video compression window, which creates a CompressVideoViewModel as its
 * DataContext and handles the per-item list buttons. Each button stores a file path in its Tag.
 * The open handler opens that path through FileUtils, the folder handler selects it in Explorer
 * through ExplorerUtils, and the delete handler removes the entry with that SourcePath from
 * VM.CompressVideosList. A null Tag, or one whose text is empty, leaves each handler doing
 * nothing.
 */
using RaldaLor.ViewModels;
using RaldaLor.Models;
using System.Windows.Controls;
using System.Linq;
using RaldaLor.Utils;
using RaldaLor.Controls;

namespace RaldaLor.Views
{
    /// <summary>
    /// Interaction logic for CompressVideoWindow.xaml
    /// </summary>
    public partial class CompressVideoWindow
    {
     
        /// <summary>
        /// Returns null when DataContext is anything other than a CompressVideoViewModel.
        /// </summary>
        public CompressVideoViewModel VM
        {
            get => DataContext as CompressVideoViewModel;
        }
        public CompressVideoWindow()
        {
            InitializeComponent();
            DataContext = new CompressVideoViewModel();
        }
        private void OpenFileBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            try
            {
                // Senders that are not Buttons fall through the pattern match and are ignored.
                if ((sender is Button button)
                   &&
                    button.Tag is object obj
                   &&
                   !string.IsNullOrEmpty(obj.ToString())
                   )
                {
                    FileUtils.OpenFile(obj.ToString());
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// The handler is async void as an event handler must be, so the UI thread stays free while
        /// ExplorerUtils works.
        /// </summary>
        private async void OpenDirBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // This direct cast throws for a sender that is not a Button.
            var path = ((Button)sender).Tag;
            if (
                path != null
                &&
                !string.IsNullOrEmpty(path.ToString())
                )
            {
                await ExplorerUtils.SelectItemInExplorerAsync(path.ToString());
            }
        }

        private void DeleteReordBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button button = (Button)sender;
            var tagPath = button.Tag;
            if (
                tagPath != null
                &&
                !string.IsNullOrEmpty(tagPath.ToString())
                )
            {
                // Only the first item whose SourcePath equals the Tag text is removed; an item
                // with no match leaves the list unchanged.
                var model = this.VM.CompressVideosList.FirstOrDefault(x => x.SourcePath == tagPath.ToString());
                if (model != null)
                {
                    this.VM.CompressVideosList.Remove(model);
                }
            }
        }

        private void compressFileItemCB_Checked(object sender, System.Windows.RoutedEventArgs e)
        {

        }

        private void compressFileItemCB_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {

        }
    }
}
