using pdfconverter.Controls;
using pdfconverter.PdfToFilesFunc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace pdfconverter.ConvertPanels
{
    /// <summary>
    /// PDF to Docx, Rtf, Xls, Html, Xml, Text, Png or Jpeg: a list of PDFs, the output format,
    /// the output folder and Convert, as in PdfSplitPanel.
    /// </summary>
    public partial class PdfToFilesPanel : UserControl, IConvertFunction
    {
        /// <summary>
        /// The header checkbox, taken from its first Loaded event; until then status updates skip
        /// it.
        /// </summary>
        private CheckBox fileItemListCB = null;
        /// <summary>
        /// The list view's ItemsSource; the UI reflects every Add and Remove.
        /// </summary>
        private ObservableCollection<FileToPDFItem> convertFilesList = new ObservableCollection<FileToPDFItem>();

        public PdfToFilesPanel()
        {
            InitializeComponent();
            convertFilesView.ItemsSource = convertFilesList;

            // The SelectedIndex below assumes the items are added in this order, Docx first.
            var captions = new Dictionary<OutputFormat, string>
            {
                { OutputFormat.Docx, Properties.Resources.PDFtoWordText },
                { OutputFormat.Rtf, Properties.Resources.PDFtoRTFText },
                { OutputFormat.Xls, Properties.Resources.PDFtoExcelText },
                { OutputFormat.Html, Properties.Resources.PDFtoWebText },
                { OutputFormat.Xml, Properties.Resources.PDFtoXMLText },
                { OutputFormat.Text, Properties.Resources.PDFtoTextText },
                { OutputFormat.Png, Properties.Resources.PDFtoPngText },
                { OutputFormat.Jpeg, Properties.Resources.PDFtoJpegText },
            };
            foreach (var caption in captions)
            {
                TextBlock tb = new TextBlock();
                tb.Inlines.Add(FunctionButton.CaptionToInline(caption.Value));
                outputFormatCB.Items.Add(new ComboBoxItem() { Content = tb, Tag = caption.Key });
            }

            // PDFToWord..PDFToJpeg are 1..8, as Docx..Jpeg: a launch type picks its format.
            int launchFormat = (int)App.ConvertType;
            // Example: launch type 3 selects index 2, the third item; any value outside 1..8
            // selects the first.
            outputFormatCB.SelectedIndex = (launchFormat >= (int)OutputFormat.Docx && launchFormat <= (int)OutputFormat.Jpeg) ? launchFormat - 1 : 0;
        }

        public ConvertFunctionType GetPanelFunctionType()
        {
            return ConvertFunctionType.PDFtoFiles;
        }

        public void SetInitialFileForConvert(string file)
        {
            if (!String.IsNullOrWhiteSpace(file))
            {
                AddFilesToConvertList(new String[] { file });
            }
        }

        private void AddFilesToConvertList(string[] files)
        {
            if (files == null || files.Length <= 0)
            {
                return;
            }

            foreach (string file in files)
            {
                if (String.IsNullOrWhiteSpace(file)) continue;
                if ((new FileInfo(file)).Attributes.HasFlag(FileAttributes.Hidden)) continue;

                // Each rejected file gets its own message box, and the loop continues with the
                // next one.
                if (!UtilsManager.CheckFileType(SourceFileType.PDF, file))
                {
                    MessageBox.Show(Properties.Resources.FileConvertMsgUnsupportF + " " + file, "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else if (ConvertManager.IsFileAddedInList(convertFilesList, file))
                {
                    MessageBox.Show(Properties.Resources.FileConvertMsgFileAdded + " " + file, "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    FileToPDFItem item = new FileToPDFItem(file, SourceFileType.PDF);
                    convertFilesList.Add(item);
                    // The item is parsed only after it is in the list.
                    item.parseFile();
                    updateFileItemListCBStatus();
                }
            }

            // The list is shown even when no file was added.
            convertFilesView.Visibility = Visibility.Visible;
        }

        private void updateFileItemListCBStatus()
        {
            int selCnt = convertFilesList.Count(item => item.FileSelected == true);
            if (fileItemListCB != null)
            {
                // False when the list is empty or nothing is selected, true when all are, null
                // (indeterminate) for some. Example: 2 of 3 gives null.
                fileItemListCB.IsChecked = (convertFilesList.Count == 0 || selCnt == 0) ? false : selCnt == convertFilesList.Count ? (bool?)true : null;
            }
        }

        private string getUserSetOutputPath()
        {
            // A folder that no longer exists counts as unset.
            if (!String.IsNullOrWhiteSpace(outputPathTB.Text) && Directory.Exists(outputPathTB.Text))
            {
                return outputPathTB.Text;
            }
            return null;
        }

        #region EventHandler

        private void Grid_Drop(object sender, DragEventArgs e)
        {
            GAManager.SendEvent("PDFToFiles", "DragDrop", App.ConvertType.ToString(), 1, true);
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                AddFilesToConvertList((string[])e.Data.GetData(DataFormats.FileDrop));
            }
        }

        private void FileItemListCB_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the first checkbox to load is kept.
            if (fileItemListCB == null)
            {
                fileItemListCB = sender as CheckBox;
                updateFileItemListCBStatus();
            }
        }

        private void FileItemListCB_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            // A null state is turned into false, so items only ever get true or false.
            if (cb.IsChecked == null)
            {
                cb.IsChecked = false;
            }
            foreach (FileToPDFItem item in convertFilesList)
            {
                item.FileSelected = cb.IsChecked;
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
            FileToPDFItem item = (FileToPDFItem)((Button)sender).DataContext;
            // Only a finished conversion with an output file can be opened.
            if (item != null && !String.IsNullOrWhiteSpace(item.OutputFile) && item.ConvertStatus == FileCovertStatus.ConvertSucc)
            {
                UtilsManager.OpenFile(item.OutputFile);
            }
        }

        private void OpenFileInExploreBtn_Click(object sender, RoutedEventArgs e)
        {
            FileToPDFItem item = (FileToPDFItem)((Button)sender).DataContext;
            if (item != null && !String.IsNullOrWhiteSpace(item.OutputFile) && item.ConvertStatus == FileCovertStatus.ConvertSucc)
            {
                UtilsManager.OpenFileInExplore(item.OutputFile, true);
            }
        }

        private void DeleteFileBtn_Click(object sender, RoutedEventArgs e)
        {
            FileToPDFItem item = (FileToPDFItem)((Button)sender).DataContext;
            if (item != null)
            {
                // Removes the row only; no file on disk is touched.
                convertFilesList.Remove(item);
                updateFileItemListCBStatus();
            }
        }

        private void AddFileBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PDFToFiles", "AddFileBtn", App.ConvertType.ToString(), 1, true);
            AddFilesToConvertList(ConvertManager.selectSourceFiles(SourceFileType.PDF));
        }

        private void AddFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            AddFilesToConvertList(ConvertManager.selectMultiSourceFilesFromFolder(SourceFileType.PDF));
        }

        private void ClearFilesBtn_Click(object sender, RoutedEventArgs e)
        {
            convertFilesList.Clear();
            updateFileItemListCBStatus();
        }

        private void ChangeDestPathBtn_Click(object sender, RoutedEventArgs e)
        {
            string path = ConvertManager.selectOutputFolder(outputPathTB.Text);
            if (!String.IsNullOrWhiteSpace(path))
            {
                outputPathTB.Text = path;
            }
        }

        private void ConvertBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("PDFToFiles", "ConvertBtnClick", App.ConvertType.ToString(), 1, true);
            if (convertFilesList.Count <= 0)
            {
                MessageBox.Show(Properties.Resources.FileConvertMsgAddFileNoFile);
                return;
            }
            if (!convertFilesList.Any(item => item.FileSelected == true))
            {
                MessageBox.Show(Properties.Resources.FileConvertMsgAddFileOneFile);
                return;
            }

            // The Tag holds the OutputFormat given to each item when the combo box was filled.
            OutputFormat format = (OutputFormat)((ComboBoxItem)outputFormatCB.SelectedItem).Tag;
            // Read once for all files. When null, each selected file is marked failed and no task
            // is started.
            string destDir = getUserSetOutputPath();
            List<Task> tasks = new List<Task>();
            // Written by the conversion tasks under lastItemLock and read only after all of them
            // are done.
            FileToPDFItem lastFinishedItem = null;
            object lastItemLock = new object();

            foreach (FileToPDFItem item in convertFilesList)
            {
                if (item.FileSelected != true)
                {
                    continue;
                }
                // Set on the UI thread before the task starts, so the row shows progress at once.
                item.ConvertStatus = FileCovertStatus.ConvertCoverting;
                if (destDir == null)
                {
                    item.ConvertStatus = FileCovertStatus.ConvertFail;
                    continue;
                }

                // One task per file; each sets its own row's status and deselects it.
                tasks.Add(Task.Run(() =>
                {
                    bool fileCvtStatus = false;
                    try
                    {
                        // An exception counts as a failed conversion.
                        fileCvtStatus = doConvertFile(item, destDir, format);
                    }
                    catch
                    {
                    }

                    if (fileCvtStatus)
                    {
                        GAManager.SendEvent("PDFToFiles", "ConvertSucc", format.ToString(), 1, true);
                        item.ConvertStatus = FileCovertStatus.ConvertSucc;
                        lock (lastItemLock)
                        {
                            // "Last" is the one that finished last in time, not the last in list
                            // order.
                            lastFinishedItem = item;
                        }
                    }
                    else
                    {
                        GAManager.SendEvent("PDFToFiles", "ConvertFail", format.ToString(), 1, true);
                        item.ConvertStatus = FileCovertStatus.ConvertFail;
                    }
                    // Deselected whether it succeeded or failed, so the next Convert needs a new
                    // selection.
                    item.FileSelected = false;
                }));
            }

            // Once every task is done, Explorer selects the output of the last file that succeeded.
            Task.Run(() =>
            {
                // Waits on the thread pool, so the UI thread is not blocked. With no tasks it
                // returns at once and lastFinishedItem stays null.
                Task.WaitAll(tasks.ToArray());
                if (lastFinishedItem != null)
                {
                    UtilsManager.OpenFileInExplore(lastFinishedItem.OutputFile, true);
                }
            });
        }

        #endregion

        private bool doConvertFile(FileToPDFItem item, string destDir, OutputFormat format)
        {
            // Example: ".pdf" gives an empty name, so the file fails without calling the
            // converter.
            string fileName = Path.GetFileNameWithoutExtension(item.ConvertFile);
            if (String.IsNullOrWhiteSpace(fileName))
            {
                return false;
            }

            // Example: "report.pdf" gets the base name "report conv".
            List<string> resultFiles = PdfToFilesConverter.ConvertPDFToFiles(item.ConvertFile, format, destDir, fileName + " conv");
            if (resultFiles.Count == 0)
            {
                return false;
            }
            // When several files come back, only the first is kept, and that is the one opened
            // later.
            item.OutputFile = resultFiles[0];
            return true;
        }

        /// <summary>
        /// The default output folder, as in PdfSplitPanel.
        /// </summary>
        private void _Self_Loaded(object sender, RoutedEventArgs e)
        {
            // A fixed subfolder of the user's Documents folder, created when missing.
            string fullPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\DraneNix";
            if (!Directory.Exists(fullPath))
            {
                Directory.CreateDirectory(fullPath);
            }
            // The text box is set only if the folder exists at this point.
            if (Directory.Exists(fullPath))
            {
                outputPathTB.Text = fullPath;
            }
        }
    }
}
