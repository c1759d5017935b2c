/*
 * Collects files for merging into one PDF and runs the merge. Paths arrive from drag-and-drop,
 * file or folder pickers, or a path passed in from outside the panel, and all pass through
 * AddFilesToConvertList. That method filters them and puts them into mergeFilesList, which is
 * bound to the list view. Selection state is shared between the per-item checkboxes and a header
 * checkbox, and updateFileItemListCBStatus keeps the header in step. ConvertBtn_Click checks the
 * input on the UI thread, then merges the selected items on a background task into a uniquely
 * named file in the output folder, which Initialize sets on Loaded.
 */
using pdfconverter.SyncfusionFunc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace pdfconverter.ConvertPanels
{
    public partial class PDFMergePanel : UserControl,IConvertFunction
    {

        /// <summary>
        /// Dependency properties, so XAML can bind the owning window and the panel's function type;
        /// their defaults are null and the enum default.
        /// </summary>
        public static readonly DependencyProperty ParentWindowOfPDFMergeProperty = DependencyProperty.Register("ParentWindowOfPDFMerge", typeof(MainWindow), typeof(PDFMergePanel), new PropertyMetadata(null));
        public static readonly DependencyProperty FunctionTypeProperty = DependencyProperty.Register("FunctionType", typeof(ConvertFunctionType), typeof(PDFMergePanel), new PropertyMetadata(default(ConvertFunctionType)));

        public MainWindow ParentWindowOfPDFMerge
        {
            get { return (MainWindow)GetValue(ParentWindowOfPDFMergeProperty); }
            set { SetValue(ParentWindowOfPDFMergeProperty, value); }
        }

        public ConvertFunctionType FunctionType
        {
            get { return (ConvertFunctionType)GetValue(FunctionTypeProperty); }
            set { SetValue(FunctionTypeProperty, value); }
        }

        /// <summary>
        /// Holds every listed file and is the ItemsSource of the list view, so adding or removing
        /// items updates the view directly. Items with ConvertUnsupport status are left out of all
        /// selection counting and bulk selection.
        /// </summary>
        private ObservableCollection<PDFMergeItem> mergeFilesList = new ObservableCollection<PDFMergeItem>();

        /// <summary>
        /// Defaults to PDF. It filters both file pickers and the type check in
        /// AddFilesToConvertList, although new items are always created with SourceFileType.PDF.
        /// </summary>
        public static readonly DependencyProperty FileTypeToMergeProperty = DependencyProperty.Register("FileTypeToMerge", typeof(SourceFileType), typeof(PDFMergePanel), new PropertyMetadata(SourceFileType.PDF));
        public SourceFileType FileTypeToMerge
        {
            get { return (SourceFileType)GetValue(FileTypeToMergeProperty); }
            set { SetValue(FileTypeToMergeProperty, value); }
        }

        public PDFMergePanel()
        {
            InitializeComponent();

            convertFilesView.ItemsSource = mergeFilesList;
        }

        private void ClearFilesBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GAManager.SendEvent("PDFmerge", "ClearFilesBtnClick", App.ConvertType.ToString(), 1);

                // With the list emptied, the refresh below finds no supported items and sets the
                // header checkbox to unchecked.
                mergeFilesList.Clear();

                updateFileItemListCBStatus();
            }
            catch (Exception)
            {

            }
                
        }

      

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            GAManager.SendEvent("PDFmerge", "DragDrop", App.ConvertType.ToString(), 1);

            if (mergeFilesList == null)
                return;

            // Only file-system drops are handled, and the dropped paths go through the same
            // filtering as picker results.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                String[] files = (String[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Length > 0)
                {
                    AddFilesToConvertList(files);
                }
            }
        }
        /// <summary>
        /// The header "select all" checkbox. It is null until its Loaded event fires, and
        /// updateFileItemListCBStatus does nothing to it while it is null.
        /// </summary>
        CheckBox fileItemListCB = null;

        #region Selected Files List

        private void FileItemListCB_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first checkbox that fires Loaded is stored. Its state is synced straight
            // away, because files may already be listed by then.
            if (fileItemListCB == null)
            {
                fileItemListCB = sender as CheckBox;
                updateFileItemListCBStatus();
            }

        }

        private void FileItemListCB_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            bool? cbChecked = cb.IsChecked;
            // A click that leaves the box null (indeterminate) is treated as unchecked, so the
            // click clears the selection instead of leaving it mixed.
            if (!cbChecked.HasValue)
            {
                cb.IsChecked = false;
                cbChecked = false;
            }

            foreach (PDFMergeItem mergeItem in mergeFilesList)
            {
                if (mergeItem.ConvertStatus == FileCovertStatus.ConvertUnsupport )
                    continue;

                // FileSelected is assigned only when it differs from the target state, so items
                // already in that state are not touched.
                if (cbChecked == true && mergeItem.FileSelected == false)
                {
                    mergeItem.FileSelected = true;
                }
                else if (cbChecked == false && mergeItem.FileSelected == true)
                {
                    mergeItem.FileSelected = false;
                }
            }
        }

        private void FileItemCB_Checked(object sender, RoutedEventArgs e)
        {
            // Any change to a single item's checkbox recomputes the header's all, none or mixed
            // state.
            updateFileItemListCBStatus();
        }

        private void FileItemCB_Unchecked(object sender, RoutedEventArgs e)
        {
            updateFileItemListCBStatus();
        }

        #endregion

        private void OpenFileBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PDFMerge", "OpenFile", App.ConvertType.ToString(), 1);

            // The button's DataContext is the row's item. Opening is only allowed after a
            // successful merge has set OutputFile.
            PDFMergeItem item = (PDFMergeItem)((Button)sender).DataContext;
            if (item != null &&
                !string.IsNullOrWhiteSpace(item.OutputFile) &&
                item.ConvertStatus == FileCovertStatus.ConvertSucc)
            {
                UtilsManager.OpenFile(item.OutputFile);
            }
        }

        private void OpenFileInExploreBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PDFMerge", "OpenInExplore", App.ConvertType.ToString(), 1);

            PDFMergeItem item = (PDFMergeItem)((Button)sender).DataContext;
            if (item != null &&
                !string.IsNullOrWhiteSpace(item.OutputFile) &&
                item.ConvertStatus == FileCovertStatus.ConvertSucc)
            {
                UtilsManager.OpenFileInExplore(item.OutputFile, true);
            }
        }

        private void DeleteFileBtn_Click(object sender, RoutedEventArgs e)
        {
            PDFMergeItem item = (PDFMergeItem)((Button)sender).DataContext;
            if (item != null)
            {
                try
                {
                    // Removing from the bound collection is enough to drop the row from the view.
                    mergeFilesList.Remove(item);
                }
                catch
                {

                }
            }
        }

        private void AddFileBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("FileToPDFConvert", "AddFileBtn", App.ConvertType.ToString(), 1);

            // The picker is filtered by FileTypeToMerge. A null or empty result means the user
            // cancelled.
            String[] files = ConvertManager.selectSourceFiles(FileTypeToMerge);
            if (files != null && files.Length != 0)
            {
                AddFilesToConvertList(files);
            }
        }


        private void AddFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            String[] files = ConvertManager.selectMultiSourceFilesFromFolder(FileTypeToMerge);
            if (files != null && files.Length != 0)
            {
                AddFilesToConvertList(files);
            }
        }

        public ConvertFunctionType GetPanelFunctionType()
        {
            return FunctionType;
        }

        /// <summary>
        /// Each path goes through these checks in order: blank paths and hidden files are skipped
        /// silently, a wrong file type shows a warning, an already-listed path shows a warning, and
        /// any other path becomes a new item. Warnings are shown one path at a time, so a
        /// multi-file drop can raise several message boxes.
        /// </summary>
        private void AddFilesToConvertList(string[] files)
        {
            if (files != null && files.Count() > 0)
            {
                for (int index = 0; index < files.Count(); index++)
                {
                    string filePath = files[index];
                    if (string.IsNullOrWhiteSpace(filePath))
                        continue;

                    FileInfo fileInfo = new FileInfo(filePath);
                    if (fileInfo.Attributes.HasFlag(FileAttributes.Hidden))
                        continue;

                    if (UtilsManager.CheckFileType(FileTypeToMerge, filePath))
                    {
                        if (!ConvertManager.IsFileAddedInList(mergeFilesList, filePath))
                        {
                            PDFMergeItem item = PDFMergeItem.CreatePDFMergeItem(filePath, SourceFileType.PDF);
                            if (item != null)
                            {
                                // The item is added to the list before its file is parsed, so the
                                // row appears even while page information is still being read.
                                mergeFilesList.Add(item);

                                item.parseFile();//分析pdf页数
                            }

                            updateFileItemListCBStatus();

                        }
                        else
                        {
                            MessageBox.Show(pdfconverter.Properties.Resources.FileConvertMsgFileAdded + " " + filePath, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        MessageBox.Show(pdfconverter.Properties.Resources.FileConvertMsgUnsupportF + " " + filePath, "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

                // The list view is shown whenever a non-empty array arrives, even if every path in
                // it was rejected.
                convertFilesView.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Sets the header checkbox from the supported items: true if all are selected, false if
        /// none are or if there are no supported items, and null (indeterminate) otherwise. For
        /// example, with 3 supported items of which 2 are selected, total=3, cbChecked=2 and
        /// cbUnChecked=1, so no count equals the total and the status becomes null.
        /// </summary>
        private void updateFileItemListCBStatus()
        {
            int cbChecked = 0;
            int cbUnChecked = 0;
            int total = 0;  
            bool? status = false;

            foreach (PDFMergeItem mergeItem in mergeFilesList)
            {
                if (mergeItem.ConvertStatus == FileCovertStatus.ConvertUnsupport)
                    continue;

                total++;

                if (mergeItem.FileSelected == true)
                    cbChecked++;
                else
                    cbUnChecked++;
            }

            if (total <= 0)
                status = false;
            else if (total == cbChecked)
                status = true;
            else if (total == cbUnChecked)
                status = false;
            else
                status = null;

            if (fileItemListCB != null)
            {
                fileItemListCB.IsChecked = status;
            }
        }

        private void ChangeDestPathBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PDFMerge", "ChangeOutputPathBtn", App.ConvertType.ToString(), 1);

            // The folder dialog starts from the current text. A blank result is taken as a cancel
            // and leaves the field unchanged.
            string destPath = ConvertManager.selectOutputFolder(outputPathTB.Text);
            if (!string.IsNullOrWhiteSpace(destPath) && outputPathTB != null)
            {
                outputPathTB.Text = destPath;
            }
        }

        /// <summary>
        /// Returns null when the text is blank or names a folder that does not exist.
        /// ConvertBtn_Click then marks the selected items failed, and MergeMultiplePDFsToOnePDF
        /// returns false.
        /// </summary>
        private string getUserSetOutputPath()
        {
            if (!string.IsNullOrWhiteSpace(outputPathTB.Text) && Directory.Exists(outputPathTB.Text))
            {
                return outputPathTB.Text;
            }

            return null;
        }

        private void ConvertBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PDFMerge", "ConvertBtnClick", App.ConvertType.ToString(), 1);

            // These checks run on the UI thread before any background work. One message covers an
            // empty list and another covers a list with no selected item.
            if (mergeFilesList == null || mergeFilesList.Count <= 0)
            {
                MessageBox.Show(pdfconverter.Properties.Resources.FileConvertMsgAddFileNoFile);
                return;
            }

            int selectCount = 0;
            int convertSucc = 0;
            List<Task> tasks = new List<Task>();

            List<string> srcFiles = new List<string>();
            Dictionary<string, PDFMergeItem> items = new Dictionary<string, PDFMergeItem>();

            PDFMergeItem lastFinishedItem = null;
            object lastItemLock = new object();

            // The output folder is read here, on the UI thread, because the text box may only be
            // accessed from the thread that owns it.
            string destDir = getUserSetOutputPath();
            int fileChecked = 0;
            foreach (PDFMergeItem mergeItem in mergeFilesList)
            {
                if (mergeItem.FileSelected == true)
                    fileChecked++;
            }


            if (fileChecked == 0)
            {
                MessageBox.Show(pdfconverter.Properties.Resources.FileConvertMsgAddFileOneFile);
                return;
            }


            // Background work: the selected items that have a ConvertFile are collected, keyed by
            // that path, and marked as converting. If there is no output folder they are marked
            // failed at once. All of them are then merged in a single call. Any exception is
            // swallowed, which leaves items in whatever status they had reached.
            Task task = Task.Run(() =>
            {
                foreach (PDFMergeItem mergeItem in mergeFilesList)
                {
                    if (mergeItem.FileSelected == false)
                        continue;

                    if (string.IsNullOrWhiteSpace(mergeItem.ConvertFile))
                        continue;

                    srcFiles.Add(mergeItem.ConvertFile);
                    items.Add(mergeItem.ConvertFile, mergeItem);

                    selectCount++;
                    mergeItem.ConvertStatus = FileCovertStatus.ConvertCoverting;
                    if (string.IsNullOrWhiteSpace(destDir))
                        mergeItem.ConvertStatus = FileCovertStatus.ConvertFail;

                }

                try
                {
                    GAManager.SendEvent("PDFMerge", "ConvertFile", App.ConvertType.ToString(), 1);


                    // The merge is all-or-nothing. On success every item shares the same output
                    // file, is marked succeeded and is deselected. On failure every item is marked
                    // failed and deselected.
                    if (MergeMultiplePDFsToOnePDF(items.Values.ToList<PDFMergeItem>(), destDir))
                    {
                        GAManager.SendEvent("PDFMerge", "ConvertSucc", App.ConvertType.ToString(), 1);

                        foreach (PDFMergeItem item in items.Values)
                        {
                            item.ConvertStatus = FileCovertStatus.ConvertSucc;
                            convertSucc++;
                            item.FileSelected = false;

                            // lastFinishedItem ends up as any one of the merged items. It is only
                            // used to find the shared output file.
                            lock (lastItemLock)
                            {
                                lastFinishedItem = item;
                            }
                        }
                    }
                    else
                    {
                        GAManager.SendEvent("PDFMerge","ConvertFail", App.ConvertType.ToString(), 1);

                        foreach (PDFMergeItem item in items.Values)
                        {
                            item.ConvertStatus = FileCovertStatus.ConvertFail;
                            item.FileSelected = false;
                        }
                    }
                }
                catch
                {

                }
            });
            tasks.Add(task);

            // A second task waits for the merge task so the button handler returns at once. It
            // then opens Explorer at the merged file, but only when the merge succeeded and set
            // lastFinishedItem.
            Task.Run(() =>
            {
                foreach (Task t in tasks)
                {
                    t.Wait();
                }

                if (lastFinishedItem != null)
                {
                    UtilsManager.OpenFileInExplore(lastFinishedItem.OutputFile, true);
                }
            });

        }

        /// <summary>
        /// Items are merged in list order, and the first item names the output. For example, a
        /// first file "report.pdf" gives the base name "report merge", which GetUniqueOutputName
        /// turns into a free .pdf name in destDir.
        /// </summary>
        private bool MergeMultiplePDFsToOnePDF(List<PDFMergeItem> items, string destDir)
        {
            if (string.IsNullOrWhiteSpace(destDir))
                return false;

            // Get the first pdf file name as the output file name
            PDFMergeItem firstItem = items[0];
            String fileName = Path.GetFileNameWithoutExtension(firstItem.ConvertFile);
            if (string.IsNullOrWhiteSpace(fileName))
                return false;

            // Get an available file 
            String ourputFile = UtilsManager.GetUniqueOutputName(fileName + " merge", destDir, "pdf");
            if (string.IsNullOrWhiteSpace(ourputFile))
                return false;

            // Merge the files
            List<PDFMergeInfo> srcFiles = new List<PDFMergeInfo>();
            foreach (PDFMergeItem item in items)
            {
                // The page fields are 1-based and the merge info is 0-based. PageFrom=1 and
                // PageTo=3 become StartPage=0 and EndPage=2, which is the first three pages.
                srcFiles.Add(new PDFMergeInfo() { FilePath = item.ConvertFile, StartPage = item.PageFrom-1,EndPage = item.PageTo-1 });
            }

            if (doMerge_MultipleFiles(srcFiles, firstItem.FileType, ourputFile) == true)
            {

                foreach (PDFMergeItem item in items)
                {
                    // Every item points at the one merged file. OutputFileIsDir=false makes the
                    // open and explore actions target that file rather than a folder.
                    item.OutputFile = ourputFile;

                    item.OutputFileIsDir = false;
                }

                return true;
            }

            return false;
        }
        private static bool doMerge_MultipleFiles(List<PDFMergeInfo> srcFiles, SourceFileType sourceFileType, string outputFile)
        {
            // Performs the merge through SyncfusionPDFConverter. A failure is also reported as an
            // analytics event tagged with the source file type.
            bool convertSucc = SyncfusionPDFConverter.MergePDFFiles(srcFiles, outputFile);

            if (convertSucc == false)
            {
                GAManager.SendEvent("MergePDFFiles", "Fail", sourceFileType.ToString(), 1);
            }
            return convertSucc;
        }

        private void Initialize()
        {
            // The default output folder is a fixed subfolder of the user's Personal (Documents)
            // folder and is created if it is missing. The second Exists check means the text is
            // only set once the folder is really there.
            string DefaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\DraneNix";
            if (!Directory.Exists(DefaultPath))
            {
                Directory.CreateDirectory(DefaultPath);
            }

            if (Directory.Exists(DefaultPath))
            {
                outputPathTB.Text = DefaultPath;
            }
        }

        private void _Self_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize runs on every Loaded event, so each load resets the output path to the
            // default folder.
            Initialize();
        }

        //截取文本框输入字符作判断限制
        private void TB_PageTo_PreviewTextInput(Object sender, TextCompositionEventArgs e)
        {
            // Each chunk of typed text must consist only of digits. Anything else is rejected by
            // setting Handled, after a warning is shown.
            Regex regex = new Regex("^[0-9]+$");
            if (!regex.IsMatch(e.Text))
            {
               MessageBox.Show( pdfconverter.Properties.Resources.FileMergeMsgInvalidPageNumber);
               e.Handled = true;
            }
        }

        private void TB_PageFrom_PreviewTextInput(Object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("^[0-9]+$");
            if (!regex.IsMatch(e.Text))
            {
                MessageBox.Show(pdfconverter.Properties.Resources.FileMergeMsgInvalidPageNumber);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lets a path supplied from outside the panel go through the same checks as dropped or
        /// picked files. A blank path is ignored.
        /// </summary>
        public void SetInitialFileForConvert(string FileFromApp)
        {
            if (!string.IsNullOrWhiteSpace(FileFromApp))
            {
                AddFilesToConvertList(new string[] {FileFromApp});
            }
        }
    }
}
