/*
 * Builds the folder trees that the cleaner offers to scan: a list of junk categories for the smart
 * clean and a single root of user folders for the large-file search. ResetAndInitScanPaths clears
 * both lists and then runs the Init methods in a fixed order, so the category order in
 * SmartScanTaskParas follows that call order. Each cache Init method creates a parent
 * ScanTaskPara, adds a child for every candidate directory that exists on disk, and appends the
 * parent only when it gained at least one child. Each Init method catches any exception and
 * returns false, which drops that category while the others still run.
 */
using Cleaner.Models;
using Cleaner.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;


namespace Cleaner.Utils
{
    /// <summary>
    /// 垃圾路径管理类
    /// </summary>
    public class JunkPathManager
    {
        /// <summary>
        /// 全局唯一对象
        /// </summary>
        private static JunkPathManager _instance = null;
        /// <summary>
        /// Created on the first read and reused afterwards; the constructor is private, so this
        /// property is the only way to reach the two lists.
        /// </summary>
        public static JunkPathManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new JunkPathManager();
                }
                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }


        /// <summary>
        /// Both base folders are resolved once, when the single instance is constructed, and are
        /// reused by every later ResetAndInitScanPaths call; the Init methods test them for empty
        /// before combining paths.
        /// </summary>
        string appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        /// <summary>
        /// 智能清理路径
        /// </summary>
        public List<ScanTaskPara> SmartScanTaskParas = new List<ScanTaskPara>();

        /// <summary>
        /// 大文件路径
        /// </summary>
        public List<ScanTaskPara> BigFilesTaskParas = new List<ScanTaskPara>();


        private JunkPathManager()
        {

        }


        /// <summary>
        /// 重新初始化路径
        /// </summary>
        public void ResetAndInitScanPaths()
        {
            // Clearing first keeps a repeated call from appending a second copy of every category
            // to the lists.
            ResetScanPaths();

            InitializeDefaultPath();
        }

        /// <summary>
        /// 重新设置路径
        /// </summary>
        private void ResetScanPaths()
        {
            SmartScanTaskParas.Clear();
            BigFilesTaskParas.Clear();
        }

        private void InitializeDefaultPath()
        {
            // The order of calls is the order of categories in SmartScanTaskParas: application,
            // system, mail, browser, Office, then downloads. The bool results are ignored, so a
            // category that fails does not stop the ones after it.
            InitApplicationCache();
            InitSystemCache();
            InitMailCache();
            InitBrowserCache();
            InitOfficeCache();
            InitDownLoadCache();
            InitBigFilesCache();
        }









        /// <summary>
        /// 系统缓存
        /// </summary>
        private bool InitSystemCache()
        {
            try
            {
                // Unlike the other categories, this parent has DisplayIndex 0 and no Tag; each
                // child carries its own Tag and IsSendGA flag instead.
                ScanTaskPara smartTaskPara = new ScanTaskPara() { DisplayIndex = 0, Icon = UtilsManager.GetBitmapImage("SystemCatch.png"), DisplayName = Resources.JunkTypeSystemCache };
                if (!string.IsNullOrEmpty(appData))
                {
                    // There can be up to four children: Temp and CrashDumps under local app data,
                    // then Temp and Logs under the Windows folder. Each one is added only if the
                    // directory exists.
                    string tempPath = Path.Combine(appData, "Temp");
                    if (Directory.Exists(tempPath))
                    {
                        smartTaskPara.Children.Add(new ScanTaskPara() { Path = tempPath, DisplayName = Resources.JunkTypeSystemApplicationTempFile, Tag = "AppDataTemp", IsSendGA = true });
                    }
                    tempPath = Path.Combine(appData, "CrashDumps");
                    if (Directory.Exists(tempPath))
                    {
                        smartTaskPara.Children.Add(new ScanTaskPara() { Path = tempPath, DisplayName = Resources.JunkTypeSystemApplicationLog, Tag = "AppDataCrashDumps", IsSendGA = true });
                    }
                }
                if (!string.IsNullOrEmpty(windows))
                {
                    string tempPath = Path.Combine(windows, "Temp");
                    if (Directory.Exists(tempPath))
                    {
                        smartTaskPara.Children.Add(new ScanTaskPara() { Path = tempPath, DisplayName = Resources.JunkTypeSystemTempFile, Tag = "WindowsTemp", IsSendGA = true });
                    }
                    tempPath = Path.Combine(windows, "Logs");
                    if (Directory.Exists(tempPath))
                    {
                        smartTaskPara.Children.Add(new ScanTaskPara() { Path = tempPath, DisplayName = Resources.JunkTypeSystemWindowLog, Tag = "WindowsLogs", IsSendGA = true });
                    }
                }
                // An empty parent is left out, so a machine with none of the four folders shows no
                // system cache entry.
                if (smartTaskPara.Children.Count > 0)
                {
                    SmartScanTaskParas.Add(smartTaskPara);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        private bool InitApplicationCache()
        {
            try
            {
                ScanTaskPara smartTaskPara = new ScanTaskPara() { Icon = UtilsManager.GetBitmapImage("ApplicationCatch.png"), DisplayName = Resources.JunkTypeApplicationCache, Tag = "ApplicationCache", IsSendGA = true };
                if (!string.IsNullOrEmpty(appData))
                {
                    string packages = Path.Combine(appData, "Packages");
                    if (Directory.Exists(packages))
                    {
                        // Each package folder contributes its AC\Temp subfolder when present. For
                        // example, two packages that have that folder give two children, and both
                        // use the same application cache display name.
                        string[] dirs = Directory.GetDirectories(packages);
                        foreach (string path in dirs)
                        {
                            if (Directory.Exists(path))
                            {
                                string tempPath = Path.Combine(path, @"AC\Temp");
                                if (Directory.Exists(tempPath))
                                {
                                    smartTaskPara.Children.Add(new ScanTaskPara() { Path = tempPath, DisplayName = Resources.JunkTypeApplicationCache });
                                }
                            }
                        }
                    }
                    if (smartTaskPara.Children.Count > 0)
                    {
                        SmartScanTaskParas.Add(smartTaskPara);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        private bool InitMailCache()
        {
            try
            {
                ScanTaskPara smartTaskPara = new ScanTaskPara() { Icon = UtilsManager.GetBitmapImage("MailCatch.png"), DisplayName = Resources.JunkTypeMailCache, Tag = "MailCache", IsSendGA = true };
                if (!string.IsNullOrEmpty(appData))
                {
                    string packages = Path.Combine(appData, "Packages");
                    if (Directory.Exists(packages))
                    {
                        String[] dirs = Directory.GetDirectories(packages);

                        // Picks the first package folder whose last path segment contains this
                        // text, and the match is case-sensitive. When nothing matches, the
                        // category stays empty and is not added.
                        var windowscommunicationsapps = dirs.Where(a => { return a.Split('\\').Last().Contains("microsoft.windowscommunicationsapps"); }).FirstOrDefault();
                        if (windowscommunicationsapps != null)
                        {
                            string tempPath = Path.Combine(windowscommunicationsapps, @"TempState");
                            if (Directory.Exists(tempPath))
                            {
                                smartTaskPara.Children.Add(new ScanTaskPara() { Path = tempPath, DisplayName = Resources.JunkTypeMailCache });
                            }
                        }
                    }
                    if (smartTaskPara.Children.Count > 0)
                    {
                        SmartScanTaskParas.Add(smartTaskPara);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }


        private bool InitOfficeCache()
        {
            try
            {
                ScanTaskPara smartTaskPara = new ScanTaskPara() { Icon = UtilsManager.GetBitmapImage("OfficeCatch.png"), DisplayName = Resources.JunkTypeOfficeCache, Tag = "OfficeCache", IsSendGA = true };
                if (!string.IsNullOrEmpty(appData))
                {
                    // Each direct subfolder of Microsoft\Office under local app data is checked
                    // for a WebServiceCache folder, and every hit becomes one child.
                    string packages = Path.Combine(appData, @"Microsoft\Office");
                    if (Directory.Exists(packages))
                    {
                        string[] dirs = Directory.GetDirectories(packages);
                        foreach (var item in dirs)
                        {
                            if (Directory.Exists(item))
                            {
                                string tempPath = Path.Combine(item, "WebServiceCache");
                                if (Directory.Exists(tempPath))
                                {
                                    smartTaskPara.Children.Add(new ScanTaskPara() { Path = tempPath, DisplayName = Resources.JunkTypeOfficeWebServiceCache });
                                }
                            }
                        }

                    }
                    if (smartTaskPara.Children.Count > 0)
                    {
                        SmartScanTaskParas.Add(smartTaskPara);
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        private bool InitBrowserCache()
        {
            try
            {
                // Without local app data there is nothing to combine, so no browser category is
                // added and the method reports false.
                if (string.IsNullOrEmpty(appData)) { return false; }
                // Builds a two-level tree: the root category, one node per browser that had at
                // least one cache folder, and one leaf per cache folder. The root has no Tag; the
                // browser nodes carry the tags.
                ScanTaskPara rootTask = new ScanTaskPara() { Icon = UtilsManager.GetBitmapImage("BrowserCache.png"), DisplayName = Resources.JunkTypeBrowserCache };

                ScanTaskPara fireFox = new ScanTaskPara() { Icon = UtilsManager.GetBitmapImage("h.png"), DisplayName = Resources.JunkTypeBrowserFirefoxCache, Tag = "FirefoxCache", IsSendGA = true };
                string firefoxProfilesPath = Path.Combine(appData, @"Mozilla\Firefox\Profiles");
                if (Directory.Exists(firefoxProfilesPath))
                {
                    string[] dirs = Directory.GetDirectories(firefoxProfilesPath);
                    foreach (var path in dirs)
                    {
                        // GetDirectories returns full paths, and Path.Combine restarts at a rooted
                        // segment, so this resolves to the profile folder plus cache2, for example
                        // ...\Profiles\abc.default\cache2.
                        string firefoxCachePath = Path.Combine(appData, @"Mozilla\Firefox\Profiles", path, "cache2");
                        if (Directory.Exists(firefoxCachePath))
                        {
                            fireFox.Children.Add(new ScanTaskPara() { Path = firefoxCachePath, DisplayName = Resources.JunkTypeGeneralCache });
                        }
                    }

                    if (fireFox.Children.Count > 0) rootTask.Children.Add(fireFox);
                }

                ScanTaskPara chrome = new ScanTaskPara() { Icon = UtilsManager.GetBitmapImage("c.png"), DisplayName = Resources.JunkTypeBrowserChromeCache, Tag = "ChromeCache", IsSendGA = true };
                string chromeUserDataPath = Path.Combine(appData, @"Google\Chrome\User Data");
                if (Directory.Exists(chromeUserDataPath))
                {
                    string[] dirs = Directory.GetDirectories(chromeUserDataPath);
                    foreach (var path in dirs)
                    {
                        // Each direct subfolder of User Data can add two leaves, Service
                        // Worker\CacheStorage and Cache\Cache_Data. Subfolders without them add
                        // nothing. The same rooted-path rule as for Firefox applies, so the
                        // leading segments are discarded.
                        string chromeCachePath = Path.Combine(appData, @"Google\Chrome\User Data", path, @"Service Worker\CacheStorage");
                        if (Directory.Exists(chromeCachePath))
                        {
                            chrome.Children.Add(new ScanTaskPara() { Path = chromeCachePath, DisplayName = Resources.JunkTypeGeneralCache });
                        }
                        chromeCachePath = Path.Combine(appData, @"Google\Chrome\User Data", path, @"Cache\Cache_Data");
                        if (Directory.Exists(chromeCachePath))
                        {
                            chrome.Children.Add(new ScanTaskPara() { Path = chromeCachePath, DisplayName = Resources.JunkTypeGeneralCache });
                        }
                    }
                    if (chrome.Children.Count > 0) rootTask.Children.Add(chrome);
                }

                ScanTaskPara edge = new ScanTaskPara() { Icon = UtilsManager.GetBitmapImage("e.png"), DisplayName = Resources.JunkTypeBrowserEdgeCache, Tag = "EdgeCache", IsSendGA = true };
                string edgeUserDataPath = Path.Combine(appData, @"Microsoft\Edge\User Data");
                if (Directory.Exists(edgeUserDataPath))
                {
                    string[] dirs = Directory.GetDirectories(edgeUserDataPath);
                    foreach (var path in dirs)
                    {
                        // Edge uses the same User Data layout as Chrome, so the same two cache
                        // subfolders are probed per subfolder.
                        string edgeCachePath = Path.Combine(appData, @"Microsoft\Edge\User Data", path, @"Service Worker\CacheStorage");
                        if (Directory.Exists(edgeCachePath))
                        {
                            edge.Children.Add(new ScanTaskPara() { Path = edgeCachePath, DisplayName = Resources.JunkTypeGeneralCache });
                        }
                        edgeCachePath = Path.Combine(appData, @"Microsoft\Edge\User Data", path, @"Cache\Cache_Data");
                        if (Directory.Exists(edgeCachePath))
                        {
                            edge.Children.Add(new ScanTaskPara() { Path = edgeCachePath, DisplayName = Resources.JunkTypeGeneralCache });
                        }
                    }
                    if (edge.Children.Count > 0) rootTask.Children.Add(edge);
                }

                // The browser root is published only if at least one browser node was attached to
                // it.
                if (rootTask.Children.Count > 0) SmartScanTaskParas.Add(rootTask);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private bool InitDownLoadCache()
        {
            try
            {
                // The Downloads known folder is resolved through the shell rather than built from
                // a fixed path. If it is empty or missing, the method ends with false and no
                // category.
                string downLoadPath = Microsoft.WindowsAPICodePack.Shell.KnownFolders.Downloads.Path;
                if (string.IsNullOrEmpty(downLoadPath) || !Directory.Exists(downLoadPath)) { return false; }
                // This category starts unselected and is flagged IsRecycleBin. Unlike the cache
                // categories, its own Path is the scanned folder itself.
                ScanTaskPara downLoadTaskpara = new ScanTaskPara() { Icon = UtilsManager.GetBitmapImage("Download.png"), Path = downLoadPath, IsSelected = false, IsRecycleBin = true, DisplayName = Resources.JunkTypeDownloads, Tag = "Downloads", IsSendGA = true };
                // Every top-level file and then every top-level subfolder becomes a child, files
                // first, and the contents of subfolders are not listed. Children copy the parent's
                // unselected state, so downloads stay unselected by default.
                string[] dirs = Directory.GetFiles(downLoadPath);
                foreach (var path in dirs)
                {
                    downLoadTaskpara.Children.Add(new ScanTaskPara() { Path = path, IsSelected = downLoadTaskpara.IsSelected });
                }
                dirs = Directory.GetDirectories(downLoadPath);
                foreach (var path in dirs)
                {
                    downLoadTaskpara.Children.Add(new ScanTaskPara() { Path = path, IsSelected = downLoadTaskpara.IsSelected });
                }

                // An empty Downloads folder produces no category.
                if (downLoadTaskpara.Children.Count > 0)
                {
                    SmartScanTaskParas.Add(downLoadTaskpara);
                }

            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 大文件
        /// </summary>
        private bool InitBigFilesCache()
        {
            try
            {
                // Builds one root with a child for each of Downloads, Videos, Documents and
                // Pictures that exists; only Pictures is explicitly set unselected.
                ScanTaskPara bigFileRootTaskpara = new ScanTaskPara();
                bigFileRootTaskpara.DisplayName = Resources.JunkTypeLargeFiles;
                string downLoadPath = Microsoft.WindowsAPICodePack.Shell.KnownFolders.Downloads.Path;
                // Directory.Exists returns false for a null or empty path, so an unresolved known
                // folder is simply skipped.
                if (Directory.Exists(downLoadPath))
                {
                    bigFileRootTaskpara.Children.Add(new ScanTaskPara() { Path = downLoadPath, Tag = "Downloads", IsSendGA = true });
                }
                downLoadPath = Microsoft.WindowsAPICodePack.Shell.KnownFolders.Videos.Path;
                if (Directory.Exists(downLoadPath))
                {
                    bigFileRootTaskpara.Children.Add(new ScanTaskPara() { Path = downLoadPath, Tag = "Videos", IsSendGA = true });
                }
                downLoadPath = Microsoft.WindowsAPICodePack.Shell.KnownFolders.Documents.Path;
                if (Directory.Exists(downLoadPath))
                {
                    bigFileRootTaskpara.Children.Add(new ScanTaskPara() { Path = downLoadPath, Tag = "Documents", IsSendGA = true });
                }
                downLoadPath = Microsoft.WindowsAPICodePack.Shell.KnownFolders.Pictures.Path;
                if (Directory.Exists(downLoadPath))
                {
                    bigFileRootTaskpara.Children.Add(new ScanTaskPara() { IsSelected = false, Path = downLoadPath, Tag = "Pictures", IsSendGA = true });
                }
                // Added even with no children, so after a run without exceptions BigFilesTaskParas
                // holds exactly one root.
                BigFilesTaskParas.Add(bigFileRootTaskpara);

            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
