using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RaldaLor.Utils.RegHelper
{
    /// <summary>
    /// The user's default app per file extension. Windows guards each per-user choice
    /// (FileExts\&lt;ext&gt;\UserChoice) with a hash and drops choices it did not write, so a
    /// default is set by the user in Settings › Default apps, which SetDefaultApp opens; resetting
    /// removes the user's choice when it points at this package.
    /// </summary>
    public static class DefaultAppHelper
    {
        private const string FileExtsKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts";
        private const string PackagesKey = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";

        /// <summary>
        /// The progId of the user's choice for ext, or "" when there is none.
        /// </summary>
        public static string GetDefaultAppProgId(string ext)
        {
            try
            {
                using (RegistryKey choice = Registry.CurrentUser.OpenSubKey(FileExtsKey + "\\" + ext + "\\UserChoice"))
                {
                    return choice?.GetValue("ProgId") as string ?? "";
                }
            }
            catch (Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// ext → progId of the file types the package declares (its Capabilities\FileAssociations);
        /// empty, never null, when the package or the key is missing.
        /// </summary>
        public static Dictionary<string, string> GetProgIdFromPackageFullName(string packageFullName)
        {
            var progIds = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(packageFullName))
            {
                return progIds;
            }
            try
            {
                using (RegistryKey package = Registry.CurrentUser.OpenSubKey(PackagesKey + "\\" + packageFullName))
                {
                    if (package == null)
                    {
                        return progIds;
                    }
                    foreach (var appId in package.GetSubKeyNames())
                    {
                        using (RegistryKey assoc = package.OpenSubKey(appId + @"\Capabilities\FileAssociations"))
                        {
                            if (assoc == null)
                            {
                                continue;
                            }
                            foreach (var ext in assoc.GetValueNames())
                            {
                                if (assoc.GetValue(ext) is string progId && !progIds.ContainsKey(ext))
                                {
                                    progIds[ext] = progId;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return progIds;
        }

        public static void SetDefaultApp(string progId, string ext)
        {
            SetDefaultApp((progId, ext));
        }

        /// <summary>
        /// Opens Settings › Default apps once when any of the pairs is not yet the user's choice.
        /// </summary>
        public static void SetDefaultApp(params (string progId, string ext)[] items)
        {
            if (items == null || !items.Any(c => GetDefaultAppProgId(c.ext) != c.progId))
            {
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo("ms-settings:defaultapps") { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes the user's choice for each extension whose choice is one of this package's
        /// progIds; other apps' choices stay.
        /// </summary>
        public static void ResetDefaultApp(params string[] exts)
        {
            if (exts == null || exts.Length == 0)
            {
                return;
            }
            var ownProgIds = GetProgIdFromPackageFullName(DefaultAppUtils.GetCurrentPackageFullName()).Values.ToList();
            foreach (var ext in exts)
            {
                string progId = GetDefaultAppProgId(ext);
                if (string.IsNullOrEmpty(progId) || !ownProgIds.Contains(progId))
                {
                    continue;
                }
                try
                {
                    using (RegistryKey extKey = Registry.CurrentUser.OpenSubKey(FileExtsKey + "\\" + ext, true))
                    {
                        extKey?.DeleteSubKeyTree("UserChoice", false);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
