/*
 * Maps a file extension to an app to promote, then shows a promotion dialog, opens that app's
 * Microsoft Store page, or launches the installed app on the file. CheckAndShowPromoteApp drives
 * the launch path. GetAppInstallState compares the installed package version with a minimum, and
 * its result chooses between passing the file to the app through a shared-storage token in a
 * custom URI, opening the Store, or doing nothing. Only .pdf and .apk map to an app; every other
 * extension maps to Others and ends each path early.
 */
using System;
using System.Linq;

using RaldaLor.Views;
using Windows.ApplicationModel;
using Windows.ApplicationModel.DataTransfer;
using Windows.Management.Deployment;
using Windows.Storage;
using Windows.System;

namespace RaldaLor.Utils
{    
    public static class PromoteUtils
    {
        /// <summary>
        /// These package family names are what GetAppInstallState searches for: the PDF one against
        /// a minimum of 1.3.13 and the APK one against 0.1.0.
        /// </summary>
        private static string PDFXAppPackageFamilyName = "6760NGPDFLab.PDFX_sbe4t8mqwq93a";
        private static string APKAppPackageFamilyName = "29982PridenexLtd.InstallAPK_rd00eeepyhwr8";
        /// <summary>
        /// Shows the dialog only for .pdf, and only while ConfigManager.IsExtShowPromote returns
        /// false for that extension and app name; .apk and all other files show nothing.
        /// </summary>
        public static void CheckAndShowPromoteWindow(string file)
        {
            var fileExt = FileUtils.GetFileExt(file);
            var app = GetPromoteApp(fileExt);
            if (app == PromoteApp.Others)
            {
                return;
            }

            if (app == PromoteApp.PDFX)
            {
                if (!ConfigManager.IsExtShowPromote(fileExt, app.ToString()))
                {
                    ShowPromoteWindow(fileExt, app);
                }
            }
        }

        /// <summary>
        /// An app with no Store link leaves the string empty, so Others opens nothing.
        /// UseShellExecute lets the shell resolve the ms-windows-store scheme, and errors are
        /// swallowed.
        /// </summary>
        public static void JumpToStore(PromoteApp app)
        {
            try
            {
                var gotoStoreUri = "";

                if (app == PromoteApp.PDFX)
                {
                    gotoStoreUri = "ms-windows-store://pdp/?productid=9P3CP9G025RM&cid=fromzip";
                }
                if (app == PromoteApp.APKInstaller)
                {
                    gotoStoreUri = "ms-windows-store://pdp/?productid=9MWGT0GV116F&cid=fromzip";
                }

                if (!string.IsNullOrWhiteSpace(gotoStoreUri))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(gotoStoreUri) { UseShellExecute = true });
                }
            }
            catch { }
        }

        /// <summary>
        /// Extensions are compared ignoring case. A null extension throws inside the try and falls
        /// back to Others.
        /// </summary>
        private static PromoteApp GetPromoteApp(string ext)
        {
            var promoteApp = PromoteApp.Others;

            try
            {
                if (ext.Equals(".pdf", System.StringComparison.OrdinalIgnoreCase))
                {
                    return PromoteApp.PDFX;
                }
                if (ext.Equals(".apk", System.StringComparison.OrdinalIgnoreCase))
                {
                    return PromoteApp.APKInstaller;
                }
            }
            catch { }

            return promoteApp;
        }

        private static void ShowPromoteWindow(string ext, PromoteApp app)
        {
            try
            {
                var promoteWindow = new PromoteWindow();
                promoteWindow.ext = ext;
                promoteWindow.app = app;

                // The main window owns the dialog, so it is centred on that window, and ShowDialog
                // blocks until it closes.
                promoteWindow.Owner = System.Windows.Application.Current.MainWindow;
                promoteWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                promoteWindow.ShowDialog();
            }
            catch { }
        }

        /// <summary>
        /// Returns true when the file was dealt with here. For PDF, a new-enough install launches
        /// the app, an older install returns true without doing anything, and no install returns
        /// false. For APK, a new-enough install launches the app, no install opens the Store and
        /// returns true, and an older install opens the Store but returns false. Any exception
        /// returns false.
        /// </summary>
        public static bool CheckAndShowPromoteApp(string file)
        {
            try
            {
                var fileExt = FileUtils.GetFileExt(file);
                var app = GetPromoteApp(fileExt);
                if (app == PromoteApp.Others)
                {
                    return false;
                }

                if (app == PromoteApp.PDFX)
                {
                    var minVersion = new PackageVersion() { Major = 1, Minor = 3, Build = 13 };
                    var installState = GetAppInstallState(PDFXAppPackageFamilyName, minVersion);
                    if (installState == 1)
                    {
                        // The label is the extension followed by the enum name, for example
                        // ".pdfPDFX".
                        var ga = fileExt + app.ToString();
                        GAManager.SendEvent("PromoteWindow", "ShowPromoteApp", ga, 1, true);
                        ShowPromoteApp(app, file);
                        return true;
                    }
                    else if (installState == 2)
                    {
                        return true;
                    }

                    return false;
                }
                else if (app == PromoteApp.APKInstaller)
                {
                    var minVersion = new PackageVersion() { Major = 0, Minor = 1, Build = 0 };
                    var installState = GetAppInstallState(APKAppPackageFamilyName, minVersion);
                    if (installState == 1)
                    {
                        GAManager.SendEvent("ApkWindow", "ShowPromoteApp", "Count", 1, true);
                        ShowPromoteApp(app, file);
                        return true;
                    }
                    else if (installState == 0)
                    {
                        GAManager.SendEvent("ApkWindow", "JumpToStore", "NotInstalled", 1, true);
                        JumpToStore(app);
                        return true;
                    }
                    else
                    {
                        GAManager.SendEvent("ApkWindow", "JumpToStore", "NotSupport", 1, true);
                        JumpToStore(app);
                        return false;
                    }
                }
            }
            catch { }

            return false;
        }
        /// <summary>
        /// This is async void, so callers carry on before the launch happens, and its failures are
        /// swallowed here. The URI scheme and the action (view or install) depend on the app;
        /// Others leaves the URI empty and launches nothing.
        /// </summary>
        public async static void ShowPromoteApp(PromoteApp app, string file)
        {
            try
            {
                var checkFile = await StorageFile.GetFileFromPathAsync(file);
                var token = SharedStorageAccessManager.AddFile(checkFile);
       
                var jumpAppProtocol = "";
                if (app == PromoteApp.PDFX)
                {
                    jumpAppProtocol = "rennelix-service-editor://" + string.Format("openfile?fpath={0}&action=view", token);
                }
                if (app == PromoteApp.APKInstaller)
                {
                    jumpAppProtocol = "apkinstaller-service-install://" + string.Format("openfile?fpath={0}&action=install", token);
                }

                if (!string.IsNullOrEmpty(jumpAppProtocol))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(jumpAppProtocol) { UseShellExecute = true });
                }
            }
            catch { }
        }
        
        /// <summary>
        /// Returns 0 when no package is found or the query throws, 1 when the first package's
        /// Major.Minor.Build is at least minVer, and 2 when it is lower; Revision is ignored. For
        /// example, 1.3.12 against 1.3.13 gives 2, and 1.4.0 gives 1.
        /// </summary>
        private static int GetAppInstallState(string packageFaimilyName, PackageVersion minVer)
        {
            try
            {
                var pkgMgr = new PackageManager();

                // An empty userSecurityId queries the packages of the current user.
                var packages = pkgMgr.FindPackagesForUser(userSecurityId: "", packageFamilyName: packageFaimilyName);
                if (packages.Count() > 0)
                {
                    foreach (var package in packages)
                    {
                        var pkgVersion = package.Id.Version;
                        if (new Version(pkgVersion.Major, pkgVersion.Minor, pkgVersion.Build) >= new Version(minVer.Major, minVer.Minor, minVer.Build))
                        {
                            return 1;
                        }
                        else
                        {
                            return 2;
                        }
                    }
                }
            }
            catch { }

            return 0;
        }
        public static string PackageVersionToString(PackageVersion ver)
        {
            return ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString();
        }
    }
}
