/*
 * Static helpers shared across the app: product and version strings, culture names, a user
 * identifier cached in local settings, a machine identifier from the registry, a Store rating
 * request, config file paths, rotating temporary folders for copied HTML files, a multi-file
 * picker, byte-size formatting, and shell launching. GetMachineId falls back to GetUUID.
 * getTempAdFile relies on getAdTempFolder to pick an unused slot path, which it then creates.
 * getTempAdFile, OpenFileInExplore and OpenFile swallow exceptions and return an empty string or
 * nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows; 
using Windows.Storage;
using System.Net.Http;
using Windows.UI.Popups;
using Windows.ApplicationModel;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows.Media.Animation;
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Windows.Storage.Streams;
using Windows.Devices.Enumeration;
using Windows.Services.Store;
using Microsoft.Win32;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.WindowsAPICodePack.Shell;
using Windows.System;
using RaldaLor.Utils;
using GoogleAnalyticsTracker.Simple;

namespace RaldaLor
{
    class UtilManager
    {
        //获取应用程序名字
        public static string GetProductName()
        {
            return RaldaLor.Properties.Resources.ZipAppDisplayName;
        }
        public static string GetAssemblyName()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
        }

        public static string GetProductID()
        {
            string strProID = "YOUR_STORE_PRODUCT_ID";
            return strProID;
        }

        //获取应用程序版本
        public static string GetAppVersion()
        {
            PackageVersion vsn = Windows.ApplicationModel.Package.Current.Id.Version;
            return string.Format("{0}.{1}.{2}", vsn.Major, vsn.Minor, vsn.Build);
        }

        //获取应用程序构建号
        public static string GetAppBuildNumber()
        {
            Version vsn = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}", vsn.Revision);
        }

        public static string GetRegion()
        {
            return System.Threading.Thread.CurrentThread.CurrentCulture.Name;
        }

        public static string GetLang()
        {
            return System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
        }

        public static string GetUUID()
        {
            // The first call stores an identifier in LocalSettings under "UUID". Later calls
            // return that stored value without consulting ConfigManager again.
            var localSettings = ApplicationData.Current.LocalSettings;
            string settingConst = "UUID";
            if(localSettings.Values.ContainsKey(settingConst) == false)
            {
                string strInfo = ConfigManager.GetUserUUID();
                // An empty id from ConfigManager triggers generation and a second read, and
                // whatever that second read returns is stored.
                if(strInfo.Length == 0)
                {
                    ConfigManager.GenerateUserUUID();
                    strInfo = ConfigManager.GetUserUUID();
                }
                localSettings.Values[settingConst] = strInfo;
            }
            return localSettings.Values[settingConst].ToString(); 
        }

        public static string GetMachineId()
        {
            string subKey = @"SOFTWARE\Microsoft\SQMClient";
            string keyName = "MachineId";

            // Reads HKLM\SOFTWARE\Microsoft\SQMClient\MachineId in the default registry view. A
            // missing key or a missing value falls back to GetUUID.
            using (RegistryKey localmachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            {
                using (RegistryKey sqmKey = localmachine.OpenSubKey(subKey))
                {
                    if (sqmKey == null)
                    {
                        return UtilManager.GetUUID();
                    }

                    object val = sqmKey.GetValue(keyName);
                    if(val == null)
                    {
                        return UtilManager.GetUUID();
                    }
                    // Braces are stripped, so "{1234-ab}" becomes "1234-ab".
                    return val.ToString().Replace("{", "").Replace("}", "");
                }
            }
        }

        //电子邮件校验
        public static bool IsEmailValid(string strEmail)
        {
            return Regex.Match(strEmail, @"[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2}",
            RegexOptions.None).Success;
        }

        public static async Task<bool> ShowRatingReviewDialog()
        {
            var context = Windows.Services.Store.StoreContext.GetDefault();
            // A desktop process must give the StoreContext an owner window before Store UI can
            // appear, so the process's main window handle is used.
            WinRT.Interop.InitializeWithWindow.Initialize(context, Process.GetCurrentProcess().MainWindowHandle);
            // The request kind is passed as a raw number with an empty parameter string. An
            // exception from this call or from parsing the response is not caught here.
            var r = await Windows.Services.Store.StoreRequestHelper.SendRequestAsync(context, 16, string.Empty);
            if (r.ExtendedError == null)
            {
                // Only a JSON response whose "status" is exactly "success" counts. It sends the
                // event and marks rating as done. Any other status, or an ExtendedError, returns
                // false.
                JToken st = JObject.Parse(r.Response).SelectToken("status");
                if(st != null && st.ToString() == "success")
                {
                    GAManager.SendEvent("RateWinStore", "RateDone", "Click", 1);
                    ConfigManager.UserRatingDone();
                    return true;
                }
            }
            return false;
        }

        public static string GetConfigFilePath()
        {
            string localPath = ApplicationData.Current.LocalCacheFolder.Path;
            string folderPath = Path.Combine(localPath, "Config");
            // The Config folder under LocalCacheFolder is created on demand, so callers can write
            // conf.json right away.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            return Path.Combine(folderPath, "conf.json");
        }

        public static string GetDefaultConfigFilePath()
        {
            char[] charsToTrim = { '\\', '/', ' ' };
            // Trailing slashes, backslashes and spaces are trimmed from the base directory before
            // res\Config\conf.txt is appended.
            string packageInstallPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(charsToTrim);
            return Path.Combine(packageInstallPath, "res", "Config", "conf.txt");
        }

        public static async void showAdsWindows()
        {
            Uri uri = new Uri("showads://");
            // The flag is set before the launch is awaited, so it stays set whatever the launch
            // returns.
            ConfigManager.SetMSAdsShowed(true);
            bool success = await Windows.System.Launcher.LaunchUriAsync(uri);
        }

        /// <summary>
        /// Alternates between html1 and html2 under LocalApplicationData\Temp\RaldaLor. It returns
        /// the first free RaldaLor0..RaldaLor9 in one of them and deletes the other in the background.
        /// It returns "" when there is no app data path or all ten slots are taken.
        /// </summary>
        public static string getAdTempFolder()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (null == appDataPath || appDataPath.Length == 0)
            {
                return "";
            }
            appDataPath += "\\Temp\\RaldaLor\\";

            string path1 = appDataPath + "\\html1";
            string path2 = appDataPath + "\\html2";

            string appName = "RaldaLor";

            string savePath = path1;
            string deletePath = path2;

            // Plain files named html1 or html2 would block using those names as folders, so they
            // are removed first. A failed delete is ignored.
            if(File.Exists(path1))
            {
                try
                {
                    System.IO.File.Delete(path1);
                }
                catch (Exception)
                {
                }
            }

            if (File.Exists(path2))
            {
                try
                {
                    System.IO.File.Delete(path2);
                }
                catch (Exception)
                {
                }
            }

            // An existing html1 is preferred, then html2, and with neither html1 is used. Once
            // RaldaLor9 exists in the preferred folder, the other one is used and the full one is
            // deleted. Example: html1 holds RaldaLor0..RaldaLor3, so html1\RaldaLor4 is returned and
            // html2 is removed.
            if (Directory.Exists(path1))
            {
                if (!Directory.Exists(path1 + "\\" + appName + "9"))
                {
                    savePath = path1;
                    deletePath = path2;
                }
                else
                {
                    savePath = path2;
                    deletePath = path1;
                }
            }
            else if (Directory.Exists(path2))
            {
                if (!Directory.Exists(path2 + "\\" + appName + "9"))
                {
                    savePath = path2;
                    deletePath = path1;
                }
                else
                {
                    savePath = path1;
                    deletePath = path2;
                }
            }

            if(deletePath.Length > 0 && Directory.Exists(deletePath))
            {
                // The recursive delete runs on its own thread, so this method returns without
                // waiting for it. Errors on that thread are ignored.
                Thread thread = new Thread(() => {
                    try
                    {
                        System.IO.Directory.Delete(deletePath, true);
                    }
                    catch
                    {

                    }
                    return;
                });
                thread.Start();
            }

            for (int index = 0; index < 10; index += 1)
            {
                string indexName = appName + string.Format("{0}", index);
                string createPath = savePath + "\\" + indexName;
                // A slot counts as taken if either a folder or a file has its name. The returned
                // folder is not created here.
                if (!Directory.Exists(createPath) && !File.Exists(createPath))
                {
                    return createPath;
                }
            }
            return "";
        }

        public static string getTempAdFile(string srcFile)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(srcFile))
                {
                    return "";
                }

                string tempFolder = getAdTempFolder();
                if (String.IsNullOrWhiteSpace(tempFolder))
                {
                    return "";
                }

                string dstFile = "";
                // The slot folder is created here because getAdTempFolder only returns its path.
                System.IO.Directory.CreateDirectory(tempFolder);
                // The name uses local time down to the tenth of a microsecond, giving "index_"
                // followed by 21 digits and ".html".
                string fileBaseName = DateTime.Now.ToString("yyyyMMddHHmmssfffffff");
                dstFile = tempFolder + "\\index_" + fileBaseName + ".html";
                // File.Copy does not overwrite. An existing target, a missing source or any other
                // error lands in the catch and yields an empty string.
                File.Copy(srcFile, dstFile);
                return dstFile;
            }
            catch (Exception)
            {
            }
            return "";
        }

        public static string[] selectMultiFiles(string typeName, string extention)
        {
            Microsoft.Win32.OpenFileDialog fileDialog = new Microsoft.Win32.OpenFileDialog();
            fileDialog.Multiselect = true;
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            // For typeName "Zip" and extention ".zip", the filter is "Zip(*.zip)|*.zip".
            fileDialog.Filter = typeName + "(*" + extention + ")|*" + extention;

            Boolean? result = fileDialog.ShowDialog();
            if (result == true)
            {
                return fileDialog.FileNames;
            }
            // Null means the dialog was cancelled or closed without a selection.
            return null;
        }

        public static string GetFileSizeString(long fileSize)
        {
            // Integer division picks the unit, then float division rounds to two decimals. 1536
            // gives "1.5KB", 1048576 gives "1MB", and 1023 or any negative size stays in bytes.
            // The decimal separator follows the current culture.
            if (fileSize / 1024 / 1024 / 1024 >= 1)
            {
                return Math.Round(fileSize / (1024f * 1024f * 1024f), 2) + "GB";
            }
            else
            {
                if (fileSize / 1024 / 1024 >= 1)
                {
                    return Math.Round(fileSize / (1024f * 1024f), 2) + "MB";
                }
                else
                {
                    if (fileSize / 1024 >= 1)
                    {
                        return Math.Round(fileSize / 1024f, 2) + "KB";
                    }
                    else
                    {
                        return fileSize + "B";
                    }
                }
            }
        }

        public static void OpenFileInExplore(string file, bool isFile)
        {
            if (String.IsNullOrWhiteSpace(file))
            {
                return;
            }
            try
            {
                string argument = "";

                char[] charsToTrim = { '\\', '/', ' ' };
                // Trailing separators and spaces are removed, so "C:\out\" becomes the argument
                // /select, "C:\out", which opens the parent folder with out selected.
                string fileTrim = file.TrimEnd(charsToTrim);
                argument = "/select, \"" + fileTrim + "\"";

                Process.Start("explorer.exe", argument);
            }
            catch
            {

            }
        }

        public static void OpenFile(string file)
        {
            // Null, empty or whitespace-only paths return without starting anything.
            if (String.IsNullOrWhiteSpace(file))
            {
                return;
            }
            try
            {
                // Goes through the shell, so the file opens with its associated program. A missing
                // file or missing association is ignored.
                Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            }
            catch
            {

            }
        }
    }
}
