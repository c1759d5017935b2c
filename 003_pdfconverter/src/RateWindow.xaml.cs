/*
 * Rating prompt window. Loading it marks the rating as done whichever button is pressed, and also
 * logs the showing. Like opens the Store rating dialog before closing; Dislike opens a modal
 * feedback window over the main window and then closes.
 */
using System.Windows;


namespace pdfconverter
{
    /// <summary>
    /// RateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RateWindow : Window
    {
        public RateWindow()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ConfigManager.SetUserRatingDone(true);
            GAManager.SendEvent("ConvertRateWin", "Show", "Count", 1);
        }

        private async void LikeBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("ConvertRateWin", "Like", "Count", 1);
            // Awaited, so this window closes only after the Store dialog returns.
            await UtilsManager.ShowRatingReviewDialog();
            this.Close();
        }
        private void DislikeBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("ConvertRateWin", "Dislike", "Count", 1);
            FeedbackWindow window = new FeedbackWindow();
            if(window != null)
            {
                window.source = "1";
                // The cast expects the application's main window to be a MainWindow. ShowDialog
                // blocks until feedback closes, and only then does this window close.
                window.Owner = (MainWindow)((App)App.Current).MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowDialog();
            }
            this.Close();
        }

    }
}
