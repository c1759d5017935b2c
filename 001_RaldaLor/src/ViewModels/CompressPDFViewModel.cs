/*
 * Backs a WPF screen that compresses PDF files. It holds an observable list of file entries and
 * lets the user add, select, remove and clear them and give each one a compression level, then
 * compresses the selected entries in parallel. Adding or removing an entry fires
 * CollectionChanged, which hooks the entry's PropertyChanged into Item_PropertyChanged. Both
 * handlers refresh the tri-state select-all value, recompute the three level flags in
 * SelectModeChanged and recount SelectedCompressingCount, and those flags decide the level a newly
 * added file gets. BeginWorks starts ProcessingFilesAsync, which sends status and selection
 * changes through the UI dispatcher, opens the output folder when any file succeeds and offers a
 * feedback window for failures.
 */
using RaldaLor.Models;
using RaldaLor.Properties;
using RaldaLor.Utils;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using pdfconverter.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Windows.Storage;
using Window = System.Windows.Window;

namespace RaldaLor.ViewModels
{
    public class CompressPDFViewModel : ViewModelBase
    {
        /// <summary>
        /// 源文件的临时目录
        /// </summary>
        private static readonly string CompressTemp = Path.Combine(ApplicationData.Current.TemporaryFolder.Path, @"Compress");
        /// <summary>
        /// Per-level subfolders under the temporary folder. Being static readonly, these paths and
        /// the base path are built once, when the class is first used.
        /// </summary>
        private static readonly string CompressHigh = Path.Combine(CompressTemp, "Hight");
        private static readonly string CompressMeidum = Path.Combine(CompressTemp, "Meidum");
        private static readonly string CompressLow = Path.Combine(CompressTemp, "Low");

        /// <summary>
        /// Destination for compressed files. It is set in the constructor, copied into each new
        /// entry's CompressedDir, and copied into each entry again when its compression starts.
        /// </summary>
        private string compressOutputPath;
        private string compressedHighSize="";
        private string compressedMediumSize="";
        private string compressedLowSize="";
        /// <summary>
        /// The three flags mirror the compression level shared by the selected entries. Medium
        /// starts true to match the state SelectModeChanged restores for an empty list.
        /// </summary>
        private bool isSetAllMidCompress = true;
        private bool isSetAllLowCompress;
        private bool isSetAllHighCompress;
        /// <summary>
        /// Set by NotityCompressModeChanged while it rewrites levels, so the per-entry change
        /// events it triggers do not rerun SelectModeChanged in the middle of the loop.
        /// </summary>
        private bool IsLock = false;


        /// <summary>
        /// Entry list bound by the view. The setter is private, so the CollectionChanged
        /// subscription made in the constructor stays on this instance.
        /// </summary>
        public ObservableCollection<CompressPDFModel> CompressPDFList { get; private set; } =
        new ObservableCollection<CompressPDFModel>();

        public CompressPDFViewModel()
        {
            // The output folder is a fixed subfolder of the user's Documents folder.
            // Directory.CreateDirectory also creates any missing parent folders.
            CompressOutputPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BreeZip", "Compressed");
            if (!Directory.Exists(CompressOutputPath))
            {
                Directory.CreateDirectory(compressOutputPath);
            }
            // Subscribing here means every later Add or Remove wires or unwires that entry's
            // PropertyChanged handler.
            CompressPDFList.CollectionChanged += CompressPDFList_CollectionChanged;
        }

        public string CompressOutputPath
        {
            get => compressOutputPath;
            set => Set(ref compressOutputPath, value);
        }

        private string CompressedHighSize
        {
            get => compressedHighSize;
            set => Set(ref compressedHighSize, value);
        }

        private string CompressedMediumSize
        {
            get => compressedMediumSize;
            set => Set(ref compressedMediumSize, value);
        }

        private string CompressedLowSize
        {
            get => compressedLowSize;
            set => Set(ref compressedLowSize, value);
        }

        public bool IsSetAllHighCompress
        {
            get => isSetAllHighCompress;
            set => Set(ref isSetAllHighCompress, value);
        }
        public bool IsSetAllMidCompress
        {
            get => isSetAllMidCompress;
            set => Set(ref isSetAllMidCompress, value);
        }
        public bool IsSetAllLowCompress
        {
            get => isSetAllLowCompress;
            set => Set(ref isSetAllLowCompress, value);
        }



        /// <summary>
        /// Tri-state select-all value: false when the list is empty or nothing is selected, true
        /// when every entry is selected, null when only some are. Example: 5 entries with 2
        /// selected gives null. Setting null counts as false and clears every selection.
        /// </summary>
        public bool? IsAllCompressImageFileSelected
        {
            get
            {
                if (CompressPDFList == null || CompressPDFList.Count <= 0)
                    return false;
                var CompressPDFCount = CompressPDFList.Count;
                var CompressPDFSelectedCount = CompressPDFList.Count(r => r.IsFileSelected == true);
                if (CompressPDFSelectedCount <= 0) return false;
                if (CompressPDFCount == CompressPDFSelectedCount)
                    return true;
                else
                    return null;
            }
            set
            {
                var newSelectState = value ?? false;
                // Each IsFileSelected change raises the entry's PropertyChanged, which reaches
                // Item_PropertyChanged and refreshes this property for the view.
                SelectAllCompressImageFiles(newSelectState);
            }
        }

        private CompressionCustomLevel compressLevel;
        /// <summary>
        /// Level chosen by the SetLow, SetMid and SetHigh commands. NotityCompressModeChanged
        /// copies it to the selected entries; the compression itself reads each entry's own level
        /// instead.
        /// </summary>
        public CompressionCustomLevel CompressLevel
        {
            get => compressLevel;
            set => Set(ref compressLevel, value);

        }

        private int selectedCompressingCount;
        /// <summary>
        /// Count of selected entries that are not currently compressing. It is recomputed on every
        /// list change and on every IsFileSelected or CompressedStatus change. Example: 3 selected
        /// entries with 1 compressing gives 2.
        /// </summary>
        public int SelectedCompressingCount
        {
            get => selectedCompressingCount;
            set => Set(ref selectedCompressingCount, value);
        }

        private RelayCommand addOneFile;
        /// <summary>
        /// Gets the AddOneFile.
        /// </summary>
        public RelayCommand AddOneFile =>
            addOneFile
            ?? (addOneFile = new RelayCommand(
                                  () =>
                                      {
                                          // Each chosen path goes through AddOneFileToFileList,
                                          // which skips blank paths and shows a message for paths
                                          // already listed; the remaining files in the selection
                                          // are still added.
                                          var files = UtilManager.selectMultiFiles("Portable Document Format", ".pdf;*.pdf;");
                                          if (files == null || files.Length <= 0) return;
                                          foreach (string file in files)
                                          {
                                              AddOneFileToFileList(file);
                                          }
                                      }));

        private RelayCommand clearFiles;
        /// <summary>
        /// Gets the ClearFiles.
        /// </summary>
        public RelayCommand ClearFiles
        {
            get
            {
                return clearFiles
                       ?? (clearFiles = new RelayCommand(
                                           () =>
                                               {
                                                   // With no selected entry the user only gets a
                                                   // notice; otherwise removal requires Yes in the
                                                   // confirmation box.
                                                   if (CompressPDFList?.Count(f => f.IsFileSelected == true) == 0)
                                                   {
                                                       MessageBox.Show(Properties.Resources.WinCompressClearFileMsg);
                                                       return;
                                                   }

                                                   if (MessageBox.Show(Properties.Resources.WinCompressClearFileConfirmMsg,
                                                                       UtilManager.GetProductName(), MessageBoxButton.YesNo)
                                                       == MessageBoxResult.Yes)
                                                   {
                                                       // Removes only the selected entries, not the whole
                                                       // list.
                                                       ClearAllSelectedFileItems();
                                                   }
                                               }));
            }
        }

        private RelayCommand setLowCompressMode;
        /// <summary>
        /// Gets the SetLowCompress.
        /// </summary>
        public RelayCommand SetLowCompress
        {
            get
            {
                return setLowCompressMode
                       ?? (setLowCompressMode = new RelayCommand(
                                                   () =>
                                                       {
                                                           // Setting CompressLevel by itself changes no entry;
                                                           // the next call applies it to the currently selected
                                                           // entries.
                                                           CompressLevel = CompressionCustomLevel.Low;
                                                           NotityCompressModeChanged();
                                                       }));
            }
        }

        private RelayCommand setMidCompressMode;
        /// <summary>
        /// Gets the SetMidCompress.
        /// </summary>
        public RelayCommand SetMidCompress
        {
            get
            {
                return setMidCompressMode
                       ?? (setMidCompressMode = new RelayCommand(
                                                   () =>
                                                       {
                                                           CompressLevel = CompressionCustomLevel.Medium;
                                                           NotityCompressModeChanged();
                                                       }));
            }
        }

        private RelayCommand setHighCompressMode;
        /// <summary>
        /// Gets the SetHighCompress.
        /// </summary>
        public RelayCommand SetHighCompress
        {
            get
            {
                return setHighCompressMode
                       ?? (setHighCompressMode = new RelayCommand(
                                                   () =>
                                                       {
                                                           CompressLevel = CompressionCustomLevel.High;
                                                           NotityCompressModeChanged();
                                                       }));
            }
        }

        private RelayCommand beginWorks;
        /// <summary>
        /// Gets the BeginWorks.
        /// </summary>
        public RelayCommand BeginWorks
        {
            get
            {
                return beginWorks
                       ?? (beginWorks = new RelayCommand(
                                           () =>
                                           {
                                               // The returned task is not awaited, so the command
                                               // returns as soon as ProcessingFilesAsync reaches
                                               // its first await.
                                               ProcessingFilesAsync();
                                           }));
            }
        }

        private RelayCommand<CompressPDFModel> removeFromList;
        /// <summary>
        /// Gets the RemoveFromList.
        /// </summary>
        public RelayCommand<CompressPDFModel> RemoveFromList
        {
            get
            {
                return removeFromList
                       ?? (removeFromList = new RelayCommand<CompressPDFModel>(
                                               model =>
                                                   {
                                                       RemoveOneToPDFFileItem(model);
                                                   }));
            }
        }

        private RelayCommand<CompressPDFModel> openInExplorer;
        /// <summary>
        /// Gets the OpenInExplorer.
        /// </summary>
        public RelayCommand<CompressPDFModel> OpenInExplorer
        {
            get
            {
                return openInExplorer
                       ?? (openInExplorer = new RelayCommand<CompressPDFModel>(
                                               model =>
                                                   {
                                                       // CompressedFilePath is assigned only after a
                                                       // successful compression, and File.Exists returns
                                                       // false for null or missing paths. So this command
                                                       // does nothing for an entry that is not yet
                                                       // compressed or whose output was deleted.
                                                       var path = model.CompressedFilePath;

                                                       if (File.Exists(path))
                                                       {
                                                           UtilManager.OpenFileInExplore(path, true);
                                                       }
                                                   }));
            }
        }

        private RelayCommand<CompressPDFModel> openWithEditor;
        /// <summary>
        /// Gets the OpenWithEditor.
        /// </summary>
        public RelayCommand<CompressPDFModel> OpenWithEditor
        {
            get
            {
                return openWithEditor
                       ?? (openWithEditor = new RelayCommand<CompressPDFModel>(
                                               model =>
                                                   {
                                                       var path = model.CompressedFilePath;

                                                       if (File.Exists(path))
                                                       {
                                                           UtilManager.OpenFile(path);
                                                       }
                                                   }));
            }
        }

        /// <summary>
        /// Recomputes the three level flags from the selected entries. An empty list restores the
        /// Medium default. When the selected entries share one level, only that flag is set. Mixed
        /// levels, or no selection, clear all three. Example: two selected Low entries and one
        /// unselected High entry set only the Low flag.
        /// </summary>
        public void SelectModeChanged()
        {
            if (IsLock)
                return;
            if (CompressPDFList.Count == 0)
            {
                IsSetAllHighCompress = false;
                IsSetAllMidCompress = true;
                IsSetAllLowCompress = false;
                return;
            }

            // Grouping the selected entries by level yields 0 groups when nothing is selected and
            // more than 1 when levels differ; both cases fall to the else branch.
            if (CompressPDFList.Where(f => f.IsFileSelected == true).GroupBy(f => f.CompressionLevel).Count() == 1)
            {
                // Any other value leaves the flags as they were.
                CompressionCustomLevel Level = CompressPDFList.Where(f => f.IsFileSelected == true).FirstOrDefault().CompressionLevel;
                switch (Level)
                {
                    case CompressionCustomLevel.Low:
                        IsSetAllHighCompress = false;
                        IsSetAllMidCompress = false;
                        IsSetAllLowCompress = true;
                        break;
                    case CompressionCustomLevel.Medium:
                        IsSetAllHighCompress = false;
                        IsSetAllMidCompress = true;
                        IsSetAllLowCompress = false;
                        break;
                    case CompressionCustomLevel.High:
                        IsSetAllHighCompress = true;
                        IsSetAllMidCompress = false;
                        IsSetAllLowCompress = false;
                        break;
                }
            }
            else
            {
                IsSetAllHighCompress = false;
                IsSetAllMidCompress = false;
                IsSetAllLowCompress = false;
            }
        }

        /// <summary>
        /// 添加一个文件到文件列表
        /// </summary>
        /// <param name="fileName"> 文件名 </param>
        /// <returns></returns>
        private int AddOneFileToFileList(string fileName)
        {
            // Returns 0 when the entry was added, 1 when the path was already listed or an
            // exception occurred, and 2 for a blank path or a missing list.
            try
            {
                if (string.IsNullOrWhiteSpace(fileName) || CompressPDFList == null)
                    return 2;

                if (IsFileHasBeenAdded(fileName))
                {
                    MessageBox.Show(Properties.Resources.Msg_FileHaveAdded.Replace("XXX", fileName), UtilManager.GetProductName());
                    return 1;
                }
                // FileInfo.Length reads the size from disk, so a file that vanished after being
                // chosen throws here, and the catch turns that into return code 1.
                var fi = new FileInfo(fileName);

                var pdfFileItem = new CompressPDFModel()
                {
                    FileName = fi.Name,
                    SourcePath = fi.FullName,
                    FileSize = UtilManager.GetFileSizeString(fi.Length),
                    CompressionLevel = CompressionCustomLevel.Medium,
                    CompressedDir = CompressOutputPath,
                    FileExtName = fi.Extension,
                    IsFileSelected=true
                };
                // Overrides the Medium set in the initializer: the first true flag in High, Mid,
                // Low order wins, and with all flags false the entry stays Medium. The flags
                // follow the selected entries, so if every selected entry is High, a new file
                // starts at High.
                if (IsSetAllHighCompress) {
                    pdfFileItem.CompressionLevel = CompressionCustomLevel.High;
                }else if (IsSetAllMidCompress) {
                    pdfFileItem.CompressionLevel = CompressionCustomLevel.Medium;
                }
                else if (isSetAllLowCompress) {
                    pdfFileItem.CompressionLevel = CompressionCustomLevel.Low;

                }
                else {
                    pdfFileItem.CompressionLevel = CompressionCustomLevel.Medium;
                }

                pdfFileItem.CompressedStatus = CompressionStatus.Loaded;

                if (pdfFileItem != null)
                {
                    // Add fires CollectionChanged, which hooks this entry. Because the entry
                    // starts selected, its level also feeds into SelectModeChanged.
                    CompressPDFList.Add(pdfFileItem);
                }


                return 0;
            }
            catch (Exception)
            {

            }
            return 1;
        }


        private bool IsFileHasBeenAdded(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || CompressPDFList == null)
                return false;

            // Compares the given path with each stored SourcePath, which holds FileInfo.FullName,
            // using case-sensitive ordinal equality. Only an identically spelled full path counts
            // as already added.
            return CompressPDFList.Where(f => f.SourcePath.Equals(fileName)).ToList().Count > 0;
        }

        public void NotifyAllCompressPDFSelectedChanged()
        {
            RaisePropertyChanged("IsAllCompressImageFileSelected");
            // Raising a change for the list itself lets bindings on it re-evaluate after an
            // entry's own properties change.
            RaisePropertyChanged("CompressPDFList");
        }
        public void NotityCompressModeChanged()
        {
            // While IsLock is set, the level change raised for each entry in the loop skips
            // SelectModeChanged, but NotifyAllCompressPDFSelectedChanged still runs for each one.
            IsLock = true;
            var selectedFiles = CompressPDFList.Where(f => f.IsFileSelected == true).ToList();

            foreach (var item in selectedFiles)
            {
                item.CompressionLevel = CompressLevel;
            }
            IsLock = false;
        }

        /// <summary>
        /// 选择/不选择所有的图片文件列表项目
        /// </summary>
        /// <param name="bSelectAll"></param>
        public void SelectAllCompressImageFiles(bool bSelectAll)
        {
            if (CompressPDFList == null || CompressPDFList.Count() <= 0)
                return;

            foreach (var item in CompressPDFList)
            {
                // Only entries whose state differs are written, so only those raise
                // PropertyChanged and trigger the refresh in Item_PropertyChanged.
                if (item.IsFileSelected != bSelectAll)
                {
                    item.IsFileSelected = bSelectAll;
                }
            }
        }





        /// <summary>
        /// 从列表中删除一个
        /// </summary>
        /// <param name="item"></param>
        public void RemoveOneToPDFFileItem(CompressPDFModel item)
        {
            try
            {
                if (item == null || CompressPDFList == null)
                    return;

                // Remove fires CollectionChanged, which detaches the entry's handler and refreshes
                // the selection state. Any exception from these steps is ignored by the empty
                // catch.
                if (CompressPDFList.Contains(item))
                {
                    CompressPDFList.Remove(item);
                }
            }
            catch
            {
            }
        }




        private void CompressPDFList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)//NewItems为通知触发时指明新添加的项集合
            {
                // Each added entry is hooked so that its level, selection and status changes reach
                // Item_PropertyChanged.
                foreach (var item in e.NewItems)
                {
                    ((CompressPDFModel)item).PropertyChanged += Item_PropertyChanged;
                }
            }
            if (e.OldItems != null)//OldItems为通知触发时指名要移除的项集合
            {
                // Removed entries are unhooked. A Reset notification carries no OldItems, so
                // entries must leave the list through Remove for this to run.
                foreach (var item in e.OldItems)
                {
                    ((CompressPDFModel)item).PropertyChanged -= Item_PropertyChanged;
                }
            }
            // Refresh order: select-all notification first, then the level flags, then the count
            // of selected entries that are not compressing.
            NotifyAllCompressPDFSelectedChanged();
            SelectModeChanged();
            SelectedCompressingCount = CompressPDFList.Count(r => r.IsFileSelected == true && r.CompressedStatus != CompressionStatus.Compressing);
        }

        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A level change matters only for selected entries, because SelectModeChanged
            // considers only those; changes on unselected entries are ignored.
            if (e.PropertyName == nameof(CompressPDFModel.CompressionLevel))
            {
                if ((sender as CompressPDFModel).IsFileSelected)
                {
                    NotifyAllCompressPDFSelectedChanged();
                    SelectModeChanged();
                }
            }
            // Selection and status changes always refresh. Status changes from the compression
            // workers arrive here on the UI thread, because the workers set them through the
            // dispatcher.
            if (e.PropertyName == nameof(CompressPDFModel.IsFileSelected) || e.PropertyName == nameof(CompressPDFModel.CompressedStatus))
            {
                NotifyAllCompressPDFSelectedChanged();
                SelectModeChanged();
                SelectedCompressingCount = CompressPDFList.Count(r => r.IsFileSelected == true && r.CompressedStatus != CompressionStatus.Compressing);
            }
        }


        public void ClearAllSelectedFileItems()
        {
            try
            {
                if (CompressPDFList == null || CompressPDFList.Count == 0)
                    return;

                // The selected entries are copied first because removing items from the collection
                // while enumerating it would throw. Each Remove still fires CollectionChanged on
                // its own.
                var selectedFIleItemList = CompressPDFList.Where(f => f.IsFileSelected).ToList();
                foreach (var item in selectedFIleItemList)
                {
                    CompressPDFList.Remove(item);
                }
            }
            catch
            {
            }
        }


        private async Task ProcessingFilesAsync()
        {
            var tasks = new List<Task>();
            // Shared by all worker tasks; every write to it happens inside a lock.
            List<string> compressedFileList = new List<string>();

            // The selection is captured up front. Entries selected after this point are not
            // compressed, and entries deselected on success stay in this list for the final status
            // checks.
            var selectedCompressFileList = CompressPDFList.Where(x => x.IsFileSelected).ToList();
            foreach (CompressPDFModel item in selectedCompressFileList)
            {
                // Each file runs on its own thread-pool task, so all selected files compress in
                // parallel. Status and selection, whose change handlers walk the list, are set on
                // the UI thread; the other model properties are set off it.
                var task = Task.Run(TaskExceptionHelper.ExceptionBoundary(() =>
                {
                    var bResult = false;
                    try
                    {
                        // Dispatcher.Invoke is synchronous, so the worker waits until the UI
                        // thread has applied the Compressing status before it starts the
                        // compression.
                        Application.Current.Dispatcher.Invoke(() => item.CompressedStatus = CompressionStatus.Compressing);
                        item.CompressedDir = CompressOutputPath;
                        // The output path is computed before compression and passed to it; the
                        // entry's level enum is handed to the compressor as its integer value.
                        var path = FileUtils.getPDFFileName(CompressOutputPath, item.FileName);
                        // .Result blocks this worker thread until the async compression finishes.
                        // Any exception is caught below, which marks the status as
                        // Failed.
                        bResult = CompressPDFUtils.ComputePDFSize(item.SourcePath, (int)item.CompressionLevel, path, null, default).Result;
                        // The status is set before the output path and size, so an entry can show
                        // Succeed while CompressedFilePath is still unset.
                        Application.Current.Dispatcher.Invoke(() => item.CompressedStatus = bResult ? CompressionStatus.Succeed : CompressionStatus.Failed);

                        if (bResult == true)
                        {
                            // Deselecting a finished entry keeps it out of the next run and lowers
                            // SelectedCompressingCount through Item_PropertyChanged.
                            Application.Current.Dispatcher.Invoke(() => item.IsFileSelected = false);
                            item.CompressedFilePath = path;
                            // List<T> does not support concurrent writes, and several workers can
                            // reach this point at the same time.
                            lock (compressedFileList)
                            {
                                compressedFileList.Add(item.CompressedFilePath);
                            }
                            // The size is read from the output file on disk and formatted the same
                            // way as the source size.
                            FileInfo fi = new FileInfo(item.CompressedFilePath);
                            item.CompressedFileSize = UtilManager.GetFileSizeString(fi.Length);
                        }
                    }
                    catch
                    {
                        Application.Current.Dispatcher.Invoke(() => item.CompressedStatus = CompressionStatus.Failed);
                    }
                }));


                tasks.Add(task);
            }

            // ContinueWith with an async lambda returns a nested task. Awaiting it waits only
            // until the lambda reaches its own await, so the folder may still be opening when the
            // failure check below runs.
            await Task.WhenAll(tasks).ContinueWith(async (o) =>
            {
                // The folder is opened only if at least one captured entry ended as Succeed, and
                // it receives the paths collected by the workers.
                if (selectedCompressFileList.Count(x => x.CompressedStatus == CompressionStatus.Succeed) != 0)
                {
                    await RaldaLor.Utils.ExplorerUtils.OpenFolderAsync(CompressOutputPath, compressedFileList.ToArray(), CancellationToken.None);
                }
            });
            // The failure prompt relies on the statuses set by the finished tasks. Files that
            // threw are marked Failed and are offered to support too.
            if (selectedCompressFileList.Count(x => x.CompressedStatus == CompressionStatus.Failed) > 0)
            {
                // Confirming opens a modal feedback window, centered on and owned by the main
                // window, prefilled with the source path of each failed entry.
                if (MessageBox.Show(Resources.WinCompressFailConnectSupportMsg, UtilManager.GetProductName(), MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    FeedbackWindow f = new FeedbackWindow();
                    var failedFiles = selectedCompressFileList.Where(x => x.CompressedStatus == CompressionStatus.Failed).ToList();
                    foreach (var item in failedFiles)
                    {
                        f.flist.Add(item.SourcePath);
                    }
                    f.Owner = (MainWindow)Application.Current.MainWindow;
                    f.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    f.AddAttachmentCB();
                    f.ShowDialog();
                }
            }

        }


    }




}
