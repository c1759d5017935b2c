/*
 * Scans configured junk locations into a tree of JunkInfo nodes and, optionally, big-file folders
 * into a flat list, then deletes whatever the user left selected while reporting size and
 * progress. The commands replace the shared cancellation source and start DoScanWork or
 * DoDeleteWork. Status moves Scanning → Generating → Succ for a scan and Cleanning → Cleanned for
 * a clean. A scan fills SmartResults, BigFiles and junkSizeMap, which the clean later reads.
 * Before deleting, the clean counts the selected entries so that each attempted path can advance
 * CleanProgress, and file-system work runs on thread-pool tasks while most view updates are posted
 * to the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Cleaner.Models;
using Cleaner.Properties;
using Cleaner.Utils;
using Cleaner.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;

namespace Cleaner.ViewModel
{
    public class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Resolved from the toolkit's Ioc container on every read, so this returns null when no
        /// ReporterViewModel is registered.
        /// </summary>
        public ReporterViewModel ReporterVM
        {
            get { return Ioc.Default.GetService<ReporterViewModel>(); }
        }
        /// <summary>
        /// GetRequiredService throws when the service is missing. Its LimitSize is the size
        /// threshold both big-file listers compare against.
        /// </summary>
        private BigFileSettingViewModel BigFileSettingViewModel { get => Ioc.Default.GetRequiredService<BigFileSettingViewModel>(); }

        #region propeties
        /// <summary>
        /// During a scan this accumulates the bytes found. CleanCMD resets it to zero, and from
        /// then on it accumulates the bytes freed.
        /// </summary>
        private long totalSize;
        public long TotalSize
        {
            get
            {
                return totalSize;
            }
            set
            {
                SetProperty(ref totalSize, value);
            }
        }
      
        /// <summary>
        /// Percentage from 0 to 100, computed as hadDeleteFileCount / allSelectedFileCount * 100
        /// after each deletion attempt.
        /// </summary>
        private double cleanProgress;

        public double CleanProgress
        {
            get { return cleanProgress; }
            set {

                SetProperty(ref cleanProgress, value);
            }
        }
        private long totalCount;

        public long TotalCount
        {
            get { return totalCount; }
            set {
                SetProperty(ref totalCount, value);
            }
        }

        private ScanStatus status;

        public ScanStatus Status
        {
            get { return status; }
            set {

                SetProperty(ref status, value);
            }
        }

        /// <summary>
        /// Shows the path being worked on. Scanning updates it every 100th file, and cleaning
        /// updates it after each successful delete.
        /// </summary>
        private string scanningPath;

        public string ScanningPath
        {
            get { return scanningPath; }
            set { SetProperty(ref scanningPath, value); }
        }

        /// <summary>
        /// Display name of the top-level scan task currently running, set once per task on the
        /// dispatcher.
        /// </summary>
        private string firstlevelPath;

        public string FirstlevelPath
        {
            get { return firstlevelPath; }
            set { SetProperty(ref firstlevelPath, value); }
        }

        /// <summary>
        /// When true, DoScanWork runs the big-file pass after the junk-tree pass.
        /// </summary>
        private bool neesToScanBigFiles = true;

        public bool NeesToScanBigFiles
        {
            get { return neesToScanBigFiles; }
            set { SetProperty(ref neesToScanBigFiles, value); }
        }

        /// <summary>
        /// Filled on the UI thread at the end of a scan, with each entry unselected. Because this
        /// is a plain List, Clear and Add raise no change notification; only assigning a new list
        /// does.
        /// </summary>
        private List<JunkInfo> bigFiles = new List<JunkInfo>();
        public List<JunkInfo> BigFiles
        {
            get { return bigFiles; }
            set { SetProperty(ref bigFiles, value); }
        }

        /// <summary>
        /// Scanned size per junk path, written by GetChildren. DeleteBigFile looks up a file's
        /// FullName here before falling back to the file's current length.
        /// </summary>
        Dictionary<string,long> junkSizeMap = new Dictionary<string,long>();
        private List<Task> resets = new List<Task>();
        /// <summary>
        /// One entry per big-file folder that produced matches: its (IsSendGA, tag) pair plus the
        /// matching file paths. Background tasks fill it, and the dispatcher later turns it into
        /// BigFiles.
        /// </summary>
        List<(
               (bool,string tag),//tag
               List<string>      //paths
             )
            > bigFilepath = new List<(
              (bool,string tag),
               List<string>
             )>();

        public MainViewModel()
        {

            // Starts in Generating, the same state StopCMD returns to after a confirmed stop.
            Status = ScanStatus.Generating;
        }


        /// <summary>
        /// Top-level junk nodes, placed at the task's DisplayIndex or appended when that index is
        /// -1.
        /// </summary>
        private List<JunkInfo> smartResults = new List<JunkInfo>();
        public List<JunkInfo> SmartResults
        {
            get { return smartResults; }
            set { SetProperty(ref smartResults, value); }
        }
        #endregion
        #region commands
        private AsyncRelayCommand startCMD;
        /// <summary>
        /// Being static, this source is shared by every MainViewModel instance. Each Start, ReScan
        /// and Clean replaces it with a new one, and StopCMD cancels whichever is current.
        /// </summary>
        private static CancellationTokenSource cancelToken = new CancellationTokenSource();
        public AsyncRelayCommand StartCMD
        {
            // A new source per run keeps a token cancelled by an earlier Stop from ending the new
            // scan at once. Unlike ReScanCMD, this command leaves the previous source uncancelled.
            get => startCMD ??= new AsyncRelayCommand(async () =>
            {
                cancelToken = null;
                cancelToken = new CancellationTokenSource();
                GAManager2.SendEvent("Cleaner", "StartCMD", "Count", 1);
                await DoScanWork(cancelToken).ConfigureAwait(false);
            });
        }

        private AsyncRelayCommand stopCMD;
        public AsyncRelayCommand StopCMD
        {
            // The two checks run in sequence. A confirmed stop during a scan changes Status to
            // Generating, so the cleaning branch doesn't also fire. During a clean, cancellation
            // happens without a dialog, and DoDeleteWork sets Cleanned again once its loops notice
            // the token.
            get => stopCMD ??= new AsyncRelayCommand(async () =>
            {
                if (Status == ScanStatus.Scanning)
                {
                    GAManager2.SendEvent("Cleaner", "StopScanning", "Show", 1);
                    // Modal confirmation over the main window. Only an explicit true result
                    // cancels; a false or null result lets the scan continue.
                    var res = new ModernMessageMessageBox(System.Windows.Application.Current.MainWindow as MainWindow, Resources.StopScanCuePhrasesMsg, Resources.WinBtnStopScanContent, Resources.WinBtnContinueContent).ShowDialog();
                    if (res == true)
                    {
                        GAManager2.SendEvent("Cleaner", "StopScanning", "Stop", 1);
                        cancelToken?.Cancel();
                        Status = ScanStatus.Generating;
                    }
                }

                if (Status == ScanStatus.Cleanning)
                {
                    GAManager2.SendEvent("Cleaner", "StopCleanning", "Count", 1);
                    cancelToken?.Cancel();
                    Status = ScanStatus.Cleanned;
                }
            });
        }

        private AsyncRelayCommand reScanCMD;
        public AsyncRelayCommand ReScanCMD
        {
            // Clears both result lists and cancels the running scan before starting a fresh one
            // with a new source.
            get => reScanCMD ??= new AsyncRelayCommand(async () =>
            {
                GAManager2.SendEvent("Cleaner", "ReScanCMD", "Count", 1);
                // Results are cleared before the previous scan is cancelled; its still-queued
                // smart-scan inserts see the cancellation and add nothing.
                SmartResults.Clear();
                BigFiles.Clear();
                cancelToken?.Cancel();
                cancelToken = null;
                cancelToken = new CancellationTokenSource();
                await DoScanWork(cancelToken).ConfigureAwait(false);
            });
        }

        private AsyncRelayCommand cleanCMD;

        public AsyncRelayCommand CleanCMD
        {
            // Deletion is gated: users who aren't paid get the purchase window instead. Paid users
            // must confirm, and only then are the progress and byte counters zeroed.
            get => cleanCMD ??= new AsyncRelayCommand(async () =>
             {
                 GAManager2.SendEvent("Cleaner", "CleanCMD", "Count", 1);
                 if (StoreManager.Instance.IsPaidUser() == false)
                 {
                     IAPUtils.ShowPurchaseWindows("Cleaner");
                     return;
                 }
                 var res = new ModernMessageMessageBox(Application.Current.MainWindow as MainWindow, Resources.StartCleanCuePhrasesMsg).ShowDialog();
                 if (res == true)
                 {
                     CleanProgress = 0;
                     TotalSize = 0;
                     cancelToken = null;
                     cancelToken = new CancellationTokenSource();
                     await DoDeleteWork(cancelToken.Token);
                     // Set after the deletion awaits return, so the bar reads 100 even after a
                     // cancelled clean.
                     CleanProgress = 100;
                 }

             });
        }

        private RelayCommand openSettingWindow;
        public RelayCommand OpensettingWindow
        {
            // Modal settings window, owned by and centred on the main window.
            get => openSettingWindow ??= new RelayCommand(() =>
            {
                var setWin = new SettingWindow();
                setWin.Owner = System.Windows.Application.Current.MainWindow;
                setWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                setWin.ShowDialog();
            });
        }

        private RelayCommand doneCMD;
        public RelayCommand DoneCMD
        {
            get => doneCMD ??= new RelayCommand(() =>
            {
                GAManager2.SendEvent("Cleaner", "DoneCMD", "Count", 1);
                System.Windows.Application.Current.MainWindow?.Close();
            });
        }

        #endregion
        #region Tasks
        /// <summary>
        /// The order matters. The selected total is counted first, because every progress update
        /// divides by it. Tree items are then deleted one at a time, and the selected big files
        /// last. A cancel ends the tree loop, and DeleteBigFile checks the token on its own.
        /// </summary>
        private async Task DoDeleteWork(CancellationToken token = default)
        {
            Status = ScanStatus.Cleanning;
            hadDeleteFileCount = 0;
            await GetAllSelectedFileCount();

            SendDeleteGAEvents();

            updateDeleteProcessCounter = 0;
            foreach (var item in SmartResults)
            {
                if (token.IsCancellationRequested)
                    break;
                await DeleteTreeItem(item, token);
            }
            var bigfiles = BigFiles.Where(p => p.IsSelected == true).ToList();
            await DeleteBigFile(bigfiles, token);

            Status = ScanStatus.Cleanned;
        }

        /// <summary>
        /// Kept as doubles so the progress division is floating-point. For example, 30 attempted
        /// out of 120 selected gives 25.
        /// </summary>
        double allSelectedFileCount = 0;
        double hadDeleteFileCount = 0;
        /// <summary>
        /// IsSelected is a nullable bool, so testing for "not false" also takes partially selected
        /// (null) roots. GetChildCount then counts only their selected leaves. Each selected big
        /// file adds one more.
        /// </summary>
        private async Task GetAllSelectedFileCount()
        {
            allSelectedFileCount = 0;
            foreach (var item in SmartResults)
            {
                if (item.IsSelected != false)
                {
                    allSelectedFileCount += await GetChildCount(item);
                }
            }
            allSelectedFileCount += BigFiles.Where(p => p.IsSelected == true).Count();
        }

        /// <summary>
        /// Sends delete reports for every selected junk subtree. Selected big files that opt in are
        /// grouped by Tag, and each group reports its scaled total size and its file count divided
        /// by ten, the same scaling the scan reports use.
        /// </summary>
        private void SendDeleteGAEvents()
        {
            foreach (var item in SmartResults)
            {
                if (item.IsSelected != false)
                {
                    SendJunkGAEvents(item, 1);
                }
            }

            var groupsByTag = BigFiles.Where(f => f.IsSelected == true && f.IsSendGA).GroupBy(p => p.Tag);
            foreach (var group in groupsByTag)
            {
                var totalSize = group.Select(f => f.TotalSize).Sum();
                var key = group.Key;
                GAManager2.SendEvent("LargeFilesDeleteSizeReport", key, (totalSize / 100 / 1024 / 1024).ToString());
                GAManager2.SendEvent("LargeFilesDeleteCountReport", key, (group.Count() / 10).ToString());
            }
        }

        /// <summary>
        /// Counts leaves the way DeleteTreeItem deletes them. A selected leaf counts its
        /// JunkFilePaths, unless its parent is a recycle-bin node or it has no paths, in which case
        /// it counts once. Unselected subtrees add nothing. A leaf must have a non-null Parent.
        /// </summary>
        private async Task<int> GetChildCount(JunkInfo info)
        {

            if (info.IsSelected == false)
                return 0;
            var childCount = 0;
            if (info.Children.Count != 0)
            {
                foreach (var item in info.Children)
                {
                    childCount += await GetChildCount(item);
                }
            }
            else
            {
                if (info.JunkFilePaths.Count > 0 && info.Parent.IsRecycleBin == false)
                {
                    childCount += info.JunkFilePaths.Count;
                }
                else
                {
                    childCount++;
                }
            }
            return childCount;
        }
        long updateDeleteProcessCounter = 0;
        private long max;
        /// <summary>
        /// Walks the tree depth-first. It recurses into selected or partly selected inner nodes and
        /// deletes leaves. Under a recycle-bin parent, each leaf's FullName is deleted as one
        /// entry; otherwise, every path in the leaf's JunkFilePaths is deleted. The same rule
        /// decides the counts in GetChildCount, so progress stays in step.
        /// </summary>
        private async Task DeleteTreeItem(JunkInfo item, CancellationToken token)
        {
            // A node whose selection is null and that has no children has nothing beneath it to
            // delete.
            if (item.IsSelected == null && item.Children.Count == 0)
            {
                return;
            }
            foreach (var junk in item.Children)
            {
                if (token.IsCancellationRequested)
                    return;
                if (junk.IsSelected != false)
                {
                    if (junk.Children.Count == 0)
                    {
                        if (item.IsRecycleBin)
                        {
                            // Incremented before the existence check, so paths that are already
                            // gone still advance progress toward the precomputed total.
                            this.hadDeleteFileCount+=1;
                            var path = junk.FullName;
                            if (File.Exists(path) || Directory.Exists(path))
                            {
                                // The size is read before deleting, because the path can't be
                                // measured once it's gone. A directory's size comes from
                                // UtilsManager.GetDirSizeByPath.
                                long lenth = 0;
                                if (File.Exists(path))
                                    lenth = new FileInfo(path).Length;
                                else if (Directory.Exists(path))
                                    lenth = UtilsManager.GetDirSizeByPath(path);
                                var isSucc = false;
                                try
                                {
                                    if (item.IsRecycleBin)
                                    {
                                        isSucc = await APIHelper.DeleteFile(path);
                                    }
                                    else
                                    {
                                        isSucc = await APIHelper.DeleteFile(path);
                                    }
                                }
                                catch
                                {
                                    // A delete that throws skips this entry's view update, but the
                                    // entry has already been counted as attempted.
                                    continue;
                                }
                                if (isSucc)
                                {
                                    // Posted at Background priority. Awaiting the dispatcher
                                    // operation holds the loop until the path, size and progress
                                    // have been applied.
                                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        ScanningPath = @path;
                                        if (updateDeleteProcessCounter % 5 == 0 &&token.IsCancellationRequested==false)
                                        {
                                            TotalSize += lenth;
                                        }
                                        CleanProgress = (hadDeleteFileCount / allSelectedFileCount) * 100;
                                    }), DispatcherPriority.Background);
                                }
                            }
                        }
                        else
                        {
                            // Each path here is a top-level file or folder produced by GetTopPath
                            // during the scan, so a folder entry is deleted whole.
                            foreach (var path in junk.JunkFilePaths)
                            {
                                // Counted before the cancellation check, so the path seen at the
                                // moment of a cancel is still included in hadDeleteFileCount.
                                this.hadDeleteFileCount+=1;
                                if (token.IsCancellationRequested)
                                    return;
                                if (File.Exists(path) || Directory.Exists(path))
                                {
                                    long lenth = 0;
                                    if (File.Exists(path))
                                        lenth = new FileInfo(path).Length;
                                    else if (Directory.Exists(path))
                                        lenth = UtilsManager.GetDirSizeByPath(path);

                                    var isSucc = false;
                                    try
                                    {
                                        if (item.IsRecycleBin)
                                        {
                                            isSucc = await APIHelper.DeleteFile(path);
                                        }
                                        else
                                        {
                                            isSucc = await APIHelper.DeleteFile(path);
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }

                                    if (isSucc)
                                    {
                                        await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            ScanningPath = @path;
                                            if (updateDeleteProcessCounter % 5 == 0 &&token.IsCancellationRequested==false)
                                            {
                                                TotalSize += lenth;
                                            }
                                            CleanProgress = (hadDeleteFileCount / allSelectedFileCount) * 100;
                                        }), DispatcherPriority.Background);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        await DeleteTreeItem(junk, token);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the whole loop on the thread pool. A file that no longer exists is still counted as
        /// attempted but isn't deleted, and an exception ends only its own iteration. A successful
        /// delete posts two dispatcher updates: path and freed size at Background priority, then
        /// progress at the default priority. Both skip their work once the token is cancelled.
        /// </summary>
        private async Task DeleteBigFile(List<JunkInfo> junkInfos, CancellationToken token)
        {
            await Task.Run(async () =>
            {
                updateDeleteProcessCounter = 0;
                var totalCount = junkInfos.Count;
                double hadDoCount = 0;
                foreach (var junk in junkInfos)
                {
                    if (token.IsCancellationRequested)
                        break;

                   
                    this.hadDeleteFileCount+=1;
                    try
                    {
                        if (File.Exists(junk.FullName))
                        {
                            var fileSize = 0l;
                            // Prefers the size recorded during the scan, and reads the file's
                            // length only when the path isn't in the map.
                            if (junkSizeMap.Keys.Contains(junk.FullName))
                                fileSize = junkSizeMap[junk.FullName];
                            else
                                fileSize = new FileInfo(junk.FullName).Length;

                            var res = false;
                            if (junk.IsRecycleBin)
                                res = await APIHelper.DeleteFile(junk.FullName);
                            else
                                res = await APIHelper.DeleteFile(junk.FullName);
                            hadDoCount++;
                            if (res == true)
                            {
                                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (token.IsCancellationRequested==false)
                                    {
                                        ScanningPath = @junk.FullName;
                                        TotalSize += fileSize;
                                    }
                                }), DispatcherPriority.Background);
                                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (token.IsCancellationRequested == false)
                                        CleanProgress = (hadDeleteFileCount / allSelectedFileCount) * 100;
                                }));
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            });
        }

        /// <summary>
        /// The token must be non-null, because it is dereferenced without a check. The scan resets
        /// the counters and lists and rebuilds the task lists from JunkPathManager. It builds one
        /// junk tree per smart-scan task, then optionally gathers big files, then refreshes the
        /// reporter, closes any open message box and ends in Succ.
        /// </summary>
        private async Task DoScanWork(CancellationTokenSource token = null)
        {
            Status = ScanStatus.Scanning;
            TotalSize = 0;
            TotalCount = 0;
            SmartResults.Clear();
            BigFiles.Clear();
            junkSizeMap.Clear();
            JunkPathManager.Instance.ResetAndInitScanPaths();
            foreach (var para in JunkPathManager.Instance.SmartScanTaskParas)
            {
                if (token.IsCancellationRequested)
                    break;
                {
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        FirstlevelPath = para.DisplayName;
                    }), DispatcherPriority.Background);

                    // Builds and measures the whole subtree for this task on the caller's side.
                    // Only the insertion into SmartResults goes through the dispatcher.
                    var junkinfo = await this.GetJunkInfo(para, token);
                    if (junkinfo != null)
                    {
                        
                        // Type 0 selects the scan report names in SendJunkGAEvents.
                        this.SendJunkGAEvents(junkinfo, 0);

                        await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // A stopped or replaced scan adds nothing, so its node can't land in
                            // the results a rescan has cleared.
                            if (token.IsCancellationRequested)
                                return;
                            junkinfo.IsDefaultPath = true;
                            // List.Insert throws when DisplayIndex exceeds the current count, so
                            // tasks with an index have to arrive in an order that keeps each index
                            // reachable.
                            if (para.DisplayIndex != -1)
                                SmartResults.Insert(para.DisplayIndex, junkinfo);
                            else
                                SmartResults.Add(junkinfo);
                        }), DispatcherPriority.Background);
                    }
                }
            }
            if (NeesToScanBigFiles)
            {
                // Drops the matches of the previous scan, because this list persists across scans.
                bigFilepath.Clear();
                foreach (var para in JunkPathManager.Instance.BigFilesTaskParas)
                {
                    if (token.IsCancellationRequested)
                        break;
                    var junk = new JunkInfo() { Name = para.DisplayName, IsSelected = false };
                    {
                        await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            FirstlevelPath = para.DisplayName;
                        }), DispatcherPriority.Background);
                    }

                    foreach (var child in para.Children)
                    {
                        if (token.IsCancellationRequested)
                            break;
                        // Each child folder is listed on the thread pool, but every task is
                        // awaited before the next one starts. The shared list and accumulator are
                        // therefore touched by one task at a time.
                        await Task.Run(() =>
                        {
                            long totalSize = 0;
                            var files = GetAllDirFiles(child.Path, ref totalSize, token);
                            if (files != null && files.Count > 0)
                            {
                                bigFilepath.Add(((child.IsSendGA, child.Tag), files));
                                if (child.IsSendGA && string.IsNullOrEmpty(child.Tag) == false)
                                {
                                    // The size report is integer division into 100-MiB units, and
                                    // the count report is in tens. For example, 350 MiB gives
                                    // 367001600 / 100 = 3670016, then / 1024 = 3584, then / 1024 =
                                    // 3. Twenty-seven files report as 2.
                                    GAManager2.SendEvent("LargeFilesScanSizeReport", child.Tag, (totalSize / 100 / 1024 / 1024).ToString());
                                    GAManager2.SendEvent("LargeFilesScanCountReport", child.Tag, (files.Count / 10).ToString());
                                }
                            }
                        });
                    }
                }
                // Synchronous Invoke, so BigFiles is complete before the reporter refresh is
                // posted. Each path is checked again for existence and its length read again. A
                // file that vanished or can't be read is skipped silently.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (var val in bigFilepath)
                    {

                        bool IsSendGA = val.Item1.Item1;
                        string tag = val.Item1.Item2;
                        foreach (var path in val.Item2)
                        {
                            try
                            {
                                if (File.Exists(path))
                                {
                                    var info = new JunkInfo()
                                    {
                                        FullName = path,
                                        IsRealPath = true,
                                        IsSelected = false,
                                        IsRecycleBin = true,
                                        TotalSize = new FileInfo(path).Length,
                                        Tag = tag,
                                        IsSendGA = IsSendGA,
                                    };
                                    BigFiles.Add(info);
                                }
                            }
                            catch
                            {

                            }
                        }
                    }
                }));

            }
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {

                    // Refreshes the report view after both lists are built. Any failure there is
                    // swallowed so the scan can still finish.
                    Ioc.Default.GetRequiredService<ReporterViewModel>().UpdateScanResultResource();
                }
                catch (Exception)
                {
                }
            }), DispatcherPriority.Background);
            Status = ScanStatus.Generating;

            try
            {
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Closes any open ModernMessageMessageBox, for example StopCMD's confirmation
                    // if the scan ends while it is showing.
                    var win = Application.Current.Windows.OfType<Views.ModernMessageMessageBox>().FirstOrDefault();
                    win?.Close();
                }));
            }
            catch
            {

            }
            Status = ScanStatus.Succ;
        }

        /// <summary>
        /// Type 0 sends scan reports and type 1 sends delete reports. For deletes, a node
        /// explicitly marked unselected skips its whole subtree. Every tagged node that opts in
        /// reports separately, so nested tagged nodes each send their own event.
        /// </summary>
        private void SendJunkGAEvents(JunkInfo junkInfo, int type)
        {
            if (junkInfo == null) return;
            if (type == 1)
            {
                if (junkInfo.IsSelected == false)
                    return;
            }
            if (junkInfo.IsSendGA && string.IsNullOrEmpty(junkInfo.Tag) == false)
            {
                GAManager2.SendEvent(type == 0 ? "JunkFilesScanSizeReport" : "JunkFilesDeleteSizeReport", junkInfo.Tag, (junkInfo.TotalSize / 100 / 1024 / 1024).ToString());
            }
            if (junkInfo.Children != null && junkInfo.Children.Count > 0)
            {
                foreach (var item in junkInfo.Children)
                {
                    SendJunkGAEvents(item, type);
                }
            }
        }

        /// <summary>
        /// Lists every file below path in one call. It keeps the Name of each FileItem whose size
        /// exceeds LimitSize and that isn't hidden, and adds their sizes to totalSize. Access being
        /// denied anywhere in the tree switches to GetTopDirFiles, which goes level by level so
        /// that only the unreadable folders are lost. Any other exception returns an empty list.
        /// </summary>
        private List<string> GetAllDirFiles(string path, ref long totalSize, CancellationTokenSource token)
        {
            var lst = new List<string>();
            try
            {

                var files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
                // Cancellation is seen only after the full recursive listing has returned.
                if (token.IsCancellationRequested)
                    return lst;

                var fileitems = files.Select(file => FileItem.GetFileItem(file)).Where(f => f != null && f.Size > BigFileSettingViewModel.LimitSize && !f.Attributes.HasFlag(FileAttributes.Hidden));
                var filelst = fileitems.Select(p => p.Name).ToList();
                totalSize += fileitems.Sum(p => p.Size);
                lst.AddRange(filelst);
            }
            catch (UnauthorizedAccessException)
            {
                var total = 0l;
                lst = GetTopDirFiles(path, ref total, token);
                totalSize += total;
            }
            catch (Exception ex)
            {
            }
            return lst;
        }

        /// <summary>
        /// Collects this level's qualifying files, then hands each subfolder back to
        /// GetAllDirFiles. This mutual recursion returns to level-by-level walking only along
        /// branches that deny access. Entries gathered before an exception are kept.
        /// </summary>
        private List<string> GetTopDirFiles(string path, ref long totalSize, CancellationTokenSource token)
        {
            var lst = new List<string>();
            try
            {

                var topFileItems = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly)
                    .Select(file => FileItem.GetFileItem(file))
                    .Where(f => f != null && f.Size > BigFileSettingViewModel.LimitSize && !f.Attributes.HasFlag(FileAttributes.Hidden));
                var fileItemList = topFileItems.Select(p => p.Name).ToList();
                totalSize += topFileItems.Sum(p => p.Size);
                lst.AddRange(fileItemList);

                var subDirectries = Directory.GetDirectories(path);
                foreach (var childDir in subDirectries)
                {
                    if (token.IsCancellationRequested)
                        break;
                    var total = 0l;
                    var tmp = GetAllDirFiles(childDir, ref total, token);
                    totalSize += total;
                    lst.AddRange(tmp);
                }
            }
            catch (Exception ex)
            {
            }
            return lst;
        }
        /// <summary>
        /// Measures one scan path for GetChildren. A file path returns itself and its length. A
        /// folder is listed recursively, and each file that isn't hidden adds its size both to the
        /// live TotalSize and to the returned total. Hidden files stay in the path list but add no
        /// size. The paths are collapsed to the folder's direct entries, so they can later be
        /// deleted whole.
        /// </summary>
        private (long size, List<string> filePaths) GetAllFileSize(string path, CancellationTokenSource token)
        {
            long totalSize = 0;
            long updateScanningPath = 0;
            List<string> lst = new List<string>();
            if (token.IsCancellationRequested)
                return (totalSize, lst);

            try
            {
                if (File.Exists(path))
                {
                    lst.Add(path);
                    var lenth = new FileInfo(path).Length;
                    TotalSize += lenth;
                    return (lenth, lst);
                }
                var files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
                var fileitems = files.Select(file =>
                {
                    var fileItem = FileItem.GetFileItem(file);
                    // The counter starts at 0, so the display updates on the 1st, 101st, 201st
                    // file and so on. These side effects run once, during ToList.
                    if (updateScanningPath % 100 == 0)
                        ScanningPath = @file;
                    if (fileItem != null && fileItem.Attributes.HasFlag(FileAttributes.Hidden) == false)
                    {
                        TotalSize += fileItem.Size;
                        totalSize += fileItem.Size;
                    }
                    updateScanningPath++;
                    return fileItem;
                }).Where(f => f != null).ToList();
                // For example, for path C:\T with files C:\T\a.log and C:\T\sub\b.log, the set is
                // {C:\T\a.log, C:\T\sub\}. The HashSet merges the many files that share a
                // subfolder.
                var filelst = new HashSet<string>(fileitems.Select(p => GetTopPath(path, p.Name)));
                lst = new List<string>(filelst);
            }
            catch (UnauthorizedAccessException)
            {
                // Access denial falls back to a per-level walk that appends into the same list.
                totalSize += GetTopDirSize(path, lst, token);
            }
            catch (Exception ex)
            {
            }
            return (totalSize, lst);
        }

        /// <summary>
        /// The per-level fallback for GetAllFileSize. It adds this level's files to filesLst and to
        /// both size totals, then recurses into every subfolder. Because only top-level files are
        /// listed at each level, GetTopPath returns each file's own path, so the fallback records
        /// individual files instead of folders.
        /// </summary>
        private long GetTopDirSize(string path, List<string> filesLst, CancellationTokenSource token)
        {
            long totoalSize = 0;
            long updateScanningPath = 0;
            if (token.IsCancellationRequested)
                return totoalSize;

            if (File.Exists(path))
            {
                filesLst.Add(path);
                var lenth = new FileInfo(path).Length;
                TotalSize += lenth;
                return lenth;
            }
            try
            {
                var fileitems = Directory.GetFiles(path, "*.*", SearchOption.TopDirectoryOnly).Select(file =>
                {
                    var fileItem = FileItem.GetFileItem(file);
                    if (updateScanningPath % 100 == 0)
                        ScanningPath = @file;
                    if (fileItem != null && fileItem.Attributes.HasFlag(FileAttributes.Hidden) == false)
                    {
                        TotalSize += fileItem.Size;

                        totoalSize += fileItem.Size;
                    }
                    updateScanningPath++;
                    return fileItem;
                }).Where(f => f != null).ToList();
                var filelst = new HashSet<string>(fileitems.Select(p => GetTopPath(path, p.Name)));
                var lst = new List<string>(filelst);
                filesLst.AddRange(lst);
                var subDirectries = Directory.GetDirectories(path);
                foreach (var childDir in subDirectries)
                {
                    if (token.IsCancellationRequested)
                        break;
                    var size = GetTopDirSize(childDir, filesLst, token);
                    totoalSize += size;
                }
            }
            catch (Exception ex)
            {
            }
            return totoalSize;
        }

        /// <summary>
        /// Maps a file to the direct child of parent that contains it. For parent C:\T and child
        /// C:\T\sub\x\b.log, the prefix is removed to leave sub\x\b.log. The first backslash sits
        /// at index 3, giving C:\T\sub\. A file directly in the parent maps to itself. Any
        /// exception, such as a null child, yields an empty string.
        /// </summary>
        private string GetTopPath(string parent, string child)
        {
            var topPath = parent + "\\";
            try
            {
                var allPath = child.Replace(topPath, string.Empty);
                var tmp = allPath.IndexOf("\\");
                topPath += tmp == -1 ? allPath : allPath.Substring(0, tmp + 1);
            }
            catch
            {
                topPath = string.Empty;
            }
            return topPath;
        }

        /// <summary>
        /// Creates the root node from the task, fills its children recursively, then lets
        /// UpdateTotalSize aggregate them. The returned root is never null, even when no child
        /// survived.
        /// </summary>
        private async Task<JunkInfo> GetJunkInfo(ScanTaskPara para, CancellationTokenSource token)
        {
            JunkInfo junk;
            junk = GetJunkFromPara(para);
            junk.Children = await GetChildren(junk, para, token);
            junk.UpdateTotalSize();
            return junk;
        }

        /// <summary>
        /// Each child node takes its parent's selection, overriding the task's own. Path children
        /// are measured on the thread pool, and their sizes are recorded in junkSizeMap, where a
        /// repeated path overwrites the earlier value. A path child is kept only if it found bytes
        /// or paths. Group children without a path recurse and are kept only when one of their
        /// children survived.
        /// </summary>
        private async Task<List<JunkInfo>> GetChildren(JunkInfo parent, ScanTaskPara para, CancellationTokenSource token)
        {
            List<JunkInfo> lst = new List<JunkInfo>();
            int updateTimes = 0;

            foreach (var obj in para.Children)
            {
                JunkInfo junk;
                junk = GetJunkFromPara(obj);
                if (parent != null)
                    junk.IsSelected = parent.IsSelected;

                updateTimes++;
                if (string.IsNullOrWhiteSpace(obj.Path) == false)
                {
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ScanningPath = obj.Path;
                    }), DispatcherPriority.Background);

                    await Task.Run(async () =>
                    {
                        var res = GetAllFileSize(obj.Path, token);
                        var fileSize = res.size;
                        var files = res.filePaths;

                        // Equivalent to assigning through the indexer, which adds or overwrites.
                        if (junkSizeMap.Keys.Contains(obj.Path) == false)
                            junkSizeMap.Add(obj.Path, fileSize);
                        else
                            junkSizeMap[obj.Path] = fileSize;

                        if (fileSize != 0 || files.Count != 0)
                        {
                            junk.TotalSize = fileSize;
                            junk.JunkFilePaths = files;
                            junk.IsRealPath = true;
                        }
                    });
                    // Relies on JunkInfo starting with a non-null JunkFilePaths when the measuring
                    // step leaves the list untouched.
                    if (junk.TotalSize != 0 || junk.JunkFilePaths.Count != 0)
                    {
                        lst.Add(junk);
                    }
                }
                else
                {
                    if (obj.Children.Count != 0)
                    {
                        junk.Children = await GetChildren(junk, obj, token);
                        junk.UpdateTotalSize();
                    }
                    // Likewise relies on a non-null default Children for groups whose task has no
                    // children.
                    if (junk.Children.Count != 0)
                    {
                        lst.Add(junk);
                    }
                }
            }
            return lst;
        }
        #endregion
        #region helper
        private JunkInfo GetJunkFromPara(ScanTaskPara para)
        {
            // Copies the task's settings onto a new node. FullName takes the task path, which is
            // empty for group tasks.
            var junk = new JunkInfo()
            {
                IsSendGA = para.IsSendGA,
                Tag = para.Tag,
                IsSelected = para.IsSelected,
                IsRecycleBin = para.IsRecycleBin,
                FullName = para.Path,
                DafaultDisplayName = para.DisplayName,
            };
            // The icon is copied only when the task has one, so otherwise JunkInfo's own default
            // stays in place.
            if (para.Icon != null)
            {
                junk.Icon = para.Icon;
            }
            return junk;
        }
        #endregion
    }
}
