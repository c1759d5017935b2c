/*
 * Code-behind for the image compression window, which creates a CompressImageViewModel as its
 * DataContext and handles the buttons on each list item. Each button carries a path in its Tag.
 * The open handler passes that path to FileUtils.OpenFile, the folder handler asks ExplorerUtils
 * to select it in Explorer, and the delete handler removes the matching entry from
 * VM.CompressImageList. Each of these handlers does nothing when the Tag is null or renders as an
 * empty string.
 */
using System.Linq;

using RaldaLor.Controls;
using RaldaLor.Models;
using RaldaLor.Properties;
using RaldaLor.Utils;
using RaldaLor.ViewModels;
using System.Windows.Controls;

namespace RaldaLor.Views
{
    /// <summary>
    /// Interaction logic for CompressImageWindow.xaml
    /// </summary>

     public partial class CompressImageWindow
    {
        /// <summary>
        /// Returns null when DataContext is anything other than a CompressImageViewModel.
        /// </summary>
        public CompressImageViewModel VM
        {
            get => DataContext as CompressImageViewModel;
        }
        public CompressImageWindow()
        {
            InitializeComponent();
            DataContext = new CompressImageViewModel();
        }

        private void OpenFileBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The pattern match skips senders that are not Buttons instead of throwing.
                if ((sender is Button button)
                   &&
                    button.Tag is  object obj
                   &&
                   !string.IsNullOrEmpty(  obj.ToString() )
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
        /// The handler is async void to fit the event handler signature, so an exception after the
        /// await surfaces on the dispatcher rather than to a caller.
        /// </summary>
        private async void OpenDirBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Unlike the open handler, this direct cast throws if the sender is not a Button.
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
                // Matches on SourcePath, so if two entries share a path only the first one is
                // removed per click.
                var model = this.VM.CompressImageList.FirstOrDefault(x => x.SourcePath == tagPath.ToString());
                if (model != null)
                {
                    this.VM.CompressImageList.Remove(model);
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
