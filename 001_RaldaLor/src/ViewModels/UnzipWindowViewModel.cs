/*
 * Drives extraction of one archive for an unzip window and routes the result back to the main
 * window. Setting the archive path picks a default parent folder, and the parent plus a folder
 * name from DirUtils form the destination path. ExtractCmd runs ExtractArchive on a worker thread,
 * which checks the destination, installs progress and password callbacks on ArchiveManager, opens
 * a SevenZipExtractor and extracts either every entry or only the names in FilesToExtractList,
 * then ends in ExtractDone, ExtractFailed or ExtractCancelled. Password state is split between
 * flags set here by the extractor's events and ArchiveManager's own flags and cached password, and
 * CheckExtractResult reads both after extraction. Because the work runs off the UI thread, window
 * and bound-property changes mostly go through Application.Current.Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using RaldaLor.ArchiveRepair;
using RaldaLor.Models;
using RaldaLor.Properties;
using RaldaLor.Utils;
using SevenZip;
using System.Threading;

namespace RaldaLor.ViewModels
{
    /// <summary>
    /// View model for UnzipWindow; bindable properties raise change notifications through
    /// SetProperty from BindableBase, while the plain flag properties further down do not.
    /// </summary>
    public class UnzipWindowViewModel : BindableBase
    {
        // Fields
        private ArchiveExtractStatus _extractStatus;
        private int _extractPercent;
        private string _archiveFileFullPath;
        private string _archiveExtractFolderName;
        private bool _isExtractAllFiles;
        /// <summary>
        /// When this list is null or empty, or IsExtractAllFiles is true, the whole archive is
        /// extracted; otherwise only the entries whose FileName values it holds are extracted.
        /// </summary>
        public List<ExtractFileInfo> FilesToExtractList;
        private string _extractDestDirParent;
        /// <summary>
        /// The constructor overwrites this default with the value read from ConfigManager.
        /// </summary>
        private bool _isOpenInExplore = true; //default true

        //commands
        private RelayCommand _changeExtractPathCmd;
        private AsyncRelayCommand _extractCmd; 
        private RelayCommand _openInExploreCmd;
        private RelayCommand _showCurrntAdCmd;
        private bool _isPasswordAsked;
        private bool _isPasswordCancelled;
        private bool _isExtractorFinished;
        private bool _isTotalSizeSet; //reset before extract
        /// <summary>
        /// Sum of entry sizes, filled only on the whole-archive path; IsValidExtract reads it
        /// together with IsTotalSizeSet.
        /// </summary>
        private ulong _totalSizeOfExtractFiles; //reset before extract
        /// <summary>
        /// Holds the entry count on the whole-archive path, or the number of names requested on the
        /// selected-files path.
        /// </summary>
        private ulong _countOfExtractFiles; //reset before extract
        private bool _isWinClose;
        private bool _isDragFileJob;


        /// <summary>
        /// Starts in Idle and takes the open-in-explorer choice from the saved configuration; the
        /// banner stays hidden until a non-drag extraction succeeds.
        /// </summary>
        public UnzipWindowViewModel()
        {
            ExtractStatus = ArchiveExtractStatus.Idle;
            IsOpenInExplore = ConfigManager.GetOpenInExplore();
            this.hideBannerAds();
        }

        /// <summary>
        /// Resolved from the SimpleIoc default container on every access; ExtractDone uses it to
        /// refresh the main file view and select the new folder.
        /// </summary>
        private MainWindowViewModel MainWindowVM => GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<MainWindowViewModel>();


        //propertys
        public bool IsWinClose { get => _isWinClose; set => SetProperty(ref _isWinClose, value); }

        public bool IsOpenInExplore { get => _isOpenInExplore; set => SetProperty(ref _isOpenInExplore, value); }
        public bool IsDragFileJob { get => _isDragFileJob; set => SetProperty(ref _isDragFileJob, value); } //drag zip file

        /// <summary>
        /// Computed on each read rather than stored: the parent "C:\Data" with the folder "report"
        /// gives "C:\Data\report", and a blank parent or folder name gives "", which
        /// TryCheckingBeforeExtract rejects.
        /// </summary>
        public string ExtractDestDirPath
        {
            get
            {
                if (!String.IsNullOrWhiteSpace(ExtractDestDirParent) && !String.IsNullOrWhiteSpace(ArchiveExtractFolderName))
                {
                    return Path.Combine(ExtractDestDirParent, ArchiveExtractFolderName);
                }
                return "";
            }
        }

        public string ArchiveExtractFolderName
        {
            get => _archiveExtractFolderName;
            set
            {
                SetProperty(ref _archiveExtractFolderName, value);
                // ExtractDestDirPath has no setter or backing field, so its change must be
                // announced here whenever the folder name changes.
                OnPropertyChanged("ExtractDestDirPath");

            }
        }

        /// <summary>
        /// Asks DirUtils for a folder name derived from the parent and the archive path; a blank
        /// answer is stored as "", which empties ExtractDestDirPath.
        /// </summary>
        private void UpdateExtractDestDirPath()
        {
            String outDir = DirUtils.getValidArchiveExtractFolder(ExtractDestDirParent, ArchiveFileFullPath);
            if (!String.IsNullOrWhiteSpace(outDir))
            {
                ArchiveExtractFolderName = outDir;
            }
            else
            {
                ArchiveExtractFolderName = "";
            }
        }

        public string ExtractDestDirParent
        {
            get => _extractDestDirParent;
            set
            {
                SetProperty(ref _extractDestDirParent, value);
                // Every assignment recomputes the folder name, even if the value did not change,
                // so the folder picker and the archive-path setter both keep the destination in
                // step.
                UpdateExtractDestDirPath();
            }
        }

        public ArchiveExtractStatus ExtractStatus
        {
            get => _extractStatus;

            set
            {
                SetProperty(ref _extractStatus, value);
                // Forces the bar to full on success even if the last progress callback reported
                // less than 100.
                if (_extractStatus == ArchiveExtractStatus.FinishedSucc)
                {
                    ExtractPercent = 100;
                }
            }
        }

        public int ExtractPercent
        {
            get => _extractPercent;

            set
            {
                SetProperty(ref _extractPercent, value);
            }
        }

        public string ArchiveFileFullPath
        {
            get => _archiveFileFullPath;
            set
            {
                SetProperty(ref _archiveFileFullPath, value);

                // When the archive path has no usable directory part, ExtractDestDirParent keeps
                // whatever value it already had.
                String mydir = Path.GetDirectoryName(_archiveFileFullPath);
                if (!String.IsNullOrWhiteSpace(mydir))
                {
                    // while archive zipFile path lenth larger than 128, if we still extract the files to the zip file folder
                    // will output error: the directory name is invalid, so dont extract to zip file folder
                    // so here we extract to my document's folder default
                    if (mydir.Length > 128) // zip file full path lenth > 128  // max lenth should less than 256
                    {
                        // Example: a folder path of 129 characters is replaced by the user's
                        // Personal folder; if that lookup throws or returns empty, the original
                        // folder is kept.
                        try
                        {
                            string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            if (!string.IsNullOrEmpty(dirPath))
                            {
                                mydir = dirPath;
                            }
                        }
                        catch
                        {
                        }
                    }

                    ExtractDestDirParent = mydir;
                }

                // here no need update extract dest dir , because when we set ExtractDestDirParent
                // it will update dest dir
            }
        }

        public bool IsExtractAllFiles
        {
            get => _isExtractAllFiles;
            set
            {
                _isExtractAllFiles = value;
            }
        }

        /// <summary>
        /// Set by Extractor_GetArchivePassword and cleared at the start of each ExtractArchive run.
        /// </summary>
        private bool IsPasswordAsked
        {
            get => _isPasswordAsked;
            set
            {
                _isPasswordAsked = value;
            }
        }

        /// <summary>
        /// Set when the extractor's password request comes back cancelled or blank;
        /// CheckExtractResult then treats the run as cancelled.
        /// </summary>
        private bool IsPasswordCancelled
        {
            get => _isPasswordCancelled;
            set
            {
                _isPasswordCancelled = value;
            }
        }

        /// <summary>
        /// Set by the extractor's ExtractionFinished event; CheckExtractResult only trusts a
        /// password-protected run when this is true.
        /// </summary>
        private bool IsExtractorFinished
        {
            get => _isExtractorFinished;
            set
            {
                _isExtractorFinished = value;
            }
        }

        public ulong TotalSizeOfExtractFiles
        {
            get => _totalSizeOfExtractFiles;
            set
            {
                _totalSizeOfExtractFiles = value;
            }
        }
        public ulong CountOfExtractFiles
        {
            get => _countOfExtractFiles;
            set
            {
                _countOfExtractFiles = value;
            }
        }
        public bool IsTotalSizeSet
        {
            get => _isTotalSizeSet;
            set
            {
                _isTotalSizeSet = value;
            }
        }


        //
        //command -- ChangeExtractPathCmd
        public RelayCommand ChangeExtractPathCmd
        {
            // Created on first access; the can-execute check always returns true, so the folder
            // picker is always available.
            get => _changeExtractPathCmd ?? (_changeExtractPathCmd = new RelayCommand(() =>
             {
                 ChangeExtractPath();
             }, () =>
             {
                 return CanChangeExtractPath;
             }));
            set => _changeExtractPathCmd = value;
        }

        /// <summary>
        /// Opens a folder picker; on OK with a non-blank path the parent is replaced, which
        /// recomputes the folder name, while cancel leaves every setting unchanged.
        /// </summary>
        private void ChangeExtractPath()
        {
            var dialog = new CommonOpenFileDialog
            {
                IsFolderPicker = true,
                RestoreDirectory = true
            };
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                if (!String.IsNullOrWhiteSpace(dialog.FileName))
                {
                    ExtractDestDirParent = dialog.FileName;
                }
            }
            else
            {
                //cancel
            }

        }

        private bool CanChangeExtractPath => true;

        //
        public AsyncRelayCommand ExtractCmd
        {
            // The can-execute check reads IsRunning on this same command, so a second extraction
            // cannot be started from the command while one is still running.
            get => _extractCmd ?? (_extractCmd = new AsyncRelayCommand(async () => { await ExtractArchiveAsync(); }, ()=>CanExtractArchive));
            set => _extractCmd = value;
        }

        /// <summary>
        /// Installed as ArchiveManager's progress callback and called on the extraction thread;
        /// Dispatcher.Invoke runs the update synchronously on the UI thread, so extraction waits
        /// until the bound value has changed.
        /// </summary>
        private void updateExtractPercent(int percent)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                ExtractPercent = percent;
            });
        }

        private async Task ExtractArchiveAsync()
        {
            // Task.Run keeps the blocking extraction, its one-second pauses and its message boxes
            // off the UI thread; ConfigureAwait(false) avoids posting the continuation back to it.
            await Task.Run(() => ExtractArchive()).ConfigureAwait(false);
        }


        /// <summary>
        /// Entry point that bypasses the command's own can-execute check, so it tests
        /// CanExtractArchive itself and returns at once while ExtractCmd is running.
        /// </summary>
        public async Task ExtractForClipArchiveAsync()
        {
            if(!CanExtractArchive)
                return;

            await Task.Run(() => ExtractArchive()).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs on a worker thread: checks the destination, extracts, and then decides the outcome;
        /// any exception that escapes the inner handling deletes the destination folder, shows a
        /// failure message and writes the error to the log.
        /// </summary>
        private void ExtractArchive()
        {
            GAManager.SendEvent("UnzipWin", "UnzipBtn", "Times", 1, true);

            // A failed check, or an exception inside the check, only resets the status to Idle; no
            // folder is created.
            if(!CheckingBeforeExtract())
            {
                ExtractStatus = ArchiveExtractStatus.Idle;
                return;
            }

            try
            {
                // TryCheckingBeforeExtract deletes the folder after its write test, so it has to
                // be created again here.
                Directory.CreateDirectory(ExtractDestDirPath);
                IsPasswordCancelled = false;
                IsPasswordAsked = false;

                // ArchiveManager's callback fields are set through the type, so each run replaces
                // whatever callbacks an earlier run installed.
                ArchiveManager._updatePercentHandle = new ArchiveManager.UpdatePercentHandle(updateExtractPercent);
                ArchiveManager._inputPassword = new ArchiveManager.UserHaveInputPasswordSucc(inputPassword);


                // we show no password window before we really extract to zip
                // so extract will always need no password, but will throw no password exception

                ExtractStatus = ArchiveExtractStatus.Extracting;
                bool extractError = false;
                // Normally runs once and leaves through the break at its end; the only repeat is
                // the continue taken after an auto-filled cached password failed, which opens a
                // fresh extractor.
                while (true)
                {
                    // A null extractor skips extraction entirely and routes straight to
                    // ExtractFailed.
                    SevenZipExtractor extractor = ArchiveManager.GetFileExtractor(ArchiveFileFullPath);
                    if (extractor == null)
                    {
                        extractError = true;
                        break;
                    }

                    try
                    {
                        // Handlers are attached to each new extractor, and each extractor is
                        // disposed at the end of its pass.
                        extractor.GetArchivePassword += Extractor_GetArchivePassword;
                        extractor.ExtractionFinished += Extractor_ExtractionFinished;
                        if (IsExtractAllFiles || FilesToExtractList == null || FilesToExtractList.Count() <= 0)
                        {
                            //for zipfile all set:04/Sep/2018
                            try
                            {
                                // Totals are zeroed before counting so a retry pass does not add
                                // to the previous pass. Example: entries of 100, 0 and 50 bytes
                                // give a total of 150, a count of 3 and IsTotalSizeSet true; an
                                // error while reading entry data is swallowed and extraction still
                                // goes ahead.
                                IsTotalSizeSet = false; //should set again each extract
                                TotalSizeOfExtractFiles = 0;
                                CountOfExtractFiles = 0;
                                if (extractor.ArchiveFileData != null)
                                {
                                    foreach (var item in extractor.ArchiveFileData)
                                    {

                                        TotalSizeOfExtractFiles += item.Size;
                                        IsTotalSizeSet = true; //at least one file
                                        ++CountOfExtractFiles;
                                    }
                                }
                            }
                            catch
                            {

                            }
                            extractor.ExtractArchive(ExtractDestDirPath);
                        }
                        else
                        {
                            // Collects only the entry names to pass to ExtractFiles.
                            List<String> files = new List<string>();
                            foreach (var item in FilesToExtractList)
                            {
                                files.Add(item.FileName);
                            }

                            try
                            {
                                // Turns the progress ring on if the window's progress element is
                                // visible; any error touching the window is swallowed so
                                // extraction still runs.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    var found = Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault();
                                    if (found != null)
                                    {
                                        if (found.progress.Visibility == Visibility.Visible)
                                        {
                                            found.progressRing.IsActive = true;
                                        }
                                    }
                                });
                            }
                            catch
                            {

                            }

                            extractor.ExtractFiles(ExtractDestDirPath, files.ToArray());

                            // Only reached when ExtractFiles returns without throwing.
                            CountOfExtractFiles = (ulong)files.Count();  //for progress update change title
                        }

                    }
                    catch (Exception)
                    {
                        // Exceptions here are not shown to the user directly. A failure with no
                        // password asked is reported as failed; otherwise the outcome is decided
                        // afterwards by CheckExtractResult, from the password flags, the finished
                        // flag and the files on disk.
                        if (IsPasswordAsked)
                        {
                            // The cached password was filled in automatically and rejected, so it
                            // is cleared and the loop opens a new extractor; the finally block
                            // still disposes the current extractor and pauses before the next
                            // pass.
                            if (ArchiveManager.IsCachedPasswordAutoFilled)
                            {
                                //auto filled, so not throw this exception 
                                ArchiveManager.ClearArchivePassword();
                                continue;
                            }
                            else
                            {
                                // A password the user typed was rejected: it is cleared and no
                                // error is flagged, leaving CheckExtractResult to decide the
                                // outcome from the flags and the files on disk.
                                ArchiveManager.ClearArchivePassword();
                                //first time, here we just ctach the exception after we show the password window!!
                                //so no action here. just continue
                            }
                        }
                        else if (!ArchiveManager.IsPasswordAsked)
                        {
                            // Counts as a plain failure only when neither this view model nor
                            // ArchiveManager saw a password request.
                            extractError = true;
                        }
                    }
                    finally
                    {
                        if (extractor != null)
                        {
                            // Runs on every pass, including the one that ends in continue, so each
                            // retry also waits one second on this worker thread.
                            extractor.Dispose();
                            extractor = null; 

                            Thread.Sleep(1000); //wait a while, avoid some ops like read preview file....
                        }
                    }
                    break;
                }

                // A null extractor or a non-password failure goes straight to ExtractFailed; every
                // other case is judged by CheckExtractResult.
                if (extractError)
                {
                    ExtractFailed();
                }
                else
                {
                    CheckExtractResult();
                }

                Application.Current.Dispatcher.Invoke(() => // for progress unzip win close
                {
                    var found = Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault();
                    if (found != null)
                    {
                        // Closes the window after drag jobs or when its progress view is showing;
                        // otherwise the window stays open to show the result.
                        if ( IsDragFileJob || found.progress.Visibility == Visibility.Visible)
                        {
                            found.Close();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // The destination folder is deleted here, but ExtractStatus is not changed on this
                // path.
                if (Directory.Exists(ExtractDestDirPath))
                {
                    DirUtils.removeDirectoryIgnoreException(ExtractDestDirPath);
                }
                MessageBox.Show(Resources.Msg_FailedToExtract, "", MessageBoxButton.OK);
                Log.writelog("extractBtn_Click Exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Installed as ArchiveManager's password callback; it turns the progress ring off when the
        /// progress view is showing and ignores any error touching the window.
        /// </summary>
        private void inputPassword()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var found = Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault();
                    if (found != null)
                    {
                        if (found.progress.Visibility == Visibility.Visible)
                        {
                            found.progressRing.IsActive = false;
                        }
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reading ExtractCmd creates the command if needed, so this check cannot see a null
        /// command.
        /// </summary>
        private bool CanExtractArchive => !ExtractCmd.IsRunning;

        //command -- OpenInExploreCmd
        public RelayCommand OpenInExploreCmd
        {
            get => _openInExploreCmd ?? (_openInExploreCmd = new RelayCommand(() =>
            {
                OpenInExplore();
            }, () =>
            {
                return CanOpenInExploreCmd;
            }));
            set => _openInExploreCmd = value;
        }

        private void OpenInExplore()
        {
            // Uses the computed path, which is "" when the parent or folder name is blank.
            FileUtils.OpenFileInExplore(ExtractDestDirPath);
        }

        private bool CanOpenInExploreCmd => true;

        private void OnExtractCompleted()
        {
            // Queues, at background priority on the calling thread's dispatcher, the closing of
            // the first open UnzipWindow.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault()?.Close();
            }));
        }

        //for sevenzip callback
        private void Extractor_GetArchivePassword(object sender, SevenZip.GetArchivePasswordEventArgs e)
        {
            // Raised by SevenZipExtractor when it needs a password. A cancelled request or a blank
            // password marks the run cancelled and, for drag jobs, sets
            // MainWindow.CancelDrragOption; any other password turns the progress ring back on.
            IsPasswordAsked = true;

            if (e.Cancel || string.IsNullOrWhiteSpace(e.Password))
            {
                IsPasswordCancelled = true;
                if(IsDragFileJob)
                {
                    MainWindow.CancelDrragOption = true; 
                }
            }
            else
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var found = Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault();
                        if (found != null)
                        {
                            if (found.progress.Visibility == Visibility.Visible)
                            {
                                found.progressRing.IsActive = true;
                            }
                        }
                    });
                }
                catch (Exception)
                {

                }
            }
        }


        private void Extractor_ExtractionFinished(object sender, EventArgs e)
        {
            // Only this event sets the flag; CheckExtractResult requires it before accepting a run
            // where a password was asked.
            IsExtractorFinished = true;
        }

        /// <summary>
        /// Any exception during the checks counts as a failed check, so ExtractArchive just resets
        /// the status to Idle.
        /// </summary>
        private bool CheckingBeforeExtract()
        {
            try
            {
                return TryCheckingBeforeExtract();
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Checks in order: the archive exists, a destination path is set, an existing destination
        /// may be deleted with the user's OK, and the destination can be created. Any refusal shows
        /// a message and returns false before anything is extracted.
        /// </summary>
        private bool TryCheckingBeforeExtract()
        {
            ExtractStatus = ArchiveExtractStatus.Checking;

            if (String.IsNullOrWhiteSpace(ArchiveFileFullPath) || !File.Exists(ArchiveFileFullPath))
            {
                MessageBox.Show(Resources.Msg_ArchiveNotExist + " " + ArchiveFileFullPath, "", MessageBoxButton.OK);
                return false;
            }

            if (String.IsNullOrWhiteSpace(ExtractDestDirPath))
            {
                MessageBox.Show(Resources.Msg_ExtractChooseDestDir, "", MessageBoxButton.OK);
                return false;
            }

            if (Directory.Exists(ExtractDestDirPath))
            {
                // Choosing OK deletes the existing folder and its contents before extraction;
                // Cancel stops the run.
                if (MessageBox.Show(Resources.Msg_ExtractDestFoldExist_Msg1 + ' ' + ExtractDestDirPath + "\r\n\r\n" + Resources.Msg_ExtractDestFoldExist_Msg2, "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    //delete the dir and its contents
                    DirUtils.removeDirectoryIgnoreException(ExtractDestDirPath);
                }
                else
                {
                    return false;
                }
            }

            // check read/write access  // note: file maybe exist and if it has no propertys to override
            // so here we remove the exist file, then we can check create new file proerty
            try
            {
                // Creating and then removing the folder tests write access; a failure to create
                // shows the no-rights message, and afterwards no folder exists until
                // ExtractArchive creates it.
                Directory.CreateDirectory(ExtractDestDirPath);
                DirUtils.removeDirectoryIgnoreException(ExtractDestDirPath);

            }
            catch
            {
                MessageBox.Show(Resources.Msg_ExtractDestFoldNoRight, "", MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        /// <summary>
        /// If either this view model or ArchiveManager saw a password request, a cancel flag from
        /// either side means cancelled, a missing ExtractionFinished means failed, and otherwise
        /// the files on disk decide. Without a password request only the files decide. Example: a
        /// typed password, a finished event and one non-empty file on disk lead to ExtractDone.
        /// </summary>
        private void CheckExtractResult()
        {
            if (IsPasswordAsked || ArchiveManager.IsPasswordAsked)
            {
                if (IsPasswordCancelled || ArchiveManager.IsPasswordCancelled)
                {
                    ExtractCancelled();
                }
                else if (!IsExtractorFinished)
                {
                    ExtractFailed();
                }
                else
                {
                    if (IsValidExtract())
                    {
                        ExtractDone();
                    }
                    else
                    {
                        ExtractFailed();
                    }
                }
            }
            else
            {
                if (IsValidExtract())
                {
                    ExtractDone();
                }
                else
                {
                    ExtractFailed();
                }
            }
        }

        /// <summary>
        /// Deletes any partial output first. Drag jobs and the silence option also close the
        /// window; otherwise the status returns to Idle and the window stays open.
        /// </summary>
        private void ExtractCancelled()
        {
            if (Directory.Exists(ExtractDestDirPath))
            {
                DirUtils.removeDirectoryIgnoreException(ExtractDestDirPath);
            }

            if(IsDragFileJob)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ExtractStatus = ArchiveExtractStatus.Idle;
                    Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault()?.Close();
                });
                
                return;
            }

            if (ConfigManager.IsSilenceOption())
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ExtractStatus = ArchiveExtractStatus.Idle;
                    Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault()?.Close();
                });
                return;
            }


            Application.Current.Dispatcher.Invoke(() =>
            {
                ExtractStatus = ArchiveExtractStatus.Idle;
            });
        }

        /// <summary>
        /// Deletes the partial output and starts a background repair attempt before the UI update,
        /// so the repair never holds up the failure message.
        /// </summary>
        private void ExtractFailed()
        {
            if (Directory.Exists(ExtractDestDirPath))
            {
                DirUtils.removeDirectoryIgnoreException(ExtractDestDirPath);
            }

            TrytoRepairTheArchiveFile();

            Application.Current.Dispatcher.Invoke(() =>
            {
                ExtractStatus = ArchiveExtractStatus.FinishedFail;
                ZipUtils.askContactSupport("UnzipWin", ArchiveFileFullPath, true, IsPasswordAsked);

                if(IsDragFileJob)
                {
                    Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault()?.Close();
                    return;
                }

                // After a password run the status goes back to Idle and ArchiveManager's stored
                // password is emptied.
                if (IsPasswordAsked == true) // in case:: false extract
                {
                    ExtractStatus = ArchiveExtractStatus.Idle;
                    ArchiveManager.ArchivePassword = "";
                }
            });
        }

        /// <summary>
        /// With the silence option the explorer may open and the window closes without changing
        /// ExtractStatus. Otherwise the success path runs on the UI thread.
        /// </summary>
        private void ExtractDone()
        {
            if (ConfigManager.IsSilenceOption())
            {
                if (IsOpenInExplore)
                {
                    OpenInExplore();
                }

                // Dispatcher.Invoke returns as soon as this async lambda reaches its first
                // incomplete await, so nothing after such an await would be waited for.
                Application.Current.Dispatcher.Invoke(async () =>
                {
                    Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault()?.Close();
                });
                return;
            }

            // Because this lambda awaits refreshCurrentFileView, Invoke returns once that await
            // yields, and the rest of the block runs later on the UI thread after ExtractArchive
            // has moved on.
            Application.Current.Dispatcher.Invoke(async () =>
            {
                GAManager.SendEvent("UnzipWin", "UnzipSucc", "Times", 1, true);

                ExtractStatus = ArchiveExtractStatus.FinishedSucc;

                if(IsDragFileJob)
                {
                    // IsDragJobDoing is held true only for the duration of the refresh, and only
                    // for drag jobs.
                    MainWindowVM.IsDragJobDoing = true;
                }

                // refresh 
                await MainWindowVM.refreshCurrentFileView();
                if (IsDragFileJob)
                {
                    MainWindowVM.IsDragJobDoing = false;
                }

                // Selects the new folder in the main view by its name, not by its full path.
                MainWindowVM.SetSelectedValue(ArchiveExtractFolderName);


                // Non-drag jobs show the banner, may open the folder and may ask for a rating;
                // drag jobs just close the window.
                if (!IsDragFileJob)
                {
                    this.showBannerAds();
                    // dont show extract completed, as the ext dir will open in the explorer
                    if (IsOpenInExplore)
                    {
                        OpenInExplore();
                    }

                    ZipUtils.showRatingWindowsIfNeed(Resources.RateWinTextTitleExtract);
                }
                else
                {
                    Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault()?.Close();
                }
            });
        }


        /// <summary>
        /// Judges success from disk, not from the extractor: the destination must exist and hold
        /// files under the rules below, and any exception means failure. Example: two empty entries
        /// give a total of 0 with IsTotalSizeSet true, so two zero-length files pass; when the
        /// total was not set, the same two files fail because no file is longer than zero bytes.
        /// </summary>
        private bool IsValidExtract()
        {
            try
            {
                if (!Directory.Exists(ExtractDestDirPath))
                {
                    //and if Directory not exsist
                    return false;
                }

                if (IsTotalSizeSet)  // Total set
                {
                    // A zero total with the size flag set means the entries reported no size, so
                    // any file at all, even an empty one, is enough.
                    if (TotalSizeOfExtractFiles <= 0)
                    {
                        //no size info: also no files
                        if (Directory.GetFiles(ExtractDestDirPath, "*", SearchOption.AllDirectories).Length <= 0)
                        {
                            return false;
                        }
                        else
                        {
                            Log.writelog("validExtract is valid no check total size.");
                            return true; //not size info, but we has the file list
                        }
                    }

                    // Check the size for each file
                    foreach (String fileName in Directory.GetFiles(ExtractDestDirPath, "*", SearchOption.AllDirectories))
                    {
                        FileInfo fi = new FileInfo(fileName);
                        if (fi.Length > 0)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // Size not set, also check the file size one by one
                    foreach (String fileName in Directory.GetFiles(ExtractDestDirPath, "*", SearchOption.AllDirectories))
                    {
                        FileInfo fi = new FileInfo(fileName);
                        if (fi.Length > 0)
                        {
                            return true;
                        }
                    }
                }

            }
            catch
            {

            }

            return false;
        }

        /// <summary>
        /// Only archives that ArchiveHelps.isFileSupportRepair accepts are tried; the repair writes
        /// to a new temporary file on its own thread and reports the outcome as an event without
        /// changing this view model.
        /// </summary>
        private void TrytoRepairTheArchiveFile()
        {
            string fileName = ArchiveFileFullPath;
            if (ArchiveHelps.isFileSupportRepair(fileName))
            {
                new System.Threading.Thread(() =>
                {
                    try
                    {
                        GAManager.SendEvent("ArchiveRepair", "Request", "Times", 1, true);
                        string newFile = System.IO.Path.GetTempFileName();
                        RepairWorker worker = new RepairWorker();
                        if (worker.RepairZipFile(fileName, newFile))
                        {
                            GAManager.SendEvent("ArchiveRepair", "Success", "Times", 1, true);
                        }
                        else
                        {
                            GAManager.SendEvent("ArchiveRepair", "Failed", "Times", 1, true);
                        }
                    }
                    catch
                    {
                        GAManager.SendEvent("ArchiveRepair", "Exception", "Times" ,1,true);
                    }
                }).Start();
            }

        }


        ///////////
        //ADS
        private System.Windows.Visibility _adsRowVisibility;
        /// <summary>
        /// Collapsed by the constructor and made visible only after a successful non-drag
        /// extraction.
        /// </summary>
        public System.Windows.Visibility AdsVisibility { get => _adsRowVisibility; set =>SetProperty(ref _adsRowVisibility, value);}

        
        private void hideBannerAds()
        {
            this.AdsVisibility = System.Windows.Visibility.Collapsed;
        }

        private void showBannerAds()
        {
            this.AdsVisibility = System.Windows.Visibility.Visible;

        }


        //command -- ShowCurrntAd
        public RelayCommand ShowCurrntAdCmd
        {
            // Created on first access; the can-execute check always returns true.
            get => _showCurrntAdCmd ?? (_showCurrntAdCmd = new RelayCommand(() =>
            {
                ShowCurrntAd();
            }, () =>
            {
                return CanShowCurrntAd;
            }));
            set => _showCurrntAdCmd = value;
        }

        private void ShowCurrntAd()
        {
            // Calls AppManager.ShowCleaner with the tag "UnzipAds" and swallows any exception, so
            // the command itself never throws.
            try{
                AppManager.ShowCleaner(@"UnzipAds");
            }catch{}
        }

        private bool CanShowCurrntAd => true;

    }
}
