/*
 * Backs a WPF window that compresses a set of files into one zip archive with the SevenZip
 * library, optionally protected by a password. The user picks the destination through a save
 * dialog and a password through a separate dialog, then runs the compress command. That command
 * validates the inputs, compresses on a worker thread, and feeds progress back to the UI thread
 * through the compressor's events. On success, the completion callback refreshes the main window's
 * file view, selects the new archive, may cache the password and shows the banner area. On
 * failure, any partly written archive is deleted.
 */
using SevenZip;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using NLog;
using NLog.Targets;
using RaldaLor.Utils;
namespace RaldaLor.ViewModels
{
    public class ZipWindowViewModel : BindableBase
    {
        /// <summary>
        /// The view model starts idle with the banner area collapsed; only a successful compression
        /// makes the banner visible.
        /// </summary>
        public ZipWindowViewModel()
        {
            CompressStatus = ArchiveCompressStatus.Idle;
            hideBannerAds();
        }
        #region Fileds
        /// <summary>
        /// Static, so it is resolved from the SimpleIoc container once, when the type is first
        /// initialized, and shared by every instance.
        /// </summary>
        private static ArchiveCachedPasswordViewModel ArchiveCachedPasswordVM = SimpleIoc.Default.GetInstance<ArchiveCachedPasswordViewModel>();
        /// <summary>
        /// Resolved from the container on every access rather than cached.
        /// </summary>
        private MainWindowViewModel MainWindowVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<MainWindowViewModel>();
            }
        }
        #endregion 

        #region Property
        private ArchiveCompressStatus _compressStatus;
        private int _compressPercent;
        private String _compressedFilePath;
        /// <summary>
        /// 要压缩到的目标文件名
        /// </summary>
        private String _compressedFileName;
        /// <summary>
        /// Setting the name also raises change notifications for the two derived properties,
        /// because both are computed from it.
        /// </summary>
        public String CompressedFileName
        {
            get
            {
                return _compressedFileName;
            }
            set
            {
                this.SetProperty(ref this._compressedFileName, value);
                OnPropertyChanged("CompressedFileFullName");
                OnPropertyChanged("CompressedFileShowName");
            }
        }
        /// <summary>
        /// Like the name setter, this notifies the two derived properties so their displayed text
        /// follows the new folder.
        /// </summary>
        public String CompressedFilePath
        {
            get
            {
                return _compressedFilePath;
            }
            set
            {
                this.SetProperty(ref this._compressedFilePath, value);
                OnPropertyChanged("CompressedFileFullName");
                OnPropertyChanged("CompressedFileShowName");
            }
        }
        /// <summary>
        /// Empty unless both folder and name are non-blank, so one blank half never yields a path
        /// that only looks valid.
        /// </summary>
        public String CompressedFileFullName
        {
            get { return String.IsNullOrWhiteSpace(CompressedFileName) || String.IsNullOrWhiteSpace(CompressedFilePath) ? "" : Path.Combine(CompressedFilePath, CompressedFileName); }
        }
        /// <summary>
        /// Shows just the file name when the archive goes into the source folder, and the full path
        /// otherwise. For example, with folder C:\docs, name a.zip and source C:\docs this returns
        /// a.zip; with source D:\src it returns C:\docs\a.zip. The comparison is an ordinal,
        /// case-sensitive string match, so c:\docs and C:\docs count as different folders.
        /// </summary>
        public String CompressedFileShowName
        {
            get
            {
                if (String.IsNullOrWhiteSpace(CompressedFileName) || String.IsNullOrWhiteSpace(CompressedFilePath))
                {
                    return "";
                }
                else
                {
                    if (CompressedFilePath.Equals(SourceFilesPath))
                    {
                        return CompressedFileName;
                    }
                    else
                    {
                        return CompressedFileFullName;
                    }

                }
            }
        }

        /// <summary>
        /// 要压缩的源文件剧本文件夹名
        /// </summary>
        private String _sourceFilesPath;
        public String SourceFilesPath
        {
            get
            {
                return _sourceFilesPath;
            }
            set
            {
                this.SetProperty(ref this._sourceFilesPath, value);
            }
        }

        private bool _isAddPassword;
        /// <summary>
        /// 是否添加密码
        /// </summary>
        public bool IsAddPassword
        {
            get
            {
                return _isAddPassword;
            }
            set
            {
                this.SetProperty(ref this._isAddPassword, value);
            }
        }
        private String _archivePassword;
        /// <summary>
        /// Assigned directly, without a change notification, unlike the other properties.
        /// </summary>
        public String ArchivePassword
        {
            get
            {
                return _archivePassword;
            }
            set
            {
                _archivePassword = value;
            }
        }

        /// <summary>
        /// 压缩状态
        /// </summary>
        public ArchiveCompressStatus CompressStatus
        {
            get
            {
                return _compressStatus;
            }
            // Reaching FinishedSucc forces progress to 100, which is how the bar completes, since
            // the per-file handler caps its own value at 95.
            set
            {
                SetProperty(ref _compressStatus, value);
                if (_compressStatus == ArchiveCompressStatus.FinishedSucc)
                {
                    CompressPercent = 100;
                }
            }
        }
        /// <summary>
        /// 压缩了了百分之几
        /// </summary>
        public int CompressPercent
        {
            get { return _compressPercent; }
            set
            {
                this.SetProperty(ref this._compressPercent, value);
            }
        }

        private bool _isSingleZip;
        /// <summary>
        /// 是单csb 文件压缩
        /// </summary>
        public bool IsSingleZip
        {
            get { return _isSingleZip; }
            set
            {
                this.SetProperty(ref this._isSingleZip, value);
            }
        }
        #endregion

        #region Command
        #region ChangeCompressFileDestPathCmd
        private RelayCommand _changeCompressFileDestPathCmd;
        public RelayCommand ChangeCompressFileDestPathCmd
        {
            get
            {
                if (_changeCompressFileDestPathCmd == null)
                {
                    // The can-execute check always returns true, so this command is always
                    // enabled; the same holds for every command here.
                    _changeCompressFileDestPathCmd = new RelayCommand(() => { ChangeCompresPath(); }, () => CanChangeCompresPath);
                }
                return _changeCompressFileDestPathCmd;
            }
            set { _changeCompressFileDestPathCmd = value; }
        }
        private void ChangeCompresPath()
        {
            GAManager.SendEvent("ZipWin", "ChangeArchiveBtn", "Times", 1, true);
            // The dialog opens in the current destination folder with the current name filled in,
            // and the zip filter and default extension add .zip when the user types a bare name.
            SaveFileDialog d = new SaveFileDialog();
            d.Filter = "zip Compress File (*.zip)|*.zip|All files (*.*)|*.*";
            d.AddExtension = true;
            d.DefaultExt = "zip";
            d.InitialDirectory = CompressedFilePath;
            d.FileName = CompressedFileName;

            bool? userClickedOK = d.ShowDialog();
            // Cancelling leaves the destination unchanged; on OK the chosen path is split back
            // into folder and name.
            if (userClickedOK == true)
            {
                Console.Write("get the saving file name");
                String newFileFullName = d.FileName;
                CompressedFilePath = Path.GetDirectoryName(newFileFullName);
                CompressedFileName = Path.GetFileName(newFileFullName);
            }
        }
        private bool CanChangeCompresPath
        {
            get { return true; }
        }
        #endregion

        #region AddPasswordCmd
        private RelayCommand _addPasswordCmd;
        public RelayCommand AddPasswordCmd
        {
            get
            {
                if (_addPasswordCmd == null)
                {
                    _addPasswordCmd = new RelayCommand(() => { AddPassword(); }, () => CanAddPassword);
                }
                return _addPasswordCmd;
            }
            set { _addPasswordCmd = value; }
        }
        private void AddPassword()
        {
            GAManager.SendEvent("ZipWin", "AddPasswd", "Times", 1, true);
            ZipPasswordWindow win = new ZipPasswordWindow();

            win.Owner = Application.Current.MainWindow;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? userClickedOK = win.ShowDialog();
            // Cancelling clears any earlier password and unchecks the add-password option, so the
            // option and the stored password stay consistent.
            if (userClickedOK == true)
            {
                ArchivePassword = win.password_zip;
            }
            else
            {
                ArchivePassword = "";
                IsAddPassword = false;
            }
        }
        private bool CanAddPassword
        {
            get { return true; }
        }
        #endregion

        #region  CompressFileCmd
        private AsyncRelayCommand _compressFileCmd;
        public AsyncRelayCommand CompressFileCmd
        {
            get
            {
                if (_compressFileCmd == null)
                {
                    // The continuation runs once the compression task completes, whatever its
                    // outcome, and then selects the archive path in Explorer.
                    _compressFileCmd = new AsyncRelayCommand(async () =>
                    {
                        await CompressArchiveAsync().ContinueWith(t => { OpenInExplore(); });
                    }, () => CanCompressArchive);
                }
                return _compressFileCmd;
            }
            set { _compressFileCmd = value; }
        }
        private async Task CompressArchiveAsync()
        {
            try
            {
                // In single-file mode no archive is built here; only the completion handler runs.
                if (IsSingleZip)
                {
                    OnCompressCompleted();
                    return;
                }

                #region 异步 压缩
                GAManager.SendEvent("ZipWin", "ZipBtn", "Times", 1, true);
                // The check sets the status to Checking, so on failure the status must be put back
                // to Idle.
                if (!checkingBeforeCompress())
                {
                    CompressStatus = ArchiveCompressStatus.Idle;
                    return;
                }
                CompressStatus = ArchiveCompressStatus.Compressing;
                // The compressor runs on a pool thread so the UI stays responsive; its progress
                // events marshal themselves back to the UI thread.
                await Task.Run(() =>
                {
                    var cmp = new SevenZipCompressor();
                    // The handlers are detached in finally, so the compressor holds no reference
                    // to this view model whether compression succeeds or throws.
                    try
                    {
                        cmp.Compressing += this.cmp_Compressing;
                        cmp.FileCompressionStarted += this.cmp_FileCompressionStarted;
                        cmp.CompressionFinished += this.cmp_CompressionFinished;
                        // Parsing the string Zip yields the zip member of the output format
                        // enumeration.
                        cmp.ArchiveFormat = (OutArchiveFormat)Enum.Parse(typeof(OutArchiveFormat), "Zip");
                        cmp.CompressionLevel = CompressionLevel.Fast;
                        cmp.CompressionMode = CompressionMode.Create;
                        cmp.CompressFileDictionary(srcFilesDictionary, CompressedFileFullName, ArchivePassword);
                    }
                    finally
                    {
                        cmp.Compressing -= this.cmp_Compressing;
                        cmp.FileCompressionStarted -= this.cmp_FileCompressionStarted;
                        cmp.CompressionFinished -= this.cmp_CompressionFinished;
                    }
                }).ConfigureAwait(true /* this is the default */);
                // Any exception from the check, the worker thread or this call lands in the catch
                // below, since an awaited task rethrows its exception.
                OnCompressCompleted();
                #endregion
            }
            catch
            {
                // Deleting the archive on failure keeps a partial file out of the destination
                // folder.
                CompressStatus = ArchiveCompressStatus.FinishedFail;
                //若失败了, 删除这个压缩文件
                if (File.Exists(CompressedFileFullName))
                {
                    File.Delete(CompressedFileFullName);
                }
                MessageBox.Show(Properties.Resources.Msg_FailedToArchive, "", MessageBoxButton.OK);
            }
        }

        private bool CanCompressArchive
        {
            get { return true; }
        }
        #endregion

        /// <summary>
        /// Queued at Background priority on the dispatcher of the calling thread, so it runs after
        /// pending higher-priority work. The window closes here only when the status is not
        /// FinishedSucc; a successful run keeps it open.
        /// </summary>
        private void OnCompressCompleted()
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
              new Action(() =>
              {
                  ZipWindow win = Application.Current.Windows.OfType<ZipWindow>().FirstOrDefault();
                  //压缩进度窗口关闭
                  if (CompressStatus != ArchiveCompressStatus.FinishedSucc)
                  {
                      win?.Close();
                  }
              }));

        }

        #region OpenInExploreCmd
        private RelayCommand _openInExploreCmd;
        public RelayCommand OpenInExploreCmd
        {
            get
            {
                if (_openInExploreCmd == null)
                {
                    _openInExploreCmd = new RelayCommand(() => { OpenInExplore(); }, () => CanOpenInExploreCmd);
                }
                return _openInExploreCmd;
            }
            set { _openInExploreCmd = value; }
        }
        private void OpenInExplore()
        {
            GAManager.SendEvent("ZipWin", "OpenBtn", "Times", 1, true);
            FileUtils.SelectFileInExplore(CompressedFileFullName);
        }
        private bool CanOpenInExploreCmd
        {
            get { return true; }
        }
        #endregion
        #endregion

        /// <summary>
        /// 要压缩的文件列表
        /// </summary>
        public Dictionary<String, String> srcFilesDictionary;

        /// <summary>
        /// Checks run in order: destination path, then source list, then destination folder. The
        /// first failure shows a message and returns false, and later checks are skipped.
        /// </summary>
        private bool checkingBeforeCompress()
        {
            CompressStatus = ArchiveCompressStatus.Checking;
            if (String.IsNullOrWhiteSpace(CompressedFileFullName))
            {
                MessageBox.Show(Properties.Resources.Msg_ChooseDestFold, "", MessageBoxButton.OK);
                return false;
            }
            if (srcFilesDictionary == null || srcFilesDictionary.Count <= 0)
            {
                MessageBox.Show(Properties.Resources.Msg_FoldEmpty, "", MessageBoxButton.OK);
                return false;
            }
            // A missing destination folder is created rather than rejected; only a failure to
            // create it stops the compression.
            if (!Directory.Exists(CompressedFilePath))
            {
                try
                {
                    Directory.CreateDirectory(CompressedFilePath);
                }
                catch (Exception e)
                {
                    MessageBox.Show(Properties.Resources.Msg_FoldNotExist, "", MessageBoxButton.OK);
                    return false;
                }
            }
            return true;
        }

        #region 压缩回调
        /// <summary>
        /// Invoke blocks the compressor thread until the UI thread has stored the new percentage.
        /// Any exception from the update is ignored, so progress reporting cannot abort
        /// compression.
        /// </summary>
        private void cmp_Compressing(object sender, SevenZip.ProgressEventArgs e)
        {
            try
            {
                
                Application.Current.Dispatcher.Invoke(new Action(() =>
                                 {
                                         int percent = e.PercentDone;
                                         this.CompressPercent = percent;
                                 }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// A file-start event reporting 100 is shown as 95, leaving the last step to the
        /// FinishedSucc status. For example, 40 stays 40, while 100 becomes 95 and then 100 when
        /// the status changes.
        /// </summary>
        private void cmp_FileCompressionStarted(object sender, FileNameEventArgs e)
        {
            System.Console.WriteLine("start");
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    int percent = e.PercentDone;
                    if (percent == 100)
                    {
                        percent = 95;
                    }
                    this.CompressPercent = percent;
                }));
            }
            catch
            {
            }
        }
        /// <summary>
        /// Runs on the compressor thread when compression ends, so the follow-up work is handed to
        /// the UI dispatcher.
        /// </summary>
        private void cmp_CompressionFinished(object sender, EventArgs e)
        {
            System.Console.WriteLine("finish");

            Application.Current.Dispatcher.Invoke(async () =>
            {
                GAManager.SendEvent("ZipWin", "ZipSucc", "Times", 1, true);

                //刷新一下压缩文件所在的文件目录树, 同时选中刚生成的档
                CompressStatus = ArchiveCompressStatus.FinishedSucc;
                showBannerAds();
                //防止文件夹树来不及刷新,卡在这个函数. 显示不出选中状态
                await MainWindowVM.refreshCurrentFileView().ConfigureAwait(false);
                MainWindowVM.SetSelectedValue(CompressedFileName);
                try
                {
                    // The password is cached only when the setting allows it and the password is
                    // non-blank; both outcomes are reported as analytics events.
                    if (ConfigManager.IsZipSavePassword() && !String.IsNullOrWhiteSpace(ArchivePassword))
                    {
                        ArchiveCachedPasswordVM?.SaveOrUpdateArchivePassword(CompressedFileFullName, ArchivePassword);
                        GAManager.SendEvent("PasswordMgmt", "ZipRememberPassword", "Checked", 1, true);
                    }
                    else
                    {
                        GAManager.SendEvent("PasswordMgmt", "ZipRememberPassword", "UnChecked", 1, true);
                    }
                }
                catch { }
                ZipUtils.showRatingWindowsIfNeed(Properties.Resources.RateWinTextTitleExtract);
            });
        }
        #endregion


        #region 底部广告窗口
        private Visibility _adsRowVisibility;
        /// <summary>
        /// Drives the banner row; collapsed on construction and made visible only after a
        /// successful compression.
        /// </summary>
        public Visibility AdsVisibility
        {
            get
            {
                return _adsRowVisibility;
            }
            set
            {
                this.SetProperty(ref this._adsRowVisibility, value);
            }
        }
        private void hideBannerAds()
        {
            AdsVisibility = System.Windows.Visibility.Collapsed;
        }
        private void showBannerAds()
        {
            AdsVisibility = System.Windows.Visibility.Visible;
        }

        #region ShowCurrntAdCmd
        private RelayCommand _showCurrntAdCmd;
        public RelayCommand ShowCurrntAdCmd
        {
            get
            {
                if (_showCurrntAdCmd == null)
                {
                    _showCurrntAdCmd = new RelayCommand(() => { ShowCurrntAd(); }, () => CanShowCurrntAd);
                }
                return _showCurrntAdCmd;
            }
            set { _showCurrntAdCmd = value; }
        }
        /// <summary>
        /// Opens the promotion tagged ZipAds; any exception is ignored, so a failed promotion never
        /// disturbs the window.
        /// </summary>
        private void ShowCurrntAd()
        {
            try
            {
                AppManager.ShowCleaner("ZipAds");
            }
            catch
            {

            }
        }
        private bool CanShowCurrntAd
        {
            get { return true; }
        }
        #endregion
        #endregion
    }
}
