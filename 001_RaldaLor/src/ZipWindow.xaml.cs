/*
 * Window for setting up compression: it binds to a new ZipWindowViewModel, passes the
 * single-archive flag given at construction to that view model when the archive button is clicked,
 * and maps the password checkbox onto the view model's password command and password property.
 */
using RaldaLor.Properties;
using RaldaLor.Utils;
using RaldaLor.ViewModels;
using Microsoft.WindowsAPICodePack.Dialogs;
using SevenZip;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace RaldaLor
{
    /// <summary>
    /// ZipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ZipWindow : Window
    {
        public ZipWindowViewModel VM { get { return DataContext as ZipWindowViewModel; } }

        public ZipWindow.ArchiveFileInfoAwe archiveFileInfo = new ZipWindow.ArchiveFileInfoAwe();

        DispatcherTimer dispatcherTimer;

        public class ArchiveFileInfoAwe
        {
            public string srcDirectoryPath { get; set; }
            public bool isAllDirCompress = false;
            public Dictionary<string, string> srcFilesDictionary;
            public string password { get; set; }
            public string CompressedFilePath { get; set; }
            public string CompressedFileName { get; set; }
        }

        private static double adsRowHeight = 0;
        private static int showingAds_prio = -1;

        bool isZip = false;
        /// <summary>
        /// iszip defaults to false; the archive button's click handler is attached here, once for
        /// each window.
        /// </summary>
        public ZipWindow(bool iszip = false)
        {
            InitializeComponent();
            this.DataContext = new ZipWindowViewModel();

            isZip = iszip;
            this.archiveBtn.Click += archiveBtn_Click;

            GAManager.SendEvent("ZipWin", "Show", "Times", 1);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void archiveBtn_Click(object sender, RoutedEventArgs e)
        {
            // The flag is copied on each click rather than in the constructor, so the view model
            // sees it only from the first click onward.
            VM.IsSingleZip = this.isZip;
        }

        /// <summary>
        /// Ticking the box asks for the password; unticking drops it, so the archive is written
        /// without one.
        /// </summary>
        private void addPassword_checkbox_Checked(object sender, RoutedEventArgs e)
        {
            VM.AddPasswordCmd.Execute(null);
        }

        private void addPassword_checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            VM.ArchivePassword = "";
        }

        private void UserGuideBtn_Click(object sender, RoutedEventArgs e)
        {
            // Opens the compress guide and passes "ZipWindow" as the caller name.
            UserGuideUtils.ShowUserGuide(UserGuideType.Compress, "ZipWindow");
        }
    }
}
