/*
 * Backs a video compression window. It keeps the list of queued video files, the output folder and
 * a shared Low/Medium/High compression choice, and it runs the compression. Files enter through
 * AddOneFile, which builds a CompressVideoModel for each path, picks its level from the three
 * IsSetAll flags and estimates its output size. The list's CollectionChanged handler hooks each
 * item's PropertyChanged, so later changes to selection, status or mode flow back into the
 * tri-state select-all value, the three flags and SelectedCompressingCount. The level commands
 * push one level onto every selected item under IsLock, and BeginWorks compresses the selected,
 * ready items in parallel, then opens the output folder and offers feedback for failures.
 */
using RaldaLor.Models;
using RaldaLor.Utils;
using RaldaLor.Utils.Compress;
using RaldaLor.Utils.Compress.FFmpeg;
using GalaSoft.MvvmLight.Command;
using Microsoft.WindowsAPICodePack.Dialogs;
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
    public class CompressVideoViewModel : BindableBase
    {
        public CompressVideoViewModel()
        {
            // CollectionChanged is hooked before anything is added, so every item that later
            // enters the list gets its PropertyChanged handler.
            CompressVideosList = new ObservableCollection<CompressVideoModel>();
            CompressVideosList.CollectionChanged += CompressViddeoList_CollectionChanged;

            // The output folder sits under the user's Personal folder and is created up front if
            // it is missing.
            CompressOutputPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "BreeZip");
            if (!Directory.Exists(CompressOutputPath))
            {
                Directory.CreateDirectory(CompressOutputPath);
            }

            // SupportedFormats is initialized here, before AddOneFileToFileList asks it for a
            // compress format.
            SupportedFormats.Initializ();
        }

        #region Data
        /// <summary>
        /// AddOneFileToFileList refuses to add a second item with the same SourcePath.
        /// </summary>
        public ObservableCollection<CompressVideoModel> CompressVideosList { get; private set; }


        private CompressVideoModel selectedCompressVideoModelItem;

        public CompressVideoModel SelectedCompressVideoModelItem
        {
            get => selectedCompressVideoModelItem;
            set => SetProperty(ref selectedCompressVideoModelItem, value);
        }

        private string compressOutputPath;

        public string CompressOutputPath
        {
            get => compressOutputPath;
            set => SetProperty(ref compressOutputPath, value);
        }

        private int selectedCompressingCount;

        /// <summary>
        /// Holds the number of selected items as counted by the two change handlers below, and each
        /// handler uses its own status filter.
        /// </summary>
        public int SelectedCompressingCount
        {
            get => selectedCompressingCount;
            set => SetProperty(ref selectedCompressingCount, value);
        }

        private CompressionCustomLevel compressLevel;

        public CompressionCustomLevel CompressLevel
        {
            get => compressLevel;
            set
            {
                SetProperty(ref compressLevel, value);
            }
        }


        /// <summary>
        /// The three IsSetAll flags mirror the shared level. SelectModeChanged sets at most one of
        /// them to true, and AddOneFileToFileList reads them, High first, to pick a new item's
        /// level. Medium starts true, so an empty list defaults to it.
        /// </summary>
        private bool isSetAllLowCompress = false;

        public bool IsSetAllLowCompress
        {
            get => isSetAllLowCompress;
            set => SetProperty(ref isSetAllLowCompress, value);
        }

        private bool isSetAllMidCompress = true;

        public bool IsSetAllMidCompress
        {
            get => isSetAllMidCompress;
            set => SetProperty(ref isSetAllMidCompress, value);
        }

        private bool isSetAllHighCompress = false;

        public bool IsSetAllHighCompress
        {
            get => isSetAllHighCompress;
            set => SetProperty(ref isSetAllHighCompress, value);
        }

        /// <summary>
        /// True only while NotityCompressModeChanged rewrites the selected items. SelectModeChanged
        /// does nothing while it is set, so the flags are not recomputed from a half-updated list.
        /// </summary>
        private bool IsLock = false;


        private FFConverter _fFConverter;

        /// <summary>
        /// Created on first read and kept after that; the setter replaces it.
        /// </summary>
        public FFConverter FFMpegEngine
        {
            get
            {
                if (_fFConverter == null)
                {
                    _fFConverter = new FFConverter();
                }
                return _fFConverter;
            }
            set
            {
                _fFConverter = value;
            }
        }


        /// <summary>
        /// Tri-state value for a select-all check box. It is false for an empty list or no
        /// selection, true when every item is selected, and null when only some are, so 3 items
        /// with 2 selected gives null. Setting null is treated as false, which clears every
        /// selection.
        /// </summary>
        public bool? IsAllCompressImageFileSelected
        {
            get
            {
                if (CompressVideosList != null && CompressVideosList.Count > 0)
                {
                    int count = CompressVideosList.Count;
                    int selectCount
                        = CompressVideosList.Count(r => r.IsFileSelected == true);
                    if (selectCount <= 0)
                    {
                        return false;
                    }
                    else if (count == selectCount)
                    {
                        return true;
                    }
                    else
                    {
                        return null;
                    }
                }
                return false;
            }
            set
            {
                SelectAllCompressImageFiles(value ?? false);
            }
        }
        #endregion

        #region AddVideoFileCommand
        private RelayCommand addOneFile;

        /// <summary>
        /// Opens a multi-file picker filtered to the supported extensions, and cancelling or
        /// picking nothing returns early. One CompressSetting is shared by all picked files, so
        /// each gets its size estimate from the same rate. Duplicates are reported and skipped one
        /// by one.
        /// </summary>
        public RelayCommand AddOneFile => addOneFile ??
                 (addOneFile = new RelayCommand(() =>
                 {
                     var infoFiles = UtilManager.selectMultiFiles("Video Files",
                     SupportedFiles.ExtensionsForOpenFile);
                     var compressSetting = new CompressSetting();
                     if (infoFiles is null || infoFiles.Length == 0)
                     {
                         return;
                     }
                     foreach (string p in infoFiles)
                     {
                         AddOneFileToFileList(new FileInfo(p), compressSetting);
                     }
                     
                 }));

        #endregion

        #region ClearVideoFileCommand

        private RelayCommand clearFiles;
        public RelayCommand ClearFiles => clearFiles ??
                 (clearFiles = new RelayCommand(() =>
                 {
                     // When nothing is selected, only a notice is shown. Otherwise the user must
                     // confirm before the selected items are removed.
                     if (CompressVideosList?.Count(f => f.IsFileSelected == true) == 0)
                     {
                         MessageBox.Show(Properties.Resources.WinCompressClearFileMsg);
                     }
                     else
                     {
                         if (MessageBox.Show(Properties.Resources.WinCompressClearFileConfirmMsg,
                                      UtilManager.GetProductName(), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                         {
                             ClearAllSelectedFileItems();
                         }
                     }
                 }));

        /// <summary>
        /// Removes only the selected items and keeps the rest. Any exception is swallowed, so a
        /// failure can leave the list partly cleared with no message.
        /// </summary>
        public void ClearAllSelectedFileItems()
        {
            try
            {
                if (CompressVideosList is null || CompressVideosList.Count == 0)
                {
                    return;
                }

                // ToList takes a snapshot first, because removing from the collection while
                // enumerating it directly would throw.
                foreach (var item in CompressVideosList.Where(f => f.IsFileSelected == true).ToList())
                {
                    _ = CompressVideosList.Remove(item);
                }

                // Each Remove already raises CollectionChanged, which unhooks the item and
                // refreshes these values. These calls refresh them once more after the loop.
                NotifyAllCompressImagesSelectedChanged();
                SelectModeChanged();
            }
            catch
            {

            }
        }
        #endregion

        /// <summary>
        /// Returns 1 when the item was added. It returns 0 when the path is blank, the list is
        /// missing, the file is already listed, or any step throws.
        /// </summary>
        private int AddOneFileToFileList(FileInfo fileinfo, CompressSetting compressSetting)
        {
            if (string.IsNullOrWhiteSpace(fileinfo.FullName) || CompressVideosList is null)
            {
                return 0;
            }
            try
            {
                // The duplicate check runs before the model is built. The message names the file
                // by replacing the XXX placeholder in the resource text.
                if (IsFileHasBeenAdded(fileinfo.FullName))
                {
                    MessageBox.Show(Properties.Resources.WinCompressFileHadAddedMsg.Replace("XXX", fileinfo.Name),
                            UtilManager.GetProductName());
                    return 0;
                }

                var fileItem = new CompressVideoModel(this)
                {
                    FileName = fileinfo.Name,
                    SourcePath = fileinfo.FullName,
                    FileSize = UtilManager.GetFileSizeString(fileinfo.Length),
                    CompressedFileSize = string.Empty,
                    CompressedStatus = CompressionStatus.Prepare,
                    CompressedDir = CompressOutputPath,
                    FileExtName = fileinfo.Extension,
                    IsFileSelected = true,
                    FileinfoSize = fileinfo.Length,

                };
                // If more than one flag is true, High wins over Medium and Medium over Low. With
                // none true, Medium is used.
                if (IsSetAllHighCompress)
                {
                    fileItem.CompressionLevel = CompressionCustomLevel.High;
                }
                else if (IsSetAllMidCompress)
                {
                    fileItem.CompressionLevel = CompressionCustomLevel.Medium;
                }
                else if (isSetAllLowCompress)
                {
                    fileItem.CompressionLevel = CompressionCustomLevel.Low;
                }
                else
                {
                    fileItem.CompressionLevel = CompressionCustomLevel.Medium;
                }
                fileItem.ParseFile();

                // Strips a leading dot, so ".mp4" becomes "mp4" before the format lookup. A file
                // with no extension has an empty FileExtName, so indexing it throws and the catch
                // returns 0, and such a file is not added.
                string extName = fileItem.FileExtName[0] == '.' ? fileItem.FileExtName.Substring(1) : fileItem.FileExtName;

                // The estimated output size is the input reduced by CompressRate percent. With a
                // rate of 30 and a 1,000,000-byte file, (1 - 0.30) * 1,000,000 = 700,000 bytes,
                // and the cast to long drops any fraction.
                long totalSize = (long)((1.00 - (compressSetting.CompressRate / 100.0)) * fileinfo.Length);
                fileItem.CompressedFileSize = UtilManager.GetFileSizeString(totalSize);

                fileItem.CompressFormat = SupportedFormats.GetCompressFormat(extName);

                CompressVideosList.Add(fileItem);

                // CompressMode is set after Add, when the item is already hooked, so this change
                // reaches Item_PropertyChanged.
                fileItem.CompressMode = (int)fileItem.CompressionLevel;

                SelectModeChanged();

                return 1;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private bool IsFileHasBeenAdded(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || CompressVideosList is null)
            {
                return false;
            }

            // String.Equals here is ordinal and case-sensitive, so the same path typed with
            // different letter case counts as a new file.
            int count = CompressVideosList.Count(f => f.SourcePath.Equals(fileName));
            return count > 0;
        }

        /// <summary>
        /// Keeps the PropertyChanged subscriptions in step with membership: added items are hooked,
        /// and removed items are unhooked so they no longer drive updates. Then the select-all
        /// value and the level flags are refreshed, and SelectedCompressingCount counts the
        /// selected items that are not compressing.
        /// </summary>
        private void CompressViddeoList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (CompressVideoModel item in e.NewItems)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (CompressVideoModel item in e.OldItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }

            NotifyAllCompressImagesSelectedChanged();

            SelectModeChanged();

            SelectedCompressingCount =
                CompressVideosList.Count(r => r.IsFileSelected == true
                                 && r.CompressedStatus != CompressionStatus.Compressing);
        }

        /// <summary>
        /// A CompressMode change only matters for a selected item, since only selected items feed
        /// the level flags. A selection or status change recounts the selected items whose status
        /// is Loaded, Succeed or Failed, which is the same set ProcessingFiles picks up.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ("CompressMode"))
            {
                if ((sender as CompressVideoModel).IsFileSelected == true)
                {
                    NotifyAllCompressImagesSelectedChanged();
                    SelectModeChanged();
                }
            }

            if (e.PropertyName == ("IsFileSelected") || e.PropertyName == ("CompressedStatus"))
            {
                NotifyAllCompressImagesSelectedChanged();

                SelectModeChanged();

                SelectedCompressingCount
                    = CompressVideosList.Count(r => r.IsFileSelected == true
                                        && (r.CompressedStatus == CompressionStatus.Loaded
                                        || r.CompressedStatus == CompressionStatus.Succeed
                                        || r.CompressedStatus == CompressionStatus.Failed));
            }
        }

        /// <summary>
        /// Raises change notices for the select-all value and the list property so that bindings
        /// reading them re-evaluate. It changes no data.
        /// </summary>
        public void NotifyAllCompressImagesSelectedChanged()
        {
            OnPropertyChanged(nameof(IsAllCompressImageFileSelected));
            OnPropertyChanged(nameof(CompressVideosList));
        }

        /// <summary>
        /// Pushes the shared CompressLevel onto every selected item, setting both the numeric mode
        /// and the enum level, while unselected items keep their level. IsLock is held for the loop
        /// so item change events do not rerun SelectModeChanged against a mix of old and new
        /// levels.
        /// </summary>
        public void NotityCompressModeChanged()
        {
            IsLock = true;
            foreach (CompressVideoModel item in CompressVideosList.Where(f => f.IsFileSelected == true).ToList())
            {
                item.CompressMode = (int)CompressLevel;
                item.CompressionLevel = CompressLevel;
            }
            IsLock = false;
        }


        /// <summary>
        /// Only items whose state differs are set, so each real change raises one IsFileSelected
        /// event and unchanged items raise none.
        /// </summary>
        public void SelectAllCompressImageFiles(bool bSelectAll)
        {
            if (CompressVideosList == null || CompressVideosList.Count() <= 0)
            {
                return;
            }

            foreach (CompressVideoModel file in CompressVideosList)
            {
                if (file.IsFileSelected != bSelectAll)
                {
                    file.IsFileSelected = bSelectAll;
                }
            }
        }

        #region SeleteCompressMode

        private RelayCommand setLowCompressMode;
        private RelayCommand setMidCompressMode;
        private RelayCommand setHighCompressMode;



        /// <summary>
        /// Each level command stores the level first and then applies it. The order matters because
        /// NotityCompressModeChanged reads CompressLevel.
        /// </summary>
        public RelayCommand SetLowCompress => setLowCompressMode ??
                 (setLowCompressMode = new RelayCommand(() =>
                 {
                     CompressLevel = CompressionCustomLevel.Low;

                     NotityCompressModeChanged();
                 }));


        public RelayCommand SetMidCompress => setMidCompressMode ??
                 (setMidCompressMode = new RelayCommand(() =>
                 {
                     CompressLevel = CompressionCustomLevel.Medium;

                     NotityCompressModeChanged();
                 }));


        public RelayCommand SetHighCompress => setHighCompressMode ??
                 (setHighCompressMode = new RelayCommand(() =>
                 {
                     CompressLevel = CompressionCustomLevel.High;

                     NotityCompressModeChanged();
                 }));

        /// <summary>
        /// Recomputes the three flags from the list. An empty list gives Medium, and selected items
        /// that all share one level give that level's flag only. Mixed levels, or a non-empty list
        /// with nothing selected (GroupBy then yields 0 groups), leave all three false. For
        /// example, two selected items at High plus one unselected item at Low form one group, so
        /// only High is true.
        /// </summary>
        public void SelectModeChanged()
        {
            if (!IsLock)
            {
                if (CompressVideosList.Count() == 0)
                {
                    IsSetAllHighCompress = false;
                    IsSetAllMidCompress = true;
                    IsSetAllLowCompress = false;
                }
                else if (CompressVideosList.Where(f => f.IsFileSelected == true).GroupBy(f => f.CompressionLevel).Count() == 1)
                {
                    int level = (int)(CompressVideosList.Where(f => f.IsFileSelected == true).FirstOrDefault().CompressionLevel);
                    if (level == (int)CompressionCustomLevel.Low)//低
                    {
                        IsSetAllHighCompress = false;
                        IsSetAllMidCompress = false;
                        IsSetAllLowCompress = true;
                    }
                    else if (level == (int)CompressionCustomLevel.Medium)//中
                    {
                        IsSetAllHighCompress = false;
                        IsSetAllMidCompress = true;
                        IsSetAllLowCompress = false;
                    }
                    else if (level == (int)CompressionCustomLevel.High)//高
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
        #endregion


        private RelayCommand beginWorks;
        public RelayCommand BeginWorks => beginWorks ??
                 (beginWorks = new RelayCommand(() =>
                 {
                     ProcessingFiles();
                 }));
        /// <summary>
        /// Compresses the selected items whose status is Loaded, Failed or Succeed, so a finished
        /// or failed file can run again while items still compressing or being prepared are left
        /// out. The list is a snapshot taken before any task starts.
        /// </summary>
        public async void ProcessingFiles()
        {
            List<Task> tasks = new List<Task>();
            List<string> compressedFileList = new List<string>();

            List<CompressVideoModel> selectedCompressFileList
                    = CompressVideosList.Where(x => x.IsFileSelected == true
                                        && (x.CompressedStatus == CompressionStatus.Loaded ||
                                          x.CompressedStatus == CompressionStatus.Failed ||
                                          x.CompressedStatus == CompressionStatus.Succeed)).ToList();

            foreach (CompressVideoModel item in selectedCompressFileList)
            {
                // Each selected file is compressed on its own thread-pool task, so several files
                // run in parallel. Status and selection, whose change handlers walk the list, are
                // set on the UI thread; the other updates on the item happen off it.
                Task task = Task.Run(TaskExceptionHelper.ExceptionBoundary(() =>
                {
                    bool bSuccess = false;
                    try
                    {
                        Application.Current.Dispatcher.Invoke(() => item.CompressedStatus = CompressionStatus.Compressing);

                        // A null package counts as a failure, as does a package whose Success is
                        // false.
                        OutputPackage outputPackage = CompressVideoUtils.CompressVideoCore(CompressOutputPath, "",
                            item.SourceFormat, item.CompressFormat, item.TargetFormat,
                            item.TargetBitrateKB);
                        if (outputPackage != null)
                        {
                            bSuccess = outputPackage.Success;
                        }

                        Application.Current.Dispatcher.Invoke(() => item.CompressedStatus = bSuccess ? CompressionStatus.Succeed : CompressionStatus.Failed);
                        Application.Current.Dispatcher.Invoke(() => item.IsFileSelected = false);

                        if (bSuccess)
                        {
                            item.CompressedFilePath = outputPackage.OutputFile;
                            // The lock is needed because several tasks can add to this list at the
                            // same time.
                            lock (compressedFileList)
                            {
                                compressedFileList.Add(item.CompressedFilePath);
                            }
                            // The estimate made when the file was added is replaced with the real
                            // size of the written file.
                            FileInfo fileInfo = new FileInfo(item.CompressedFilePath);
                            item.CompressedFileSize = UtilManager.GetFileSizeString(fileInfo.Length);
                        }

                    }
                    catch
                    {
                        Application.Current.Dispatcher.Invoke(() => item.CompressedStatus = CompressionStatus.Failed);
                    }
                }));

                tasks.Add(task);
            }

            // After all tasks end, the output folder is opened with the compressed files when at
            // least one item in this run succeeded.
            await Task.WhenAll(tasks).ContinueWith(async o =>
            {
                if (selectedCompressFileList.Count(x => x.CompressedStatus == CompressionStatus.Succeed) > 0)
                {
                    await ExplorerUtils.OpenFolderAsync(CompressOutputPath,
                        compressedFileList.ToArray());
                }
            });

            // Code after the await resumes on the calling context, which is the UI thread when
            // started from BeginWorks, so the message box and window below open there. On OK, a
            // feedback window is filled with the source paths of the failed files, centred on the
            // main window and shown modally.
            if (selectedCompressFileList.Count(x => x.CompressedStatus == CompressionStatus.Failed) > 0
                && MessageBox.Show(Properties.Resources.WinCompressFailConnectSupportMsg, UtilManager.GetProductName(), MessageBoxButton.OKCancel, MessageBoxImage.Warning) ==
                     MessageBoxResult.OK)
            {
                FeedbackWindow m_FeedbackWindow = new FeedbackWindow();
                foreach (CompressVideoModel item in selectedCompressFileList.Where(x => x.CompressedStatus == CompressionStatus.Failed).ToList())
                {
                    m_FeedbackWindow.flist.Add(item.SourcePath);
                }
                m_FeedbackWindow.Owner = (MainWindow)Application.Current.MainWindow; ;
                m_FeedbackWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                m_FeedbackWindow.AddAttachmentCB();
                m_FeedbackWindow.ShowDialog();

            }
        }
    }
}
