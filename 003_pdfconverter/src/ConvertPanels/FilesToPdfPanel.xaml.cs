/*
 * Collects source files and converts the selected ones to PDF through the Syncfusion-based
 * converter wrappers. Files arrive by drag and drop, a file picker, a folder picker or
 * SetInitialFileForConvert. They are filtered by FileTypeToConvert and held as FileToPDFItem rows
 * in an ObservableCollection bound to the list view, and a header check box both shows and drives
 * their selection. ConvertBtn_Click runs in one of two modes: image panels with ImagesAllInOne set
 * merge every selected image into one PDF through doAllinOneConvert on a single background task;
 * otherwise each selected file gets its own task running doConvert. Output goes to the folder in
 * the output path text box, which Initialize fills when the panel loads, and once every task ends
 * the last successful output is opened in Explorer.
 */
using Syncfusion.Presentation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using pdfconverter.SyncfusionFunc;

namespace pdfconverter.ConvertPanels
{
    /// <summary>
    /// FilesToPdfPanel.xaml 的交互逻辑
    /// </summary>
    public partial class FilesToPdfPanel : UserControl, IConvertFunction
    {
        #region UI

        /// <summary>
        /// Dependency property holding the owning MainWindow, settable from the XAML that hosts the
        /// panel; it defaults to null.
        /// </summary>
        public static readonly DependencyProperty ParentWindowOfFile2PdfProperty =
            DependencyProperty.Register("ParentWindowOfFile2Pdf", typeof(MainWindow), typeof(FilesToPdfPanel), new PropertyMetadata(null));

        public MainWindow ParentWindowOfFile2Pdf
        {
            set { SetValue(ParentWindowOfFile2PdfProperty, value); }
            get { return (MainWindow)GetValue(ParentWindowOfFile2PdfProperty); }
        }

        /// <summary>
        /// Chooses the conversion mode in ConvertBtn_Click and which extra settings
        /// UserControl_Loaded reveals; it defaults to the enum's default value.
        /// </summary>
        public static readonly DependencyProperty FunctionTypeProperty = DependencyProperty.Register("FunctionType",
            typeof(ConvertFunctionType), typeof(FilesToPdfPanel), new PropertyMetadata(default(ConvertFunctionType)));
        public ConvertFunctionType FunctionType
        {
            set { SetValue(FunctionTypeProperty, value); }
            get { return (ConvertFunctionType)GetValue(FunctionTypeProperty); }
        }

        /// <summary>
        /// Source type used to filter added paths and to configure the file and folder pickers; it
        /// defaults to Word.
        /// </summary>
        public static readonly DependencyProperty FileTypeToConvertProperty = DependencyProperty.Register("FileTypeToConvert",
            typeof(SourceFileType), typeof(FilesToPdfPanel), new PropertyMetadata(SourceFileType.Word));
        public SourceFileType FileTypeToConvert
        {
            set { SetValue(FileTypeToConvertProperty, value); }
            get { return (SourceFileType)GetValue(FileTypeToConvertProperty); }
        }

        /// <summary>
        /// Only consulted when FunctionType is ImageToPDF: true merges all selected images into one
        /// PDF, false converts each image to its own PDF. It defaults to true.
        /// </summary>
        public static readonly DependencyProperty ImagesAllInOneProperty = DependencyProperty.Register("ImagesAllInOne",
            typeof(bool), typeof(FilesToPdfPanel), new PropertyMetadata(true));
        public bool ImagesAllInOne
        {
            set { SetValue(ImagesAllInOneProperty, value); }
            get { return (bool)GetValue(ImagesAllInOneProperty); }
        }

        /// <summary>
        /// Only consulted when FunctionType is ExcelToPDF, where true routes each workbook through
        /// ExcelToPDFSheetPerDoc instead of ExcelToPDF. It defaults to true.
        /// </summary>
        public static readonly DependencyProperty SheetPerDocProperty = DependencyProperty.Register("SheetPerDoc",
            typeof(bool), typeof(FilesToPdfPanel), new PropertyMetadata(true));
        public bool SheetPerDoc
        {
            set { SetValue(SheetPerDocProperty, value); }
            get { return (bool)GetValue(SheetPerDocProperty); }
        }
        #endregion

        /// <summary>
        /// Select-all check box, taken from the sender of its first Loaded event; until then it is
        /// null and updateFileItemListCBStatus computes the state without applying it.
        /// </summary>
        private CheckBox fileItemListCB = null;
        /// <summary>
        /// One row per accepted path; the constructor binds it as the view's ItemsSource, so adds,
        /// removes and Clear show up in the list directly.
        /// </summary>
        private ObservableCollection<FileToPDFItem> convertFilesList = new ObservableCollection<FileToPDFItem>();

        public FilesToPdfPanel()
        {
            InitializeComponent();
            convertFilesView.ItemsSource = convertFilesList;
        }

        /// <summary>
        /// Recomputes the tri-state header box from the rows, counting only rows whose status is
        /// not ConvertUnsupport. All counted rows selected gives true, none selected gives false, a
        /// mix gives null (indeterminate); for example 3 supported rows with 2 selected match
        /// neither count and give null. Called after adds, Clear, header load and every row check
        /// or uncheck.
        /// </summary>
        private void updateFileItemListCBStatus()
        {
            int selectedFileCount = 0;
            int unSelectFileCount = 0;
            int totalSupportFileCount = 0;
            bool? updateStatus = false;

            foreach (FileToPDFItem item in convertFilesList)
            {
                if (item.ConvertStatus != FileCovertStatus.ConvertUnsupport)
                {
                    totalSupportFileCount++;

                    if (item.FileSelected == true)
                    {
                        selectedFileCount++;
                    }
                    else
                    {
                        unSelectFileCount++;
                    }
                }
            }

            // No counted rows, from an empty list or only unsupported rows, shows as unchecked.
            if (totalSupportFileCount <= 0)
            {
                updateStatus = false;
            }
            else if (totalSupportFileCount == selectedFileCount)
            {
                updateStatus = true;
            }
            else if (totalSupportFileCount == unSelectFileCount)
            {
                updateStatus = false;
            }
            else
            {
                updateStatus = null;
            }

            if (fileItemListCB != null)
            {
                fileItemListCB.IsChecked = updateStatus;
            }
        }

        /// <summary>
        /// Returns the text box path only when it is non-blank and names an existing directory;
        /// otherwise null, which ConvertBtn_Click and both convert helpers treat as a failed row.
        /// </summary>
        private string getUserSetOutputPath()
        {
            string output_path = null;

            if (!string.IsNullOrWhiteSpace(this.outputPathTB.Text) &&
                System.IO.Directory.Exists(this.outputPathTB.Text))
            {
                output_path = this.outputPathTB.Text;
            }

            return output_path;
        }

        /// <summary>
        /// Runs each path through the same filters whatever its source: blank and hidden paths are
        /// skipped silently, while a path of the wrong type or one already in the list raises a
        /// warning dialog, one per rejected path. Accepted paths become new rows and the header box
        /// is refreshed after each.
        /// </summary>
        private void AddFilesToConvertList(String[] files)
        {
            if (files != null && files.Length > 0)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    string fpath = files[i];
                    if (string.IsNullOrWhiteSpace(fpath))
                    {
                        continue;
                    }

                    //跳过隐藏的文件
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(fpath);
                    if (fileInfo.Attributes.HasFlag(System.IO.FileAttributes.Hidden))
                    {
                        continue;
                    }

                    // The type test is against FileTypeToConvert, so the same file is accepted on
                    // one panel and rejected on another.
                    if (UtilsManager.CheckFileType(this.FileTypeToConvert, fpath))
                    {
                        // The duplicate check is done before building the row, so the same path
                        // can be dropped twice and only the first creates a row.
                        if (!ConvertManager.IsFileAddedInList(this.convertFilesList, fpath))
                        {
                            FileToPDFItem newitem = new FileToPDFItem(fpath, this.FileTypeToConvert);
                            this.convertFilesList.Add(newitem);
                            // The row is added to the bound list first and parsed afterwards.
                            newitem.parseFile();

                            updateFileItemListCBStatus();
                        }
                        else
                        {
                            MessageBox.Show(pdfconverter.Properties.Resources.FileConvertMsgFileAdded + " " +
                                            fpath,
                                            "", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        MessageBox.Show(pdfconverter.Properties.Resources.FileConvertMsgUnsupportF + " " +
                                        fpath,
                                        "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }

                // The list view is made visible whenever a non-empty array arrives, even if every
                // path in it was rejected.
                this.convertFilesView.Visibility = Visibility.Visible;
            } //if
        }

        #region EventHandler

        /// <summary>
        /// Accepts only file-drop data; the dropped paths go through AddFilesToConvertList with the
        /// same filters as picker results. An event is sent through GAManager first, tagged with
        /// App.ConvertType.
        /// </summary>
        private void Grid_Drop(object sender, DragEventArgs e)
        {
            GAManager.SendEvent("FilesToPdfConvert", "DragDrop", App.ConvertType.ToString());

            if (this.convertFilesList == null)
            {
                return;
            }

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                String[] rawFiles = (String[])e.Data.GetData(DataFormats.FileDrop);
                if (rawFiles != null && rawFiles.Length > 0)
                {
                    AddFilesToConvertList(rawFiles);
                }
            }
        }

        /// <summary>
        /// The picker is given FileTypeToConvert; a null or empty result, such as from cancelling,
        /// adds nothing.
        /// </summary>
        private void AddFileBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("FileToPDFConvert", "AddFileBtn", App.ConvertType.ToString());

            String[] file_paths = ConvertManager.selectSourceFiles(this.FileTypeToConvert);
            if (file_paths != null && file_paths.Length > 0)
            {
                AddFilesToConvertList(file_paths);
            }
        }

        /// <summary>
        /// Folder selection yields a path array filtered by FileTypeToConvert; null or empty
        /// results are ignored.
        /// </summary>
        private void AddFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            string[] file_paths = ConvertManager.selectMultiSourceFilesFromFolder(this.FileTypeToConvert);
            if (file_paths != null && file_paths.Length > 0)
            {
                AddFilesToConvertList(file_paths);
            }
        }

        /// <summary>
        /// Removes every row; the header then finds no counted rows and shows unchecked. Any
        /// exception here is swallowed.
        /// </summary>
        private void ClearFilesBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GAManager.SendEvent("FilesToPdfConvert", "ClearFilesBtnClick", App.ConvertType.ToString());
                this.convertFilesList.Clear();
                updateFileItemListCBStatus();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps only the first check box that reports Loaded; later Loaded events, including
        /// repeats from the same box, are ignored. Its state is synced at once so it matches rows
        /// added before it existed.
        /// </summary>
        private void FileItemListCB_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.fileItemListCB == null)
            {
                this.fileItemListCB = sender as CheckBox;
                updateFileItemListCBStatus();
            }
        }

        /// <summary>
        /// Applies the header box's new state to every supported row: checked selects them all,
        /// unchecked deselects them all.
        /// </summary>
        private void FileItemListCB_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;

            // A null state after the click is treated as unchecked, so the loop below clears every
            // selection.
            if (cb.IsChecked == null)
            {
                cb.IsChecked = false;
            }

            bool selAll = (bool)cb.IsChecked;
            foreach (FileToPDFItem item in this.convertFilesList)
            {
                // Rows marked ConvertUnsupport are left as they are, matching how the header count
                // ignores them.
                if (item.ConvertStatus != FileCovertStatus.ConvertUnsupport)
                {
                    if (selAll == true)
                    {
                        if (item.FileSelected == false)
                            item.FileSelected = true;
                    }
                    else
                    {
                        if (item.FileSelected == true)
                            item.FileSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// The clicked button's DataContext is the bound FileToPDFItem for its row, which is
        /// removed from the list; removal errors are swallowed.
        /// </summary>
        private void DeleteFileBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("FileToPDFConvert", "DeleteFile", App.ConvertType.ToString());

            Button btn = (Button)sender;
            FileToPDFItem item = (FileToPDFItem)btn.DataContext;
            if (item != null)
            {
                try
                {
                    this.convertFilesList.Remove(item);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Shows the row's output in Explorer only when the row converted successfully and has a
        /// non-blank OutputFile.
        /// </summary>
        private void OpenFileInExploreBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("FileToPDFConvert", "OpenInExplore", App.ConvertType.ToString());

            Button btn = (Button)sender;
            FileToPDFItem item = (FileToPDFItem)btn.DataContext;
            if (item != null)
            {
                if (!string.IsNullOrWhiteSpace(item.OutputFile) &&
                    item.ConvertStatus == FileCovertStatus.ConvertSucc)
                {
                    UtilsManager.OpenFileInExplore(item.OutputFile);
                }
            }
        }

        /// <summary>
        /// Each row check box's Checked and Unchecked events keep the header box in sync.
        /// </summary>
        private void FileItemCB_Checked(object sender, RoutedEventArgs e)
        {
            updateFileItemListCBStatus();
        }

        private void FileItemCB_Unchecked(object sender, RoutedEventArgs e)
        {
            updateFileItemListCBStatus();
        }

        /// <summary>
        /// Validates on the UI thread, then starts background tasks and returns at once. An empty
        /// list or a list with nothing selected shows a message and starts no work. Rows change
        /// status to converting and then to success or fail as tasks finish, and finished rows are
        /// deselected. A last task waits for all the others and opens the latest successful output.
        /// </summary>
        private void ConvertBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("FileToPDFConvert", "ConvertBtnClick", App.ConvertType.ToString());

            if (this.convertFilesList == null ||
                this.convertFilesList.Count <= 0)
            {
                MessageBox.Show(pdfconverter.Properties.Resources.FileConvertMsgAddFileNoFile);
                return;
            }

            // These locals are captured by every task lambda below; lastFinishedItem is written
            // under lastItemLock because tasks finish on thread-pool threads.
            int selectCount = 0;
            int convertSucc = 0;
            List<Task> tasks = new List<Task>();
            List<string> srcFiles = new List<string>();
            Dictionary<string, FileToPDFItem> items = new Dictionary<string, FileToPDFItem>();
            FileToPDFItem lastFinishedItem = null;
            object lastItemLock = new object();
            // All-in-one mode applies only to image panels with ImagesAllInOne set; every other
            // combination converts file by file.
            if (this.FunctionType == ConvertFunctionType.ImageToPDF && this.ImagesAllInOne)
            {
                // The output folder is read here on the UI thread, since the text box cannot be
                // read from the background task.
                string destDir = getUserSetOutputPath();          
                int sel_count = 0;
                foreach (FileToPDFItem item in this.convertFilesList)
                {
                    if (item.FileSelected == true)
                    {
                        sel_count++;
                    }
                }

                if (sel_count == 0)
                {
                    MessageBox.Show(pdfconverter.Properties.Resources.FileConvertMsgAddFileOneFile);
                    return;
                }

                // A single task gathers selected rows with a non-blank ConvertFile into items,
                // keyed by ConvertFile, marks them converting, and then makes one merged
                // conversion for all of them.
                Task tsk = Task.Run(() =>
                {
                    foreach (FileToPDFItem item in this.convertFilesList)
                    {
                        if (item.FileSelected == false)
                        {
                            continue;
                        }

                        if (string.IsNullOrWhiteSpace(item.ConvertFile))
                        {
                            continue;
                        }

                        srcFiles.Add(item.ConvertFile);
                        items.Add(item.ConvertFile, item);

                        selectCount++;
                        item.ConvertStatus = FileCovertStatus.ConvertCoverting;

                        // With no valid output folder the row is marked failed now;
                        // doAllinOneConvert then returns false and the fail branch sets the same
                        // status again.
                        if (string.IsNullOrWhiteSpace(destDir))
                        {
                            item.ConvertStatus = FileCovertStatus.ConvertFail;
                        }
                    }

                    try
                    {
                        GAManager.SendEvent("FilesToPDFConvert", "ConvertFile", App.ConvertType.ToString());
                        // On success every gathered row shares the one merged output file, so each
                        // is marked succeeded, deselected and counted, and whichever row the loop
                        // writes last becomes lastFinishedItem.
                        if (this.doAllinOneConvert(items.Values.ToList(), destDir))
                        {
                            GAManager.SendEvent("FilesToPDFConvert", "ConvertSucc", App.ConvertType.ToString());

                            //convert succ
                            foreach (FileToPDFItem item in items.Values)
                            {
                                item.ConvertStatus = FileCovertStatus.ConvertSucc;

                                convertSucc++;
                                item.FileSelected = false;

                                lock (lastItemLock)
                                {
                                    lastFinishedItem = item;
                                }
                            }
                        }
                        else
                        {
                            // On failure every gathered row is marked failed and deselected; their
                            // OutputFile is not set, so the open buttons stay inactive for them.
                            GAManager.SendEvent("FilesToPDFConvert", "ConvertFail", App.ConvertType.ToString());
                            //convert fail
                            foreach (FileToPDFItem item in items.Values)
                            {
                                item.ConvertStatus = FileCovertStatus.ConvertFail;
                                item.FileSelected = false;
                            }
                        }
                    }
                    catch
                    {
                        // An image the converter cannot read throws: the rows fail as above.
                        foreach (FileToPDFItem item in items.Values)
                        {
                            item.ConvertStatus = FileCovertStatus.ConvertFail;
                            item.FileSelected = false;
                        }
                    }

                });
                // In this mode the tasks list holds just this one task.
                tasks.Add(tsk);
            }
            else
            {
                //convert each source file to an outputfile
                string destDir = getUserSetOutputPath();

                int sel_count = 0;
                foreach (FileToPDFItem item in this.convertFilesList)
                {
                    if (item.FileSelected == true)
                    {
                        sel_count++;
                    }
                }

                if (sel_count == 0)
                {
                    MessageBox.Show(pdfconverter.Properties.Resources.FileConvertMsgAddFileOneFile);
                    return;
                }

                // This loop runs on the UI thread; only the conversions themselves move to tasks.
                foreach (FileToPDFItem item in this.convertFilesList)
                {
                    if (item.FileSelected == false)
                    {
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(item.ConvertFile))
                    {
                        continue;
                    }

                    selectCount++;
                    item.ConvertStatus = FileCovertStatus.ConvertCoverting;

                    // With no valid output folder the row fails at once and no task is started for
                    // it.
                    if (string.IsNullOrWhiteSpace(destDir))
                    {
                        item.ConvertStatus = FileCovertStatus.ConvertFail;
                        continue;
                    }

                    // The dependency property is read here on the UI thread into a local, which
                    // the task captures; it is true only for Excel panels with SheetPerDoc set.
                    var SheetPerDoc = false;
                    if(this.FunctionType == ConvertFunctionType.ExcelToPDF && this.SheetPerDoc)
                    {
                        SheetPerDoc = true;
                    }

                    // Each foreach iteration has its own item variable, so every task converts its
                    // own row.
                    Task tsk = Task.Run(() =>
                    {
                        GAManager.SendEvent("FilesToPDFConvert", "ConvertFile", App.ConvertType.ToString());
                        bool doConvertREsult = false;
                        // Exceptions thrown by the converter are swallowed and treated the same as
                        // a false result.
                        try
                        {                           
                            doConvertREsult = this.doConvert(item, destDir, SheetPerDoc);
                        }
                        catch
                        {
                        }

                        if (doConvertREsult)
                        {
                            GAManager.SendEvent("FilesToPDFConvert", "ConvertSucc", App.ConvertType.ToString());

                            //convert succ
                            item.ConvertStatus = FileCovertStatus.ConvertSucc;
                            convertSucc++;

                            // lastFinishedItem ends up as whichever successful task finishes last
                            // in time, so Explorer opens that file's output.
                            lock (lastItemLock)
                            {
                                lastFinishedItem = item;
                            }

                        }
                        else
                        {
                            GAManager.SendEvent("FilesToPDFConvert", "ConvertFail", App.ConvertType.ToString());
                            //convert fail
                            item.ConvertStatus = FileCovertStatus.ConvertFail;
                        }

                        // Rows are deselected whether they succeeded or failed, so pressing
                        // Convert again with nothing reselected shows the select-a-file message.
                        item.FileSelected = false;
                    });
                    tasks.Add(tsk);
                }
            }


            // Waits for the tasks one after another, which returns once all have finished, then
            // opens the last successful output in Explorer. If none succeeded nothing is opened.
            // This runs off the UI thread so the click handler does not block.
            Task.Run(() =>
            {
                foreach (Task tsk in tasks)
                {
                    tsk.Wait();
                }

                if (lastFinishedItem != null)
                {
                    UtilsManager.OpenFileInExplore(lastFinishedItem.OutputFile);
                }
            });
        }
        
        /// <summary>
        /// Merges the given source paths into the single PDF at outputFile; for images it calls
        /// ImagesToPDF with the paths in list order. A false result sends a ConvertApi Fail event
        /// tagged with the source type before returning.
        /// </summary>
        private static bool doConvert_MultipleFiles(List<string> srcFiles, SourceFileType sourceFileType, string outputFile)
        {
            bool convertSucc = false;

            switch (sourceFileType)
            {
                case SourceFileType.Image:
                    {
                        convertSucc = pdfconverter.SyncfusionFunc.SyncfusionPDFConverter.ImagesToPDF(srcFiles, outputFile);
                    }
                    break;
                case SourceFileType.Word:
                    {

                    }
                    break;
                case SourceFileType.Excel:
                    {
                    }
                    break;
                case SourceFileType.PPT:
                    {
                     
                    }
                    break;
            }

            if (!convertSucc)
            {
                GAManager.SendEvent("ConvertApi", "Fail", sourceFileType.ToString());
            }

            return convertSucc;
        }

        /// <summary>
        /// Converts one source file to outputFile with the wrapper that matches the source type.
        /// For Excel, SheetPerDoc chooses ExcelToPDFSheetPerDoc instead of ExcelToPDF. A type value
        /// not listed in the switch leaves the result false, and any false result sends a
        /// ConvertApi Fail event tagged with the type.
        /// </summary>
        private static bool doConvert_OutputSingleFile(string srcFile, 
                                                       SourceFileType sourceFileType, 
                                                       string outputFile,
                                                       bool SheetPerDoc)
        {
            bool convertSucc = false;

            switch (sourceFileType)
            {
                case SourceFileType.Word:
                    {
                        convertSucc = pdfconverter.SyncfusionFunc.SyncfusionPDFConverter.WordToPDF(srcFile, outputFile);
                    }
                    break;
                case SourceFileType.Excel:
                    {
                        if(!SheetPerDoc)
                        {
                            convertSucc = pdfconverter.SyncfusionFunc.SyncfusionPDFConverter.ExcelToPDF(srcFile, outputFile);
                        }
                        else
                        {
                            convertSucc = pdfconverter.SyncfusionFunc.SyncfusionPDFConverter.ExcelToPDFSheetPerDoc(srcFile,
                                outputFile);
                        }
                    }
                    break;
                case SourceFileType.PPT:
                    {
                        convertSucc = pdfconverter.SyncfusionFunc.SyncfusionPDFConverter.PPTToPdf(srcFile, outputFile);
                    }
                    break;
                case SourceFileType.Image:
                    {
                        convertSucc = pdfconverter.SyncfusionFunc.SyncfusionPDFConverter.ImageToPDF(srcFile, outputFile);
                    }
                    break;
            }

            if (!convertSucc)
            {
                GAManager.SendEvent("ConvertApi", "Fail", sourceFileType.ToString());
            }

            return convertSucc;
        }

        /// <summary>
        /// Builds one output path and merges every row's ConvertFile into it. The name base comes
        /// from the first row: C:\pics\cat.png gives "cat", so GetUniqueOutputName receives "cat
        /// conv", destDir and "pdf". The source type also comes from the first row. Returns false
        /// without touching the rows when the folder, name or unique path is blank or the merge
        /// fails.
        /// </summary>
        private bool doAllinOneConvert(List<FileToPDFItem> items, string destDir)
        {
            if (string.IsNullOrWhiteSpace(destDir))
            {
                return false;
            }


            // items must not be empty: on an empty list this indexer throws, and the caller's
            // catch absorbs it with no rows to update.
            FileToPDFItem firstItem = items[0];

            string fname = System.IO.Path.GetFileNameWithoutExtension(firstItem.ConvertFile);
            if (string.IsNullOrWhiteSpace(fname))
            {
                return false;
            }

            string outputFile = UtilsManager.GetUniqueOutputName(fname + " conv", destDir, "pdf");
            if (string.IsNullOrWhiteSpace(outputFile))
            {
                return false;
            }

            // Source paths are passed in the same order as items, which sets the order passed to
            // the image merge.
            List<string> srcFiles = new List<string>();
            foreach (FileToPDFItem item in items)
            {
                srcFiles.Add(item.ConvertFile);
            }

            bool convertSucc = doConvert_MultipleFiles(srcFiles, firstItem.FileType, outputFile);

            // Every row gets the same OutputFile, so the open and Explorer buttons on any of them
            // reach the merged PDF.
            if (convertSucc)
            {
                foreach (FileToPDFItem item in items)
                {
                    item.OutputFile = outputFile;
                    item.OutputFileIsDir = false;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Converts one row into its own PDF in destDir; the name base is the row's file name plus
        /// " conv", so report.docx passes "report conv" to GetUniqueOutputName. OutputFile is set
        /// only on success, and the open and Explorer buttons need it together with the ConvertSucc
        /// status.
        /// </summary>
        private bool doConvert(FileToPDFItem item, string destDir, bool SheetPerDoc = false)
        {
            if (string.IsNullOrWhiteSpace(destDir))
            {
                return false;
            }

            string fname = System.IO.Path.GetFileNameWithoutExtension(item.ConvertFile);
            if (string.IsNullOrWhiteSpace(fname))
            {
                return false;
            }

            string outputFile = UtilsManager.GetUniqueOutputName(fname + " conv", destDir, "pdf");
            if (string.IsNullOrWhiteSpace(outputFile))
            {
                return false;
            }

            bool convertSucc = doConvert_OutputSingleFile(item.ConvertFile, item.FileType, outputFile, SheetPerDoc);
          
            if (convertSucc)
            {
                item.OutputFile = outputFile;
                item.OutputFileIsDir = false;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the converted PDF with UtilsManager.OpenFile, but only for rows that succeeded and
        /// have a non-blank OutputFile.
        /// </summary>
        private void OpenFileBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("FileToPDFConvert", "OpenFile", App.ConvertType.ToString());

            Button btn = (Button)sender;
            FileToPDFItem item = (FileToPDFItem)btn.DataContext;
            if (item != null)
            {
                if (!string.IsNullOrWhiteSpace(item.OutputFile) &&
                    item.ConvertStatus == FileCovertStatus.ConvertSucc)
                {
                    UtilsManager.OpenFile(item.OutputFile);
                }
            }
        }

        /// <summary>
        /// The folder picker starts from the current text; a blank result, such as from cancelling,
        /// leaves the path unchanged.
        /// </summary>
        private void ChangeDestPathBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("FileToPDFConvert", "ChangeOutputPathBtn", App.ConvertType.ToString());

            var newSelPath = ConvertManager.selectOutputFolder(this.outputPathTB.Text);
            if(!string.IsNullOrWhiteSpace(newSelPath))
            {
                if(this.outputPathTB != null)
                {
                    this.outputPathTB.Text = newSelPath;
                }
            }
        }

        #endregion

        #region IConvertFunction interface

        /// <summary>
        /// Reports this panel's FunctionType through IConvertFunction.
        /// </summary>
        public ConvertFunctionType GetPanelFunctionType()
        {
            return FunctionType;
        }

        #endregion

        /// <summary>
        /// Every Loaded event calls Initialize, which resets the output path text to the default
        /// folder. Panels for Excel or images then reveal their extra setting; this handler only
        /// shows those controls and never hides them.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
            if(this.FunctionType == ConvertFunctionType.ExcelToPDF)
            {
                this.SP_ExcelConvertSetting.Visibility = Visibility.Visible;
            }

            if(this.FunctionType == ConvertFunctionType.ImageToPDF)
            {
                this.Image2PDF_CheckBox_ImageInOnePage.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The default output folder is a fixed subfolder of the user's Personal special folder,
        /// created if it is missing; the path text is set only once the folder exists.
        /// </summary>
        private void Initialize()
        {
            string def_folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                "\\BreeZip";
            if (!System.IO.Directory.Exists(def_folder))
            {
                System.IO.Directory.CreateDirectory(def_folder);
            }

            if (System.IO.Directory.Exists(def_folder))
            {
                this.outputPathTB.Text = def_folder;
            }

        }

        /// <summary>
        /// Entry point for adding one path from outside the panel; a blank path is ignored, and any
        /// other path goes through the same filters and warnings as dropped files.
        /// </summary>
        public void SetInitialFileForConvert(string file)
        {
            if(!string.IsNullOrWhiteSpace(file))
            {
                AddFilesToConvertList(new string[] { file });
            }
        }
    }
}
