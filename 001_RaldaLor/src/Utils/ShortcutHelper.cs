/*
 * Builds a desktop .lnk through the WScript.Shell COM object using late binding. When the process
 * has package identity, the link runs explorer.exe with the app's AppsFolder entry; otherwise it
 * points at the running exe. Any failure is swallowed and reported as false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace RaldaLor.Utils
{
    /// <summary>
    /// Desktop shortcut to this program.
    /// </summary>
    public static class ShortcutHelper
    {
        /// <summary>
        /// Creates (or replaces) "&lt;name&gt;.lnk" on the user's desktop. A packaged app is started
        /// through its AppsFolder entry, an unpackaged one through its exe. True when the link exists
        /// afterwards; never throws.
        /// </summary>
        public static bool AddCurrentAppToDesktop(string name)
        {
            try
            {
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string linkPath = Path.Combine(desktop, name + ".lnk");
                // ProcessPath can be null, so the main module's file name is used instead.
                string exePath = Environment.ProcessPath ?? Process.GetCurrentProcess().MainModule.FileName;

                string target = exePath;
                string arguments = "";
                string aumid = GetAppUserModelId();
                if (!string.IsNullOrEmpty(aumid))
                {
                    // A packaged app is started through explorer.exe with
                    // "shell:AppsFolder\<AUMID>" rather than its exe path.
                    target = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
                    arguments = "shell:AppsFolder\\" + aumid;
                }

                // WScript.Shell is late-bound through dynamic, so a missing member throws at run
                // time and lands in the catch.
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                if (shellType == null)
                {
                    return false;
                }
                dynamic shell = Activator.CreateInstance(shellType);
                dynamic link = shell.CreateShortcut(linkPath);
                link.TargetPath = target;
                link.Arguments = arguments;
                link.WorkingDirectory = Path.GetDirectoryName(exePath);
                // ",0" selects the first icon in the exe.
                link.IconLocation = exePath + ",0";
                link.Save();

                return File.Exists(linkPath);
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static string GetAppUserModelId()
        {
            try
            {
                // Package.Current throws without package identity, which yields null, and the link
                // then targets the exe.
                var entry = Windows.ApplicationModel.Package.Current.GetAppListEntries().FirstOrDefault();
                return entry?.AppUserModelId;
            }
            catch
            {
            }
            return null;
        }
    }
}
