/*
 * Keeps a list of JPEG and PNG files to compress, each with its own compression level, and runs
 * the compression for the files the user has selected. Every item in the list has its
 * PropertyChanged wired to this view model through CollectionChanged, so changes to selection,
 * level or status update the tri-state "select all" value, the count of selected files not yet
 * compressing, and three level flags. The three flags show which level the selected items share,
 * and they also set the level given to files added later. The IsLock field stops those flags from
 * being recalculated while the Set*Compress commands write a level onto every selected item.
 * ProcessingFiles compresses each selected file in its own thread-pool task, records the result on
 * the item, then opens the output folder when anything succeeded and offers a feedback window when
 * anything failed.
 */
using RaldaLor.Models;
using RaldaLor.Utils;
using RaldaLor.Utils.Compress;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace RaldaLor.ViewModels
{
    public class CompressImageViewModel : BindableBase
    {
        // Compressed Files List
        public ObservableCollection<CompressImageModel> CompressImageList
        {
            // The setter is private, so the collection is created only in the constructor and its
            // CollectionChanged subscription is never lost to a replacement.
            get;
            private set;
        }

        private CompressImageModel selectedCompressImageModelItem;
        public CompressImageModel SelectedCompressImageModelItem
        {
            get { return this.selectedCompressImageModelItem; }
            set { SetProperty(ref this.selectedCompressImageModelItem, value); }
        }

        private string compressOutputPath;
        public string CompressOutputPath
        {
            get { return this.compressOutputPath; }
            set { SetProperty(ref this.compressOutputPath, value); }
        }

        /// <summary>
        /// Number of selected items whose status is not Compressing, recalculated after every
        /// collection change and every selection or status change of an item.
        /// </summary>
        private int selectedCompressingCount = 0;
        public int SelectedCompressingCount
        {
            get { return this.selectedCompressingCount; }
            set { SetProperty(ref this.selectedCompressingCount, value); }
        }

        // Set Custom Level
        private CompressionCustomLevel compressLevel = new CompressionCustomLevel();
        /// <summary>
        /// The last level picked through SetLowCompress, SetMidCompress or SetHighCompress;
        /// NotityCompressModeChanged copies it onto the selected items, while newly added files
        /// take their level from the three flags below.
        /// </summary>
        public CompressionCustomLevel CompressLevel
        {
            get { return this.compressLevel; }
            set { SetProperty(ref this.compressLevel, value); }
        }

        /// <summary>
        /// The three flags are set by SelectModeChanged so that at most one is true; the Medium
        /// default matches what SelectModeChanged sets for an empty list.
        /// </summary>
        private bool isSetAllLowCompress = false; 
        public bool IsSetAllLowCompress
        {
            get { return this.isSetAllLowCompress; }
            set { SetProperty(ref this.isSetAllLowCompress, value); }
        }

        private bool isSetAllMidCompress = true; 
        public bool IsSetAllMidCompress
        {
            get { return this.isSetAllMidCompress; }
            set { SetProperty(ref this.isSetAllMidCompress, value); }
        }

        private bool isSetAllHighCompress = false;
        public bool IsSetAllHighCompress
        {
            get { return this.isSetAllHighCompress; }
            set { SetProperty(ref this.isSetAllHighCompress, value); }
        }

        /// <summary>
        /// While this is true, SelectModeChanged does nothing, so item change notifications raised
        /// during the bulk level rewrite in NotityCompressModeChanged leave the flags untouched.
        /// </summary>
        private bool IsLock = false;

        /// <summary>
        /// Tri-state for a select-all checkbox: false when the list is empty or nothing is
        /// selected, true when every item is selected, and null for a mix; with 3 files and 2
        /// selected it returns null.
        /// </summary>
        public bool? IsAllCompressImageFileSelected
        {
            get
            {
                if (this.CompressImageList != null && this.CompressImageList.Count > 0)
                {
                    int fileCount = this.CompressImageList.Count;
                    int selectedFileCount = this.CompressImageList.Count(r => r.IsFileSelected == true);

                    if (selectedFileCount <= 0)
                        return false;
                    if (fileCount == selectedFileCount)
                        return true;
                    return null;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // A null written from the checkbox is treated as false, so clicking an
                // indeterminate box clears every selection.
                if (value == null)
                    value = false;
                SelectAllCompressImageFiles(value.Value);
            }
        }

        public CompressImageViewModel()
        {
            this.CompressImageList = new ObservableCollection<CompressImageModel>();
            this.CompressImageList.CollectionChanged += CompressImageList_CollectionChanged;
            // The default output folder is a subfolder of the user's Personal (Documents) folder,
            // created here when missing; the setter has already stored the path in the field used
            // on the next line.
            this.CompressOutputPath = System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BreeZip");
            if (!System.IO.Directory.Exists(this.CompressOutputPath))
            {
                System.IO.Directory.CreateDirectory(this.compressOutputPath);
            }
        }

        /// <summary>
        /// Subscribing added items and unsubscribing removed ones keeps the list's items as the
        /// ones whose changes reach Item_PropertyChanged; the summary values are then recalculated
        /// for the new contents.
        /// </summary>
        private void CompressImageList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<CompressImageModel>())
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<CompressImageModel>())
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }

            NotifyAllCompressImagesSelectedChanged();
            SelectModeChanged();

            SelectedCompressingCount = this.CompressImageList.Count(r => r.IsFileSelected == true && r.CompressedStatus != CompressionStatus.Compressing);
        }

        void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A level change only affects the flags when the item is part of the selection that
            // the flags describe.
            if (e.PropertyName == "CompressMode")
            {
                if ((sender as CompressImageModel).IsFileSelected == true)
                {
                    NotifyAllCompressImagesSelectedChanged();
                    SelectModeChanged();
                }
            }
            // Selection and status changes affect the tri-state value, the flags and the count of
            // selected items that are not compressing.
            if (e.PropertyName == "IsFileSelected" || e.PropertyName == "CompressedStatus")
            {
                NotifyAllCompressImagesSelectedChanged();
                SelectModeChanged();
                SelectedCompressingCount = this.CompressImageList.Count(r => r.IsFileSelected == true && r.CompressedStatus != CompressionStatus.Compressing);
            }
        }


        public void NotifyAllCompressImagesSelectedChanged()
        {
            // Raising a change for the list property as well makes bindings that read the list
            // itself pick up the new state.
            this.OnPropertyChanged("IsAllCompressImageFileSelected");
            this.OnPropertyChanged("CompressImageList");
        }

        public void NotityCompressModeChanged()
        {
            IsLock = true;
            // ToList takes a snapshot of the selected items; each one gets the chosen level both
            // as the enum and as its int value in CompressMode.
            foreach (var item in this.CompressImageList.Where(f => f.IsFileSelected == true).ToList())
            {
                item.CompressMode = (int)CompressLevel;
                item.CompressionLevel = CompressLevel;
            }
            IsLock = false;
        }

        public void SelectAllCompressImageFiles(bool bSelectAll)
        {
            if (this.CompressImageList != null && this.CompressImageList.Count() > 0)
            {
                foreach (var item in this.CompressImageList)
                {
                    // Items already in the requested state are skipped, so their setters and the
                    // handlers behind them are not called.
                    if (item.IsFileSelected != bSelectAll)
                        item.IsFileSelected = bSelectAll;
                }
            }
        }

        private RelayCommand addOneFile;
        public RelayCommand AddOneFile
        {
            get
            {
                return addOneFile
                    ?? (addOneFile = new RelayCommand(
                    () =>
                    {
                        // Opens a multi-select picker limited to .jpeg, .jpg and .png; a null or
                        // empty result means nothing was picked.
                        var filePath = UtilManager.selectMultiFiles("Image Files", "*.jpeg;*.jpg;*.png;");
                        if (filePath != null && filePath.Length > 0)
                        {
                            foreach (var path in filePath)
                            {
                                FileInfo fileInfo = new FileInfo(path);
                                // Each path is added on its own, so a duplicate shows a message
                                // and is skipped while the other picked files are still added.
                                AddOneFileToFileList(fileInfo);
                            }
                        }
                    }));
            }
        }

        private RelayCommand clearFiles;
        public RelayCommand ClearFiles
        {
            get
            {
                return clearFiles
                    ?? (clearFiles = new RelayCommand(
                    () =>
                    {
                        // Shows a notice when nothing is selected; with a null list the
                        // null-conditional result is not 0, so the confirmation is shown instead.
                        if (CompressImageList?.Count(f => f.IsFileSelected == true) == 0)
                        {
                            MessageBox.Show(Properties.Resources.WinCompressClearFileMsg);
                            return;
                        }
                        if (MessageBox.Show(Properties.Resources.WinCompressClearFileConfirmMsg, UtilManager.GetProductName(), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            ClearAllSelectedFileItems();
                        }
                    }));
            }
        }

        public void ClearAllSelectedFileItems()
        {
            try
            {
                if (this.CompressImageList == null || this.CompressImageList.Count == 0)
                    return;

                // The snapshot is taken before removing, because removing from the collection
                // while enumerating it would throw; each Remove raises CollectionChanged, which
                // unsubscribes the item and recalculates the summaries.
                foreach (var item in this.CompressImageList.Where(f => f.IsFileSelected == true).ToList())
                {
                    this.CompressImageList.Remove(item);
                }
            }
            catch { }
        }

        // Add One File
        // path is not null
        private int AddOneFileToFileList(FileInfo fileinfo)
        {
            /*
             1.Does CompressFileList list have value 
             2.Whether the file has been added
             3.Add one file
             4.Set compression method
             5.Notify Change 
             */

            if (String.IsNullOrWhiteSpace(fileinfo.FullName) || CompressImageList == null)
                return 0;

            // Returns 1 when the file was added and 0 when it was a duplicate, the input was empty
            // or an exception was thrown.
            try
            {
                // is File has added
                if (IsFileHasBeenAdded(fileinfo.FullName))
                {
                    // The resource message has "XXX" replaced by the file name.
                    MessageBox.Show(Properties.Resources.WinCompressFileHadAddedMsg.Replace("XXX", fileinfo.Name), UtilManager.GetProductName());
                    return 0;
                }

                // New items start selected, so they take part in the next run, and their output
                // folder is the current one.
                var fileModel = new CompressImageModel()
                {
                    FileName = fileinfo.Name,
                    SourcePath = fileinfo.FullName,
                    FileSize = UtilManager.GetFileSizeString(fileinfo.Length),
                    CompressionLevel = CompressionCustomLevel.Medium,
                    CompressedDir = CompressOutputPath,
                    FileExtName = fileinfo.Extension,
                    IsFileSelected = true
                };

                // The checks run in the order High, Medium, Low; when the selected items have
                // mixed levels, SelectModeChanged has cleared all three flags and the new file
                // falls back to Medium.
                if (IsSetAllHighCompress) 
                {
                    fileModel.CompressionLevel = CompressionCustomLevel.High;
                }
                else if (IsSetAllMidCompress)
                {
                    fileModel.CompressionLevel = CompressionCustomLevel.Medium;
                }
                else if (isSetAllLowCompress)
                {
                    fileModel.CompressionLevel = CompressionCustomLevel.Low;
                }
                else
                {
                    fileModel.CompressionLevel = CompressionCustomLevel.Medium;
                }

                // Add raises CollectionChanged first, which subscribes this item, so the following
                // CompressMode assignment already reaches Item_PropertyChanged.
                CompressImageList.Add(fileModel);
                fileModel.CompressMode = (int)fileModel.CompressionLevel;

                // Recalculates the flags now that the new selected file is part of the selection.
                SelectModeChanged();
                return 1;
            }
            catch { return 0; }
        }
        
        // Is File has added
        private bool IsFileHasBeenAdded(string fileName)
        {
            if (String.IsNullOrWhiteSpace(fileName) || CompressImageList == null)
                return false;

            // String.Equals is an ordinal, case-sensitive comparison, so the same file reached
            // through a path with different letter case counts as a new file.
            return CompressImageList.Count(f => f.SourcePath.Equals(fileName)) > 0;
        }

        private RelayCommand setLowCompressMode;
        public RelayCommand SetLowCompress
        {
            get
            {
                return setLowCompressMode
                    ?? (setLowCompressMode = new RelayCommand(
                    () =>
                    {
                        // Each of the three level commands stores its level in CompressLevel and
                        // then pushes it onto every selected item.
                        this.CompressLevel = CompressionCustomLevel.Low;
                        NotityCompressModeChanged();
                    }));
            }
        }

        private RelayCommand setMidCompressMode;
        public RelayCommand SetMidCompress
        {
            get
            {
                return setMidCompressMode
                    ?? (setMidCompressMode = new RelayCommand(
                    () =>
                    {
                        this.CompressLevel = CompressionCustomLevel.Medium;
                        NotityCompressModeChanged();
                    }));
            }
        }

        private RelayCommand setHighCompressMode;
        public RelayCommand SetHighCompress
        {
            get
            {
                return setHighCompressMode
                    ?? (setHighCompressMode = new RelayCommand(
                    () =>
                    {
                        this.CompressLevel = CompressionCustomLevel.High;
                        NotityCompressModeChanged();
                    }));
            }
        }

        // When Select Mode Changed, notify to set All Compress Mode
        public void SelectModeChanged()
        {
            if (IsLock == false)
            {
                // An empty list goes back to the Medium default, so the next added file gets
                // Medium.
                if (CompressImageList.Count == 0)
                {
                    IsSetAllHighCompress = false;
                    IsSetAllMidCompress = true;
                    IsSetAllLowCompress = false;
                    return;
                }

                // Counts the distinct levels among selected items; two selected Medium items and
                // one selected Low item give 2, and no selected items give 0, and in both cases
                // all three flags are cleared.
                int selectedModeTypeCount = CompressImageList.Where(f => f.IsFileSelected == true)
                    .GroupBy(f => f.CompressionLevel, (key, g) => new { mode = key }).Count();
                if (selectedModeTypeCount == 1)
                {
                    // Exactly one distinct level means every selected item shares it, so the flag
                    // for that level alone is set.
                    var level = CompressImageList.Where(f => f.IsFileSelected == true).FirstOrDefault().CompressionLevel;
                    if (level == CompressionCustomLevel.Low)
                    {
                        IsSetAllHighCompress = false;
                        IsSetAllMidCompress = false;
                        IsSetAllLowCompress = true;
                    }
                    else if (level == CompressionCustomLevel.Medium)
                    {
                        IsSetAllHighCompress = false;
                        IsSetAllMidCompress = true;
                        IsSetAllLowCompress = false;
                    }
                    else if (level == CompressionCustomLevel.High)
                    {
                        IsSetAllHighCompress = true;
                        IsSetAllMidCompress = false;
                        IsSetAllLowCompress = false;
                    }
                }
                else
                {
                    IsSetAllHighCompress = false;
                    IsSetAllMidCompress = false;
                    IsSetAllLowCompress = false;
                }
            }
        }

        private RelayCommand beginWorks;
        public RelayCommand BeginWorks
        {
            get
            {
                return beginWorks
                    ?? (beginWorks = new RelayCommand(
                    () =>
                    {
                        // ProcessingFiles is async void, so the command returns as soon as the
                        // tasks are started.
                        ProcessingFiles();
                    }));
            }
        }

        // Start to compress
        public async void ProcessingFiles()
        {
            List<Task> tasks = new List<Task>();
            // The selected items are captured before any task starts, because each task deselects
            // its item and the reporting at the end needs the original set.
            List<CompressImageModel> selectedCompressFileList = CompressImageList.Where(x => x.IsFileSelected == true).ToList();
            foreach (var item in selectedCompressFileList)
            {
                // Each file is compressed in its own thread-pool task, so several files run in
                // parallel. Status and selection, whose change handlers walk the list, are set on
                // the UI thread; the other item properties are set from worker threads.
                Task task = Task.Run(
                    TaskExceptionHelper.ExceptionBoundary(() =>
                    {
                        bool compressSucceed = false;
                        try
                        {
                            // Dispatcher.Invoke blocks the worker until the UI thread has applied
                            // the status, so the list-walking handlers run on the UI thread.
                            Application.Current.Dispatcher.Invoke(() => item.CompressedStatus = CompressionStatus.Compressing);
                            // The output folder is read when each task starts, so every item
                            // records the folder it was written to.
                            item.CompressedDir = CompressOutputPath; // Use ui-select folder
                            string outputFileName = "";
                            // On success, outputFileName receives the path of the written file.
                            compressSucceed = CompressImageUtils.CompressImageSize2(item.SourcePath, item.CompressionLevel, item.FileExtName, item.CompressedDir, item.FileName, out outputFileName);
                            Application.Current.Dispatcher.Invoke(() => item.CompressedStatus = compressSucceed ? CompressionStatus.Succeed : CompressionStatus.Failed);
                            // Deselecting the finished item means a second run skips files that
                            // have already been processed.
                            Application.Current.Dispatcher.Invoke(() => item.IsFileSelected = false);
                            if (compressSucceed)
                            {
                                item.CompressedFilePath = outputFileName;
                                FileInfo fileInfo = new FileInfo(item.CompressedFilePath);
                                // The compressed size is read from the file on disk.
                                item.CompressedFileSize = UtilManager.GetFileSizeString(fileInfo.Length);
                            }
                        }
                        catch
                        {
                            // Any exception marks the item as failed and deselects it, in one call
                            // on the UI thread.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                item.CompressedStatus = CompressionStatus.Failed;
                                item.IsFileSelected = false;
                            });
                        }
                    })
                    );
                tasks.Add(task);
            }
            
            // Once every task has finished, the output folder is opened with the
            // CompressedFilePath of each captured item, but only when at least one item succeeded.
            await Task.WhenAll(tasks).ContinueWith(async o =>
            {
                if (selectedCompressFileList.Count(x => x.CompressedStatus == CompressionStatus.Succeed) > 0)
                {
                    var selectedFiles = selectedCompressFileList.Select(x => x.CompressedFilePath).ToArray();
                    await ExplorerUtils.OpenFolderAsync(CompressOutputPath, selectedFiles);
                }
            });

            // When any captured item failed, the user is asked to contact support, and choosing OK
            // opens a modal feedback window centred on the main window.
            if (selectedCompressFileList.Count(x => x.CompressedStatus == CompressionStatus.Failed) > 0 &&
                MessageBox.Show(Properties.Resources.WinCompressFailConnectSupportMsg, UtilManager.GetProductName(), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
            {
                var feedbackWin = new FeedbackWindow();
                foreach (var item in selectedCompressFileList.Where(x => x.CompressedStatus == CompressionStatus.Failed).ToList())
                {
                    // The source path of each failed file is added to flist before AddAttachmentCB
                    // is called.
                    feedbackWin.flist.Add(item.SourcePath);
                }
                feedbackWin.Owner = (MainWindow)Application.Current.MainWindow;
                feedbackWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                feedbackWin.AddAttachmentCB();
                feedbackWin.ShowDialog();
            }
        }
    }
}
