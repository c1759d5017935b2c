/*
 * Drives the main window of a file browser that lists either a folder on disk or the entries
 * inside an archive opened through SevenZipExtractor. The fileViewInfo object holds the shared
 * browsing state: whether an archive is being viewed, the folder path, the path inside the
 * archive, the archive name and the current extractor. Navigation methods rebuild the listing,
 * then call updateFileViewCurrentDirTextBox, which records the path and shows or hides the archive
 * comment pane. Window_Loaded picks a startup action from shell menu parameters or a start file.
 * Dragging archive entries out of the window goes through three steps: a preview mouse press
 * records state, a mouse move starts the drag, and fileView_QueryContinueDrag starts extraction to
 * a temporary folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RaldaLor.Models;
using RaldaLor.Utils;
using RaldaLor.ViewModels;
using RaldaLor.Views;
using NLog;
using SevenZip;
using MessageBox = System.Windows.MessageBox;

namespace RaldaLor
{
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Null until the constructor assigns DataContext, and null again if DataContext is
        /// replaced by another type, so VM is used only after that assignment.
        /// </summary>
        public RaldaLor.ViewModels.MainWindowViewModel VM => this.DataContext as RaldaLor.ViewModels.MainWindowViewModel;
        #region stuff for FileView
        /// <summary>
        /// Counts title bar presses that fall inside a 300 ms window; the DispatcherTimer in
        /// TitleBar_MouseDown resets it to zero.
        /// </summary>
        int titleBarClickCount;
        /// <summary>
        /// Static, so one dictionary is shared by every MainWindow instance for the life of the
        /// process.
        /// </summary>
        public static Dictionary<string, ImageSource> fileIconDict = new Dictionary<string, ImageSource>();
        /// <summary>
        /// Static flag that is reset to false before each DoDragDrop; fileView_QueryContinueDrag
        /// reads it right after ExtractFilesForDrag returns and marks the drag event handled when
        /// it is true.
        /// </summary>
        public static bool CancelDrragOption = false;

        /// <summary>
        /// Checks the folder, sets the Back button, clears the listing and enumerates the folder,
        /// then records the new path through updateFileViewCurrentDirTextBox. An empty path returns
        /// with nothing changed; a null path throws on Length.
        /// </summary>
        public void updateFSViewCurDir(string dirPath)
        {
            if (dirPath.Length <= 0)
            {
                return;
            }
            DirectoryInfo dir = new DirectoryInfo(dirPath);
            if (dir.Exists == false)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_FoldNotExistChooseAnother, "", MessageBoxButton.OK);
                return;
            }
            // Parent is null only at a root such as "C:\", where there is no level to go up, so
            // Back is disabled there.
            if (dir.Parent == null)
            {
                this.previousBtn.IsEnabled = false;
            }
            else
            {
                this.previousBtn.IsEnabled = true;
            }

            // The listing is cleared before enumeration, so after a failure it stays empty until
            // the fallback below reloads the earlier folder.
            fileViewFileInfoList.Clear();
            try
            {
                // GetDirectories and GetFiles throw on folders that cannot be read, which sends
                // control to the catch block below.
                foreach (DirectoryInfo info in dir.GetDirectories())
                {
                }
                foreach (FileInfo info in dir.GetFiles())
                {
                }
                // The path is recorded only after both enumerations succeed, so FSFileViewPath
                // keeps the last folder that loaded, and the fallback depends on that.
                updateFileViewCurrentDirTextBox(dir.FullName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_FoldNotAccess, "", MessageBoxButton.OK);
                // Falls back to the last folder that was shown, unless that folder is the one that
                // just failed.
                if (!string.Equals(fileViewInfo.FSFileViewPath, dirPath, StringComparison.OrdinalIgnoreCase))
                {
                    // If the earlier folder fails too, the nested call compares FSFileViewPath
                    // with itself and stops, so the recursion goes at most one level deep.
                    updateFSViewCurDir(fileViewInfo.FSFileViewPath);
                }
            }
        }

        /// <summary>
        /// dirPath is relative to the archive root and is empty at the root. Each archive entry is
        /// compared with dirPath by counting backslash-separated segments, and directories under
        /// dirPath are gathered by name before the list sort is set to directories first, then
        /// names.
        /// </summary>
        public void updateCompressedViewCurDir(string dirPath)
        {
            Console.Write("List Compressed File View: " + dirPath);
            int basepathLength = 0;
            HashSet<string> hasDirSet = new HashSet<string>();
            string compressedfilePath = "";
            fileViewFileInfoList.Clear();

            // Inside an archive the Back button is always enabled, even at the archive root.
            if (!this.previousBtn.IsEnabled)
            {
                this.previousBtn.IsEnabled = true;
            }

            // For example, "docs\img" gives basepathLength 2 and the prefix "docs\img\". At the
            // root, basepathLength stays 0 and the prefix stays empty, so every entry passes the
            // StartsWith test.
            if (dirPath.Length > 0)
            {
                basepathLength = dirPath.Split('\\').Count();
                compressedfilePath = dirPath + "\\";
            }

            try
            {
                foreach (var af in fileViewInfo.curExtractor.ArchiveFileData)
                {
                    // Backslashes are trimmed at both ends so that a leading or trailing separator
                    // does not add an empty segment to the split.
                    string item = af.FileName.ToString().Trim('\\');
                    var pathParts = item.Split('\\');
                    // Tracing with dirPath "docs\img": "docs\img\a.png" has 3 parts, so childLevel
                    // is 0 and the entry is a direct child. "docs\img\sub\b.png" has 4 parts, so
                    // childLevel is 1 and "sub" is recorded. "docs\img" itself gives -1 and is
                    // skipped.
                    int childLevel = pathParts.Count() - basepathLength - 1;
                    if (childLevel >= 0 && item.StartsWith(compressedfilePath))
                    {
                        if (childLevel == 0)
                        {
                            //this is a direct child of the dirPath
                            if (af.IsDirectory)
                            {
                                // Among direct children only directory entries are recorded;
                                // direct file entries add nothing to the set.
                                hasDirSet.Add(pathParts[basepathLength]);
                            }
                        }
                        else if (childLevel > 0)
                        {
                            //deeper entries count for their top directory under dirPath
                            hasDirSet.Add(pathParts[basepathLength]);
                        }
                    }
                }

                // Sorting IsDirectory descending puts true before false, so folders come first,
                // then names A to Z. This replaces any sort the user picked through a column
                // header.
                fileView.Items.SortDescriptions.Clear();
                fileView.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription("IsDirectory",
                        System.ComponentModel.ListSortDirection.Descending));
                fileView.Items.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription(
                        "FileName",
                        System.ComponentModel.ListSortDirection.Ascending));

                // Reached only when the whole scan and sort setup finished without an exception.
                updateFileViewCurrentDirTextBox(dirPath);
            }
            catch (Exception ex)
            {
                // Any exception thrown while reading ArchiveFileData or setting up the sort is
                // reported as a corrupted archive, and the recorded inner path and text box keep
                // their earlier values.
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_CorruptedArchiveFile,
                    "", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Shows the comment pane when the open archive has a non-empty property named "Comment",
        /// and collapses the pane when no archive is being viewed or it has no properties. It runs
        /// after every path update.
        /// </summary>
        public void getCompressFileComment()
        {
            if (fileViewInfo.isViewCompressedFile
                && fileViewInfo.curExtractor != null
                && fileViewInfo.curExtractor.ArchiveProperties != null
                && fileViewInfo.curExtractor.ArchiveProperties.Count > 0)
            {
                foreach (var item in fileViewInfo.curExtractor.ArchiveProperties)
                {
                    // The property name is matched without regard to case, and the first match
                    // with a non-empty value is used.
                    if (item.Name.Equals("Comment", StringComparison.OrdinalIgnoreCase)
                        && item.Value != null && item.Value.ToString().Length > 0)
                    {
                        // The pane is set up only when it goes from hidden to visible; if it is
                        // already visible, the existing text and widths are kept.
                        if (this.commentSplitter.Visibility == Visibility.Hidden)
                        {
                            this.commentTextBox.Text = item.Value.ToString();
                            // A 2* and 1* split gives the file list two thirds and the comment one
                            // third of the width, with a 3-pixel splitter between them.
                            fileViewColumn.Width = new GridLength(2, GridUnitType.Star);
                            commentColumn.Width = new GridLength(1, GridUnitType.Star);
                            commentSplitterColumn.Width = new GridLength(3, GridUnitType.Pixel);
                            this.commentSplitter.Visibility = Visibility.Visible;
                        }
                        return;
                    }
                }
                return;
            }

            // Reached when not viewing an archive, when there is no extractor, or when the archive
            // has no properties; the pane is collapsed by setting both of its columns to zero
            // width.
            if (this.commentSplitter.Visibility == Visibility.Visible)
            {
                this.commentTextBox.Text = "";
                commentColumn.Width = new GridLength(0, GridUnitType.Star);
                commentSplitterColumn.Width = new GridLength(0, GridUnitType.Pixel);
                this.commentSplitter.Visibility = Visibility.Hidden;
            }
            return;
        }

        /// <summary>
        /// Stores the path in the field for the current mode. Inside an archive the box shows the
        /// archive name joined to the inner path, for example "a.zip\docs", or "a.zip\" at the
        /// archive root.
        /// </summary>
        public void updateFileViewCurrentDirTextBox(string path)
        {
            if (!fileViewInfo.isViewCompressedFile)
            {
                fileViewInfo.FSFileViewPath = path;
                fileViewCurDirTextBox.Text = path;
            }
            else
            {
                fileViewInfo.CompressedFileViewPath = path;
                fileViewCurDirTextBox.Text = fileViewInfo.CompressedFileName + "\\" + path;
            }
            getCompressFileComment();
        }

        //how to logically update whole fileview
        //delete/add/move/rename... file or directory
        public void refreshFileView(string password, string selectedFileName, HashSet<string> selectedFileNamesSet)
        {
            // Reloads the current view after a file operation. In archive mode it opens the
            // archive again with a fresh extractor, then restores the selection by file name.
            if (!fileViewInfo.isViewCompressedFile)
            {
                updateFSViewCurDir(fileViewInfo.FSFileViewPath);
            }
            else if (fileViewInfo.CompressedFileName.Length > 0)
            {
                // The archive is expected to sit directly in the folder recorded in
                // FSFileViewPath.
                string compressedFileFullName =
                    fileViewInfo.FSFileViewPath + "\\" + fileViewInfo.CompressedFileName;

                InArchiveFormat fileType = (InArchiveFormat)(-1);//not found(-1)
                // Only a .dmg extension picks an explicit format; every other file keeps the -1
                // value.
                if (Path.GetExtension(compressedFileFullName).Equals(".dmg", StringComparison.OrdinalIgnoreCase))
                {
                    fileType = InArchiveFormat.Dmg;//dmg
                }

                // Checks for the archive up to three times, one second apart, blocking the calling
                // thread for up to about three seconds. If the file never appears, the extractor
                // and the listing stay as they were.
                for (int i = 0; i < 3; i++)
                {
                    if (File.Exists(compressedFileFullName))
                    {
                        if (fileViewInfo.curExtractor != null)
                        {
                            fileViewInfo.curExtractor = null;
                        }
                        // A null or empty password opens the archive without one.
                        if (password != null && password.Length > 0)
                        {
                            fileViewInfo.curExtractor = new SevenZipExtractor(compressedFileFullName, password, fileType);
                        }
                        else
                        {
                            fileViewInfo.curExtractor = new SevenZipExtractor(compressedFileFullName, fileType);
                        }
                        // Lists the same inner folder that was shown before the refresh.
                        updateCompressedViewCurDir(fileViewInfo.CompressedFileViewPath);
                        break;
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
            }

            // A single name is selected first; the set below then adds to that selection, so both
            // arguments can be given together.
            if (selectedFileName != null && selectedFileName.Length > 0)
            {
                this.fileView.SelectedValue = selectedFileName;
                this.fileView.ScrollIntoView(fileView.SelectedItem);
            }

            if (selectedFileNamesSet != null && selectedFileNamesSet.Count() > 0)
            {
                // Each listed item whose FileName is in the set is added to the existing
                // selection.
                foreach (FileItemModel item in fileView.Items)
                {
                    if (selectedFileNamesSet.Contains(item.FileName))
                    {
                        fileView.SelectedItems.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Holds the browsing state that the navigation methods above read and write. The plain
        /// constructor leaves every path null.
        /// </summary>
        public class FileViewInfo : System.ComponentModel.INotifyPropertyChanged
        {
            public bool isViewCompressedFile { get; set; }
            public string FSFileViewPath { get; set; }
            public string CompressedFileViewPath { get; set; }
            public string CompressedFileName { get; set; }
            public SevenZipExtractor curExtractor = null;
            public int ArchiveFormat { get; set; }
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            public FileViewInfo()
            {
            }
            public FileViewInfo(String curDir)
            {
                this.FSFileViewPath = curDir;
            }
        }

        #endregion

        /// <summary>
        /// Cleared at the start of each folder or archive navigation.
        /// </summary>
        public FileItemModelCollection fileViewFileInfoList = new FileItemModelCollection();
        public FileViewInfo fileViewInfo = new FileViewInfo();
        /// <summary>
        /// Maps each dragged item to the temporary root folder it will be extracted under. GetFiles
        /// fills it, a drag start clears it, and ExtractFilesForDrag receives it when the button is
        /// released outside the window.
        /// </summary>
        private Dictionary<FileItemModel, string> needToExtractFiles = new Dictionary<FileItemModel, string>();

        /// <summary>
        /// DataContext must be set before the header assignments, because VM reads it. The
        /// constructor restores the saved window and layout, then points SevenZip at the native
        /// library that matches the process bitness.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = new Locator().MainWindowVM;
            fvheadName.Header = VM.FileNameHeader;
            fvheadSize.Header = VM.FileSizeHeader;
            fvheadDateM.Header = VM.FileDateHeader;
            WSUtils.LoadWindowInfo();
            LoadLayOutInfo();

            // IntPtr.Size is 4 in a 32-bit process, which selects zlib\x86\7z.dll; any other size
            // selects zlib\x64\7z.dll.
            var zipLibraryPath = AppDomain.CurrentDomain.BaseDirectory + (IntPtr.Size == 4 ? @"zlib\x86\7z.dll" : @"zlib\x64\7z.dll");

            // The library path is set here, before any archive is opened from this window.
            SevenZipCompressor.SetLibraryPath(zipLibraryPath);
            SevenZipCompressor.SetLibraryPath(zipLibraryPath);
        }

        /// <summary>
        /// Reads the "comment|fileView" string written by Window_Closing. For example, "1.5*|3*"
        /// gives the comment column 1.5 and the file list 3. Malformed text is swallowed and the
        /// widths from the markup stay.
        /// </summary>
        private void LoadLayOutInfo()
        {
            try
            {
                var info = WSUtils.GetLayOutInfo();
                if (!string.IsNullOrWhiteSpace(info))
                {
                    string[] infos = info.Split('|');
                    double left = double.Parse(infos[0].Trim('*'));
                    var rightInfo = infos[1].Trim('*');
                    // GridLength writes a width of one star as "*", which trims to an empty
                    // string, so an empty right part is read back as 1.
                    if (string.IsNullOrEmpty(rightInfo))
                        rightInfo = "1";
                    double right = double.Parse(rightInfo);
                    commentColumn.Width = new GridLength(left, GridUnitType.Star);
                    fileViewColumn.Width = new GridLength(right, GridUnitType.Star);
                }
            }
            catch { }
        }

        /// <summary>
        /// Chooses one of three startup paths. Extract: open the parent folder, then show the
        /// extract dialog for the first path. Compress: open the parent folder, select the matching
        /// items and run the add command. Otherwise: open the start file if it is an archive, or
        /// fall back to the default folder.
        /// </summary>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string title = RaldaLor.Properties.Resources.ZipAppDisplayName;
            this.Title = title;
            this.txtTitle.Text = title;

            if (App.ExplorerContextMenuParameters != null && App.ExplorerContextMenuParameters.Action == CMAction.ExtractFiles)
            {
                var fullName = App.ExplorerContextMenuParameters.PathList.First();
                string filename = Path.GetFileName(fullName);

                string directory = Directory.GetParent(fullName).FullName;

                // ConfigureAwait(false) lets the rest of the method continue on a worker thread,
                // which is why the UI work that follows goes through the Dispatcher.
                await VM.gotoFile(directory).ConfigureAwait(false);

                // UI operation must run in UI thread
                await this.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    int i = 0;
                    UnzipWindow wnd = new UnzipWindow();
                    wnd.VM.ArchiveFileFullPath = fullName;
                    wnd.VM.IsExtractAllFiles = true;
                    // Owned by the application main window so that the dialog stays above it.
                    wnd.Owner = Application.Current.MainWindow;
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    if (i == 0)
                    {
                        wnd.ShowDialog();
                    }
                    else
                    {
                        wnd.Show();
                        User32.SetWindowToForegroundWithAttachThreadInput(wnd);
                        wnd.VM.ExtractCmd.Execute(null);
                    }
                }));
            }
            else if (App.ExplorerContextMenuParameters != null && App.ExplorerContextMenuParameters.Action == CMAction.Compress)
            {
                var fullName = App.ExplorerContextMenuParameters.PathList.First();
                string filename = Path.GetFileName(fullName);

                string directory = Directory.GetParent(fullName).FullName;

                await VM.gotoFile(directory).ConfigureAwait(false);

                // Only bare file names are compared, against the listing of the first path's
                // parent folder that gotoFile has just loaded.
                var names = App.ExplorerContextMenuParameters.PathList.Select(f => new FileInfo(f).Name);
                IList<FileItemModel> models = null;
                // Runs synchronously on the UI thread, because selecting items and executing the
                // command touch controls after the ConfigureAwait(false) above.
                this.Dispatcher.Invoke(() =>
                {
                    models = VM.FileList.Where(p => names.Contains(p.FileName)).ToList();
                    foreach (var model in models)
                    {
                        this.fileView.SelectedItems.Add(model);
                    }
                    VM.FileAddCmd.Execute(models);
                });
            }
            else
            {
                // When a start file is set, the code below opens it; for a missing file it shows a
                // message and then still falls through to the default folder.
                if (!string.IsNullOrWhiteSpace(ConfigManager.initFileName))
                {
                    try
                    {
                        ZipUtils.GASendExtEvent(ConfigManager.initFileName);

                        if (!File.Exists(ConfigManager.initFileName))
                        {
                            MessageBox.Show(RaldaLor.Properties.Resources.Msg_FileNotExist + " " + ConfigManager.initFileName);
                        }
                        else
                        {
                            string errorShow = "";
                            int type = -1;
                            // An archive is opened in place, and success returns at once. A failed
                            // open and a file that is not an archive both end at ViewFileInApp
                            // followed by the error message.
                            if (ArchiveHelps.isArchiveFile(ConfigManager.initFileName, out type))
                            {
                                GAManager.SendEvent("MainWin",
                                 "LaunchArchive",
                                    "Count",
                                     1);
                                DirectoryInfo folder = new DirectoryInfo(Path.GetDirectoryName(ConfigManager.initFileName));
                                // Awaited without ConfigureAwait, so the code after it continues
                                // on the UI thread.
                                bool isOK = await VM.gotoFile(ConfigManager.initFileName);
                                if (isOK)
                                {
                                    return;
                                }
                                else
                                {
                                    errorShow = RaldaLor.Properties.Resources.Msg_FileNotAcess;
                                }
                            }
                            else
                            {
                                GAManager.SendEvent("MainWin",
                                 "LaunchArchiveNotSupport",
                                     "Count",
                                      1);
                                errorShow = RaldaLor.Properties.Resources.Msg_NotSupportFileFormat;
                            }

                            // The file is handed to ViewFileInApp before the message box appears,
                            // in both failure cases.
                            VM.ViewFileInApp(ConfigManager.initFileName);
                            MessageBox.Show(errorShow);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
                GAManager.SendEvent("MainWin",
                     "LaunchApp",
                         "Count",
                          1);
                await VM.gotoFile(VM.AppDefaultFolder).ConfigureAwait(false);
            }
        }

        #region FileViewListView
        /// <summary>
        /// Each click moves the clicked column through Normal, Ascending, Descending and back to
        /// Normal. All three headers are reset to Normal first, so only one column shows a
        /// direction at a time.
        /// </summary>
        private void fileViewColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked == null)
                return;
            GridViewColumn clickedColumn = headerClicked?.Column;

            if (clickedColumn == null)
                return;

            FileViewHeaderModel headerModel = clickedColumn.Header as FileViewHeaderModel;
            if (headerModel == null)
                return;

            FileListViewSortDirection direction = FileListViewSortDirection.Ascending;
            // Read before the reset below, because the clicked header is one of the three that get
            // reset.
            var currentDirection = headerModel.Direction;
            //reset every head
            if (this.fvheadName.Header is FileViewHeaderModel)
            {
                (this.fvheadName.Header as FileViewHeaderModel).Direction = FileListViewSortDirection.Normal;
            }
            if (this.fvheadSize.Header is FileViewHeaderModel)
            {
                (this.fvheadSize.Header as FileViewHeaderModel).Direction = FileListViewSortDirection.Normal;
            }
            if (this.fvheadDateM.Header is FileViewHeaderModel)
            {
                (this.fvheadDateM.Header as FileViewHeaderModel).Direction = FileListViewSortDirection.Normal;
            }

            switch (currentDirection)
            {
                case FileListViewSortDirection.Ascending:
                    direction = FileListViewSortDirection.Descending;
                    this.fileView.Items.SortDescriptions.Clear();
                    this.fileView.Items.SortDescriptions.Add(
                        new System.ComponentModel.SortDescription(headerModel.SortProperty,
                            System.ComponentModel.ListSortDirection.Descending));
                    break;
                case FileListViewSortDirection.Descending:
                    direction = FileListViewSortDirection.Normal;
                    this.fileView.Items.SortDescriptions.Clear();
                    // Clearing the sort returns the items to collection order, which also drops
                    // the folders-first sort set for archive listings.
                    break;
                case FileListViewSortDirection.Normal:
                default:
                    direction = FileListViewSortDirection.Ascending;
                    this.fileView.Items.SortDescriptions.Clear();
                    this.fileView.Items.SortDescriptions.Add(
                        new System.ComponentModel.SortDescription(headerModel.SortProperty,
                            System.ComponentModel.ListSortDirection.Ascending));
                    break;
            }

            headerModel.Direction = direction;
        }

        /// <summary>
        /// A single click on empty space clears the selection. A click counts as inside the
        /// selection when any selected item's container reports IsMouseOver; items without a
        /// container are skipped.
        /// </summary>
        private void fileView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //only implements single click	
            if (e.ClickCount == 1)
            {
                bool isMouseInSelectedArea = false;
                if (this.fileView.SelectedItems.Count > 0)
                {
                    foreach (var item in this.fileView.SelectedItems)
                    {
                        var itemContainer = this.fileView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                        if (itemContainer != null && itemContainer.IsMouseOver)
                        {
                            isMouseInSelectedArea = true;
                            break;
                        }
                    }
                }

                if (!isMouseInSelectedArea)//whether user is clicking on available space
                {
                    this.fileView.SelectedItems.Clear();
                }
            }
        }


        private void fileView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            fileView.ScrollIntoView(fileView.SelectedItem);
        }

        /// <summary>
        /// DragMove throws unless the left button is down, so it is called only while the button is
        /// pressed.
        /// </summary>
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Each press starts its own 300 ms timer that resets the count. A second press before a
        /// timer fires makes the count even, which toggles maximize and resets the count. For
        /// example, two presses 200 ms apart toggle the window, while two presses 400 ms apart do
        /// not. Any press also closes the popup.
        /// </summary>
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            titleBarClickCount++;
            System.Windows.Threading.DispatcherTimer dt = new System.Windows.Threading.DispatcherTimer();
            dt.Interval = new TimeSpan(0, 0, 0, 0, 300);//300m s
            dt.Tick += (s, e1) =>
            {
                dt.IsEnabled = false;
                titleBarClickCount = 0;
            };
            dt.IsEnabled = true;
            if ((titleBarClickCount % 2) == 0)
            {
                dt.IsEnabled = false;
                titleBarClickCount = 0;
                WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            }
            if (VM.IsPopupOpen)
            {
                VM.IsPopupOpen = false;
            }
        }



        /// <summary>
        /// Mouse position taken when an item is pressed; fileView_MouseMove measures the drag
        /// distance from it.
        /// </summary>
        Point startPoint;

       /// <summary>
       /// Set while fileView_MouseMove is handling a drag, so that moves raised during the blocking
       /// DoDragDrop call do not start a second drag.
       /// </summary>
       private  bool isDraging = false;
        bool isDragLeave = false;
        /// <summary>
        /// Set by a press on an item and cleared by the item's button-up or after a drag attempt; a
        /// drag starts only while it is set.
        /// </summary>
        bool isItemMouseLeftDown = false;
        DragDropEffects dragDropEffects;
        /// <summary>
        /// Index of the item pressed while several items were selected;
        /// fileView_PreviewMouseLeftButtonUp applies it on release.
        /// </summary>
        int leftButtonDownIndex;



        /// <summary>
        /// Capturing the mouse on press makes the matching button-up reach this same element even
        /// if the pointer moves, and Handled keeps the press from reaching elements beneath.
        /// </summary>
        private void PopupDismissRectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var obj =  sender as IInputElement;
            obj?.CaptureMouse();
        }

        private void PopupDismissRectangle_MouseUp(object sender, MouseButtonEventArgs e)
        {
           var obj = sender as IInputElement;
            obj?.ReleaseMouseCapture();
            VM.IsPopupOpen = false;
        }

        /// <summary>
        /// Closes the popup and releases capture whenever the window loses activation.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            var obj = sender as IInputElement;
            obj?.ReleaseMouseCapture();
            VM.IsPopupOpen = false;
        }

        /// <summary>
        /// Every A key press is marked handled here, with or without modifiers, so later handlers
        /// on the route do not get it; the KeyUp handler below still passes it to the command.
        /// </summary>
        private void fileView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Type-ahead needs the key, so the event args go to the command.
        /// </summary>
        private void fileView_KeyUp(object sender, KeyEventArgs e)
        {
            VM.FVKeyUpCmd.Execute(e);
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void MaxBtn_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// A rating window may be shown first. If it is not shown, the shortcut window is offered
        /// while the create-shortcut flag is unset; requestExt is always false here. The window
        /// closes in every case.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            bool isShowRatewind = false;
            if (VM.CouldShowRate)
            {
                isShowRatewind = ZipUtils.showRatingWindowsIfNeed2(RaldaLor.Properties.Resources.RateWinTextTitleExtract);
            }
            if (!isShowRatewind)
            {
                bool requestShortcut = !ConfigManager.GetCreateShortcutFlag();
                bool requestExt = false;
                if (requestShortcut || requestExt)
                {

                        ShortcutWindow wnd = new ShortcutWindow();
                        if (wnd != null)
                        {
                            wnd.needtoAskedCreateShort = requestShortcut;
                            wnd.needtoAskSetExtDefaultApp = requestExt;
                            wnd.Owner = this;
                            wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            wnd.ShowDialog();
                        }

                }

            }
            this.Close();
        }

        private void popupBtn_Click(object sender, RoutedEventArgs e)
        {
            PopupWin.IsOpen = true;
        }

        private void UserGuideBtn_Click(object sender, RoutedEventArgs e)
        {
            UserGuideUtils.ShowUserGuide(UserGuideType.All, "MainWindow");
        }

        /// <summary>
        /// Opens a help page through the shell and then reports the click; if starting the process
        /// throws, the exception is swallowed and no event is sent.
        /// </summary>
        private void uninstallBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://support.microsoft.com/windows/uninstall-or-remove-apps-and-programs-in-windows-4b55f974-2cc6-2d2b-d092-5905080eaf98") { UseShellExecute = true });
                GAManager.SendEvent("MainWindow",
                   "UninstallBtnClick",
                       "Count",
                        1);
            }
            catch { }
        }

        /// <summary>
        /// Saves the layout as "comment|fileView" widths in GridLength text form, for example
        /// "*|2*", which LoadLayOutInfo parses back. Closing is never cancelled.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WSUtils.SaveWindowInfo();
            WSUtils.SaveLayOutInfo(this.commentColumn.Width.ToString() + "|" + this.fileViewColumn.Width.ToString());
            e.Cancel = false;
        }

        /// <summary>
        /// If the drop carries no file list, GetData returns null and OfType throws; that exception
        /// is logged rather than shown.
        /// </summary>
        private async void fileView_Drop(object sender, DragEventArgs e)
        {
            try
            {
                var fileNames = ((System.Array)e.Data.GetData(DataFormats.FileDrop)).OfType<string>().ToList();
                await VM.DropFile(fileNames).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.writelog(ex.ToString());
            }
        }
        /// <summary>
        /// Searches depth first and collects every descendant of type T, including ones nested
        /// under a match. It returns null on an exception, so a failing subtree is skipped by its
        /// parent and a failure at the top gives the caller null.
        /// </summary>
        private List<T> FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            try
            {
                List<T> children = new List<T>();
                for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    var child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                    if (child != null && child is T)
                    {
                        children.Add((T)child);
                        var childOfChild = FindVisualChild<T>(child);
                        if (childOfChild != null)
                        {
                            children.AddRange(childOfChild);
                        }
                    }
                    else
                    {
                        var childOfChild = FindVisualChild<T>(child);
                        if (childOfChild != null)
                        {
                            children.AddRange(childOfChild);
                        }
                    }
                }
                return children;
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        private void ToolList_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Starts a drag out of an archive listing. The pointer must move more than 30 units across
        /// or more than 8 units down or up from startPoint; for example, 10 right and 9 down starts
        /// a drag because 9 is more than 8.
        /// </summary>
        private async void fileView_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !isDraging && VM.ViewingFileInfo.IsViewingArcihiveFile)
            {
                Point mousePos = System.Windows.Input.Mouse.GetPosition(null);
                double deltaX = startPoint.X - mousePos.X;
                double deltaY = startPoint.Y - mousePos.Y;
                isDraging = true;
                // The map is cleared on every qualifying move, even below the threshold, so a drag
                // always starts with only the current selection.
                needToExtractFiles.Clear();
                if (Math.Abs(deltaX) > 30 || Math.Abs(deltaY) > 8)
                {
                    if (isItemMouseLeftDown)
                    {
                        try
                        {
                            if (VM.SelectedFileItem != null)
                            {
                                var filenames = GetFiles();
                                var format = System.Windows.DataFormats.FileDrop;

                                isDragLeave = false;
                                // The drag data holds temporary target paths that GetFiles only
                                // computes; the files are extracted from
                                // fileView_QueryContinueDrag when the button is released outside
                                // the window.
                                var dragData = new DataObject(format, filenames.ToArray());

                                // 暂停拖放事件
                                this.fileView.AllowDrop = false;
                                CancelDrragOption = false;
                                // DoDragDrop blocks until the drop completes or is cancelled, and
                                // fileView_QueryContinueDrag runs repeatedly during that call.
                                dragDropEffects = DragDrop.DoDragDrop(this.fileView, dragData,
                                                                             DragDropEffects.Copy | DragDropEffects.Move);
                                // 重新开始拖放事件
                                this.fileView.AllowDrop = true;
                            }
                            else
                            {
                                isDraging = false;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.writelog(ex.ToString());
                        }
                        finally
                        {
                            // Clearing the press flag means the next drag needs a new press on an
                            // item.
                            isItemMouseLeftDown = false;
                        }
                    }
                }
                        // Reset after every pass, so isDraging blocks re-entry only while this
                        // handler is running.
                        isDraging = false;
            }

        }


        /// <summary>
        /// Builds one target path per selected item, for example temp "T", folder "F" and
        /// SourcePath "\docs\a.txt" give "T\F\docs\a.txt". An exception ends the loop and returns
        /// the paths collected so far.
        /// </summary>
        private List<string> GetFiles()
        {
            var filenames = new List<string>();
            try
            {
                string tempPath = DirUtils.GetTemporaryDirectoryRaldaLor();
                foreach (var file in fileView.SelectedItems)
                {
                    var model = file as FileItemModel;
                    var fileDirectory = DirUtils.getValidArchiveExtractFolder(tempPath, VM.ViewingFileInfo.ArchiveFileFullName);
                    // The leading backslash is trimmed because Path.Combine drops every earlier
                    // part when a later part is rooted, so "\docs\a.txt" would otherwise discard
                    // the temporary folder.
                    var tempName = Path.Combine(tempPath, fileDirectory, model.SourcePath.TrimStart("\\".ToCharArray()));
                    filenames.Add(tempName);
                    // The value stored is the temporary root folder, not the item's full target
                    // path.
                    needToExtractFiles.Add(model, tempPath);
                }
            }
            catch { }
            return filenames;
        }
        /// <summary>
        /// The cursor position comes in physical pixels and is divided by DpiValue to match the
        /// window's Left and Width units; for example, 1500 at a DpiValue of 1.5 gives 1000. Points
        /// on the edges count as inside, and an exception also counts as inside.
        /// </summary>
        private bool isOutWindow()
        {
            try
            {
                System.Drawing.Point p;
                User32.GetCursorPos(out p);
                double pX = p.X / User32.DpiValue;
                double pY = p.Y / User32.DpiValue;
                if ((pX >= this.Left && pX <= this.Left + this.Width))
                {
                    if ((pY >= this.Top && pY <= this.Top + this.Height))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Gives the file list's screen rectangle by adding its offset within the window to the
        /// window's Left and Top. If the transform throws, the whole window rectangle is returned
        /// instead.
        /// </summary>
        private Rect GetFVRect()
        {
            try
            {
                Point topLeft = fileView.TransformToAncestor(this).Transform(new Point(0, 0));
                return new Rect(topLeft.X + this.Left,
                    topLeft.Y + this.Top, this.fileView.ActualWidth, this.fileView.ActualHeight);
            }
            catch { return new Rect(this.Left, this.Top, this.ActualWidth, this.ActualHeight); }
        }
        private void fileView_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Acts only when the left button has been released. A release outside the window
            // extracts the dragged entries while the drop is still in progress; a release inside
            // does nothing here.
            if ((e.KeyStates & DragDropKeyStates.LeftMouseButton) == 0)
            {// mouse left button up
                if (!e.Handled)
                {
                    this.CaptureMouse();
                    bool isOut = isOutWindow();
                    if (isOut)
                    {
                        VM.ExtractFilesForDrag(needToExtractFiles, GetFVRect());
                        // When CancelDrragOption was set during extraction, the event is marked
                        // handled.
                        if (CancelDrragOption)
                            e.Handled = true;
                    }
                }
            }// mouse left button up
        }

        private void ListViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isItemMouseLeftDown = false;
        }

        /// <summary>
        /// With several items selected and no Ctrl or Shift held, the press is marked handled so
        /// that the list keeps the whole selection for a drag. The pressed index is saved so that a
        /// plain click can still narrow the selection on release.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (fileView.SelectedItems.Count > 1 &&
                (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control &&
                (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
            {
                // IndexOf returns -1 when the element's DataContext is not a FileItemModel, and
                // applying -1 on release clears the selection.
                FileItemModel item = (e.Source as FrameworkElement).DataContext as FileItemModel;
                leftButtonDownIndex = fileView.Items.IndexOf(item);
                e.Handled = true;
            }

            // Recorded on every press, so fileView_MouseMove always measures from the latest
            // press.
            startPoint = System.Windows.Input.Mouse.GetPosition(null);
            isItemMouseLeftDown = true;
        }


        private void fileView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (fileView.SelectedItems.Count > 1 &&
                (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control &&
                (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift)
            {
                // Applies the saved index, so a release without a drag leaves only the pressed
                // item selected.
                this.fileView.SelectedIndex = leftButtonDownIndex;
            }
        }

        #endregion

        private void Button_CymevexAI_Click(object sender, RoutedEventArgs e)
        {
            // Reports the click through GAManager before AdUtils opens the store.
            GAManager.SendEvent("CymevexAIAds", "Banner", "DownloadBtn", 1);
            AdUtils.ShowStore();
        }
    }
}
