/*
 * Collects source files, by default PDFs, from drag and drop, the add-file and add-folder pickers
 * or an initial file, and lists them in convertFilesView through the observable splitFilesList. A
 * header CheckBox captured on load is kept in step with each row's selection, and unsupported rows
 * are left out of that count. On convert, every selected row with range text and a usable output
 * folder gets its own background task. Each task turns the row's split mode, page count and range
 * text into page ranges and writes one split file set into the folder. A final task waits for all
 * of them and then opens the last successful result in Explorer.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using pdfconverter.SyncfusionFunc;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Parsing;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Security.AccessControl;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Converters;

namespace pdfconverter.ConvertPanels
{
    public partial class PdfSplitPanel : System.Windows.Controls.UserControl, IConvertFunction
    {
        /// <summary>
        /// The header "select all" CheckBox, taken from the first Loaded event. Until that runs it
        /// stays null, and updateFileItemListCBStatus only counts rows and changes nothing on
        /// screen.
        /// </summary>
        private CheckBox fileItemListCB = null;

        public static readonly DependencyProperty ParentWindowOfPdfSplitProperty =
            DependencyProperty.Register("ParentWindowOfPdfSplit", typeof(MainWindow), typeof(PdfSplitPanel), new PropertyMetadata(null));
        public static readonly DependencyProperty FunctionTypeProperty =
            DependencyProperty.Register("FunctionType", typeof(ConvertFunctionType), typeof(PdfSplitPanel), new PropertyMetadata(ConvertFunctionType.Split));

        /// <summary>
        /// Decides which files the pickers offer and which files AddFilesToConvertList accepts
        /// through UtilsManager.CheckFileType. It defaults to PDF.
        /// </summary>
        public static readonly DependencyProperty FileTypeToSplitProperty =
            DependencyProperty.Register("FileTypeToSplit", typeof(SourceFileType), typeof(PdfSplitPanel), new PropertyMetadata(SourceFileType.PDF));
        public PdfSplitPanel()
        {
            InitializeComponent();
            // Because ItemsSource is an ObservableCollection, rows added or removed later show up
            // in the list without a manual refresh.
            convertFilesView.ItemsSource = splitFilesList;
        }

        public ConvertFunctionType GetPanelFunctionType()
        {
            return FunctionType;
        }

        public MainWindow ParentWindowOfPdfSplit
        {
            get
            {
                return (MainWindow)GetValue(ParentWindowOfPdfSplitProperty);
            }
            set
            {
                SetValue(ParentWindowOfPdfSplitProperty, value);
            }
        }

        public ConvertFunctionType FunctionType
        {
            get { return (ConvertFunctionType)GetValue(FunctionTypeProperty); }
            set { SetValue(FunctionTypeProperty, value); }
        }

        public SourceFileType FileTypeToSplit
        {
            get { return (SourceFileType)GetValue(FileTypeToSplitProperty); }
            set { SetValue(FileTypeToSplitProperty, value); }
        }

        private ObservableCollection<PDFSplitItem> splitFilesList = new ObservableCollection<PDFSplitItem>();

        /// <summary>
        /// Holds one SplitTypeComboBoxItem per mode, so every row's ComboBox shares the same
        /// instances. CB_RangeModeType_Loaded can then select an entry by reference, and it matches
        /// an element of SplitRangeTypes.
        /// </summary>
        private Dictionary<SplitRangeMode, SplitTypeComboBoxItem> _rangeTypes = new Dictionary<SplitRangeMode, SplitTypeComboBoxItem>{
                            { SplitRangeMode.Fixed, new SplitTypeComboBoxItem(){SplitMode=SplitRangeMode.Fixed} },
                            { SplitRangeMode.Custom, new SplitTypeComboBoxItem(){SplitMode=SplitRangeMode.Custom} }
                        };
        /// <summary>
        /// Returns a new list on each call, but it holds the same item instances as _rangeTypes, so
        /// selecting a dictionary entry still matches an element of the list.
        /// </summary>
        public List<SplitTypeComboBoxItem> SplitRangeTypes
        {
            get
            {
                return _rangeTypes.Values.ToList();
            }
        }
        #region "Drag and Drop Files"

        /// <summary>
        /// Only FileDrop data is handled. Any other dragged format, or an empty file array, is
        /// ignored after the event is reported.
        /// </summary>
        private void Grid_Drop(object sender, DragEventArgs e)
        {
            GAManager.SendEvent("PDFmerge", "DragDrop", App.ConvertType.ToString(), 1, true);
            if (splitFilesList == null)
            {
                return;
            }
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (files != null && files.Length > 0)
                {
                    AddFilesToConvertList(files);
                }
            }
        }

        /// <summary>
        /// Only the first CheckBox that raises Loaded is kept, and later Loaded events for this
        /// handler are ignored. The header state is computed right away so it matches rows that
        /// were added before it existed.
        /// </summary>
        private void FileItemListCB_Loaded(object sender, RoutedEventArgs e)
        {
            if (fileItemListCB == null)
            {
                fileItemListCB = sender as CheckBox;
                updateFileItemListCBStatus();
            }
        }

        /// <summary>
        /// Pushes the header state down to every row except those marked ConvertUnsupport, and
        /// touches only rows whose selection differs.
        /// </summary>
        private void FileItemListCB_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            bool? cbStatus = cb.IsChecked;

            // A null value after the click counts as unchecked, so a click never leaves the rows
            // in a mixed state.
            if (cbStatus == null)
            {
                cb.IsChecked = false;
                cbStatus = false;
            }

            foreach (PDFSplitItem splitItem in splitFilesList)
            {
                if (splitItem.ConvertStatus == FileCovertStatus.ConvertUnsupport)
                {
                    continue;
                }
                if (cbStatus == true && splitItem.FileSelected == false)
                {
                    splitItem.FileSelected = true;
                }
                else if (cbStatus == false && splitItem.FileSelected == true)
                {
                    splitItem.FileSelected = false;
                }
            }
        }

        private void FileItemCB_Checked(object sender, RoutedEventArgs e)
        {
            updateFileItemListCBStatus();
        }

        private void FileItemCB_Unchecked(object sender, RoutedEventArgs e)
        {
            updateFileItemListCBStatus();
        }

        private void OpenFileBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PDFSplit", "OpenFile", App.ConvertType.ToString(), 1, true);
            // The button sits inside a row template, so its DataContext is the PDFSplitItem for
            // that row.
            PDFSplitItem item = (PDFSplitItem)((Button)sender).DataContext;
            if (item != null)
            {
                // Opening is allowed only after a successful split has set an output path. Rows
                // that are pending, converting or failed do nothing.
                if (!String.IsNullOrWhiteSpace(item.OutputFile) && item.ConvertStatus == FileCovertStatus.ConvertSucc)
                {
                    UtilsManager.OpenFile(item.OutputFile);
                }
            }
        }

        private void OpenFileInExploreBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PDFSplit", "OpenInExplore", App.ConvertType.ToString(), 1, true);
            PDFSplitItem item = (PDFSplitItem)((Button)sender).DataContext;
            if (item != null)
            {
                if (!String.IsNullOrWhiteSpace(item.OutputFile) && item.ConvertStatus == FileCovertStatus.ConvertSucc)
                {
                    UtilsManager.OpenFileInExplore(item.OutputFile, true);
                }
            }
        }

        /// <summary>
        /// Removal works on the row's DataContext. Any exception from the collection is swallowed,
        /// so a failed removal leaves the list unchanged without telling the user.
        /// </summary>
        private void DeleteFileBtn_Click(object sender, RoutedEventArgs e)
        {
            PDFSplitItem item = (PDFSplitItem)((Button)sender).DataContext;
            if (item != null)
            {
                try
                {
                    splitFilesList.Remove(item);
                }
                catch { }
            }
        }

        private void AddFileBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PDFSplit", "AddFileBtn", App.ConvertType.ToString(), 1, true);
            string[] files = ConvertManager.selectSourceFiles(this.FileTypeToSplit);
            if (files != null && files.Length > 0)
            {
                AddFilesToConvertList(files);
            }
        }

        private void AddFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            string[] files = ConvertManager.selectMultiSourceFilesFromFolder(this.FileTypeToSplit);
            if (files != null && files.Length > 0)
            {
                AddFilesToConvertList(files);
            }
        }

        private void ClearFilesBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GAManager.SendEvent("PDFSplit", "ClearFilesBtnClick", App.ConvertType.ToString(), 1, true);
                // After clearing, there are no countable rows, so the header goes back to
                // unchecked.
                splitFilesList.Clear();
                updateFileItemListCBStatus();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets the header to checked when every supported row is selected, unchecked when none is,
        /// and indeterminate (null) otherwise. For example, three supported rows with two selected
        /// give allCnt 3, selCnt 2 and unSelCnt 1, so the header shows null. Rows marked
        /// ConvertUnsupport are skipped, so an empty list or a list of only unsupported rows gives
        /// false.
        /// </summary>
        private void updateFileItemListCBStatus()
        {
            int allCnt = 0;
            int selCnt = 0;
            int unSelCnt = 0;

            Nullable<bool> fileState = false;

            foreach (PDFSplitItem splitItem in splitFilesList)
            {
                if (splitItem.ConvertStatus == FileCovertStatus.ConvertUnsupport)
                {
                    continue;
                }
                allCnt++;
                if (splitItem.FileSelected == true)
                {
                    selCnt++;
                }
                else
                {
                    unSelCnt++;
                }
            }

            if (allCnt > 0)
            {
                if (allCnt == selCnt)
                {
                    fileState = true;
                }
                else if (allCnt == unSelCnt)
                {
                    fileState = false;
                }
                else
                {
                    fileState = null;
                }
            }
            else
            {
                fileState = false;
            }

            if (fileItemListCB != null)
            {
                fileItemListCB.IsChecked = fileState;
            }
        }

        #endregion

        #region files list panel

        /// <summary>
        /// Fills each row's mode ComboBox when it loads and selects the shared entry for the row's
        /// SplitMode. The dictionary holds only Fixed and Custom, so the row's SplitMode must be
        /// one of those for the lookup to succeed.
        /// </summary>
        private void CB_RangeModeType_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            PDFSplitItem item = (PDFSplitItem)cb.DataContext;
            cb.ItemsSource = SplitRangeTypes;
            cb.SelectedItem = _rangeTypes[item.SplitMode];
        }
        #endregion


        #region Functions
        /// <summary>
        /// Checks each path in turn. Blank paths and hidden files are skipped without a message. A
        /// wrong file type or a path already in the list shows a warning and moves on to the next
        /// path, so one bad file does not stop the rest.
        /// </summary>
        private void AddFilesToConvertList(string[] files)
        {
            if (files == null || files.Length <= 0)
            {
                return;
            }

            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                if (String.IsNullOrWhiteSpace(file)) continue;
                FileAttributes fa = (new FileInfo(file)).Attributes;
                if (fa.HasFlag(FileAttributes.Hidden)) continue;

                if (UtilsManager.CheckFileType(this.FileTypeToSplit, file))
                {
                    if (!ConvertManager.IsFileAddedInList(splitFilesList, file))
                    {
                        // The row is added to the list before parseFile runs, and the header is
                        // recounted after each add so its state includes the new row.
                        PDFSplitItem item = PDFSplitItem.CreatePDFSplitItem(file);
                        if (item != null)
                        {
                            splitFilesList.Add(item);
                            item.parseFile();
                            updateFileItemListCBStatus();
                        }
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.FileConvertMsgFileAdded + " " + file, "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.FileConvertMsgUnsupportF + " " + file, "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }

            // The list view is made visible even if no file from this batch was accepted.
            convertFilesView.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Returns the folder typed in outputPathTB only if it exists on disk, and null otherwise.
        /// ConvertBtn_Click then marks every selected row as failed instead of starting tasks.
        /// </summary>
        private string getUserSetOutputPath()
        {
            if (!String.IsNullOrWhiteSpace(outputPathTB.Text) && Directory.Exists(outputPathTB.Text))
            {
                return outputPathTB.Text;
            }
            return null;
        }
        private void ChangeDestPathBtn_Click(object sender, RoutedEventArgs e)
        {
            // The folder picker opens at the current text. A blank result, such as a cancelled
            // dialog, leaves the text unchanged.
            string path = ConvertManager.selectOutputFolder(outputPathTB.Text);

            if (!String.IsNullOrWhiteSpace(path) && outputPathTB != null)
            {
                outputPathTB.Text = path;
            }
        }

        /// <summary>
        /// Runs in two passes. The first pass checks every selected row and stops the whole run,
        /// before any status changes, if any selected row has blank range text or if nothing is
        /// selected. The second pass starts one Task.Run per runnable row and returns at once, so
        /// the UI thread never waits for the splits.
        /// </summary>
        private void ConvertBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PDFSplit", "ConvertBtnClick", App.ConvertType.ToString(), 1, true);
            if (splitFilesList == null || splitFilesList.Count <= 0)
            {
                MessageBox.Show(pdfconverter.Properties.Resources.FileConvertMsgAddFileNoFile);
                return;
            }

            int cvtCount = 0;
            int convertSucc = 0;
            List<Task> tasks = new List<Task>();

            PDFSplitItem lastFinishedItem = null;
            object lastItemLock = new object();

            string destDir = getUserSetOutputPath();

            //check selected files and its page settings
            int selectedFiles = 0;
            // selectedFiles counts only selected rows that have range text. A selected row with
            // blank range text returns from the method before this count is used.
            foreach (PDFSplitItem item in splitFilesList)
            {
                if (item.FileSelected == true)
                {
                    if (String.IsNullOrWhiteSpace(item.SplitRangeText))
                    {
                        MessageBox.Show(pdfconverter.Properties.Resources.FileMergeMsgInvalidPageRange);
                        return;
                    }
                    else
                    {
                        selectedFiles++;
                    }
                }
            }

            if (selectedFiles == 0)
            {
                MessageBox.Show(pdfconverter.Properties.Resources.FileConvertMsgAddFileOneFile);
                return;
            }

            foreach (PDFSplitItem item in splitFilesList)
            {
                if (item.FileSelected == false)
                {
                    continue;
                }
                
                // Rows with no source path are skipped without changing their status.
                if (String.IsNullOrWhiteSpace(item.ConvertFile))
                {
                    continue;
                }
                cvtCount++;
                item.ConvertStatus = FileCovertStatus.ConvertCoverting;

                // With no usable output folder the row goes straight from Converting to Fail, and
                // no task is created for it.
                if (String.IsNullOrWhiteSpace(destDir))
                {
                    item.ConvertStatus = FileCovertStatus.ConvertFail;
                    continue;
                }
                
                // The foreach variable is a new variable in each iteration, so each task works on
                // its own item and not on the last one in the list.
                Task task = Task.Run(() =>
                {
                    GAManager.SendEvent("PDFSplit", "ConvertFile", App.ConvertType.ToString(), 1, true);
                    bool fileCvtStatus = false;
                    try
                    {
                        // Any exception thrown while splitting is caught here, and fileCvtStatus
                        // stays false, so the row is marked as failed.
                        fileCvtStatus = doSplitFile(item, destDir);
                    }
                    catch
                    {

                    }

                    if (fileCvtStatus == true)
                    {
                        GAManager.SendEvent("PDFSplit", "ConvertSucc", App.ConvertType.ToString(), 1, true);
                        item.ConvertStatus = FileCovertStatus.ConvertSucc;
                        convertSucc++;
                        lock (lastItemLock)
                        {
                            lastFinishedItem = item;
                        }
                        
                    }
                    else
                    {
                        GAManager.SendEvent("FilesToPDFConvert", "ConvertFail", App.ConvertType.ToString(), 1, true);
                        item.ConvertStatus = FileCovertStatus.ConvertFail;
                    }
                    // The row is deselected whether it succeeded or failed, so pressing Convert
                    // again does not redo finished rows unless the user selects them again.
                    item.FileSelected = false;
                });
                tasks.Add(task);
            }

            // Waits for every split task off the UI thread. lastFinishedItem is the successful row
            // whose task set it last in time, which need not be the last row in list order. If
            // nothing succeeded, Explorer is not opened.
            Task.Run(() =>
            {
                foreach (Task task in tasks)
                {
                    task.Wait();
                }

                if (lastFinishedItem != null)
                {
                    UtilsManager.OpenFileInExplore(lastFinishedItem.OutputFile, true);
                }
            });
        }

        /// <summary>
        /// Returns true only when at least one output file was written. OutputFiles is cleared
        /// first, so a repeated split replaces the earlier results and does not add to them.
        /// </summary>
        private bool doSplitFile(PDFSplitItem item, string destDir)
        {
            if (String.IsNullOrWhiteSpace(destDir))
            {
                return false;
            }

            // The source name without its extension becomes the output prefix. For example,
            // "report.pdf" gives "report", and SplitPDFFile receives "report split".
            string fileName = Path.GetFileNameWithoutExtension(item.ConvertFile);
            if (String.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            // The ranges come from the mode, the page count and the user's text. An empty result
            // writes nothing, and the item is then left with no output files.
            List<SplitRange> ranges = SplitRangeCalculate.GetRanges(item.SplitMode, item.PageCount, item.SplitRangeText);
            item.OutputFiles.Clear();
            if (ranges.Count > 0)
            {
                List<string> resultFiles = SyncfusionPDFConverter.SplitPDFFile(item.ConvertFile, ranges, destDir, fileName + " split" );
                if (resultFiles.Count > 0)
                {
                    foreach (string file in resultFiles)
                    {
                        item.OutputFiles.Add(file);
                    }
                }
            }
            // An empty range list and a split that writes no files both fall through to false, and
            // the item is left with an empty OutputFiles.
            if (item.OutputFiles.Count > 0)
            {
                item.OutputFileIsDir = false;
                return true;
            }
            return false;
        }


        #endregion
        #region 初始化
        private void Initialize()
        {
            // The default output folder is a fixed subfolder of the user's Personal (Documents)
            // folder. It is created if it is missing, and it is placed in the text box only if it
            // exists afterwards.
            string fullPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\DraneNix";

            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }

            if (Directory.Exists(fullPath))
            {
                outputPathTB.Text = fullPath;
            }
        }

        /// <summary>
        /// Initialize runs on every Loaded event, so each time the panel loads, the output box is
        /// set back to the default folder.
        /// </summary>
        private void _Self_Loaded(object sender, RoutedEventArgs e)
        {
            Initialize();
        }

        /// <summary>
        /// Checks each typed piece of text with the row's RangeTextCheck. Setting Handled to true
        /// stops the text from being inserted into the range box.
        /// </summary>
        private void TB_SplitRangeText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            PDFSplitItem item = (PDFSplitItem)tb.DataContext;
            if (!item.RangeTextCheck(e.Text))
            {
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// Lets a single path from outside the panel go through the same type, hidden-file and
        /// duplicate checks as dropped or picked files. Blank paths are ignored.
        /// </summary>
        public void SetInitialFileForConvert(String file)
        {
            if (!String.IsNullOrWhiteSpace(file))
            {
                AddFilesToConvertList(new String[] { file });
            }
        }
    }
}
