using RaldaLor.Utils;
using RaldaLor.ViewModels;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace RaldaLor
{
    /// <summary>
    /// Program start and the opening of other programs
    /// </summary>
    public static class AppManager
    {
        /// <summary>
        /// Called before any window: registers the view models and reads the analytics opt-in
        /// </summary>
        public static void Startup()
        {
            Locator.RegisterInstance();

            ConfigManager.isGAEnabledMem = ConfigManager.IsGAEnabled();
            NotificationManager.ScheduleWNSChannelTask();
        }

        /// <summary>
        /// Opens Cleaner: a separate process started from this program's folder, with the UI language's LCID as its argument
        /// </summary>
        public static void ShowCleaner(string source)
        {
            GAManager.SendEvent("Cleaner", "Show", source, 1);
            if (StartCleaner(AppDomain.CurrentDomain.BaseDirectory, CultureInfo.CurrentUICulture.LCID) == null)
            {
                Log.writelog("ShowCleaner failed: " + source);
            }
        }

        /// <summary>
        /// Starts Cleaner.exe from the given folder with the LCID as its only argument; null when
        /// it is missing or cannot start.
        /// </summary>
        internal static Process StartCleaner(string folder, int lcid)
        {
            try
            {
                string cleanerPath = Path.Combine(folder, "Cleaner.exe");
                if (!File.Exists(cleanerPath))
                {
                    return null;
                }
                var startInfo = new ProcessStartInfo(cleanerPath, lcid.ToString(CultureInfo.InvariantCulture))
                {
                    UseShellExecute = false,
                    WorkingDirectory = folder
                };
                return Process.Start(startInfo);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// There is no built-in Office viewer: the file opens in its associated program
        /// </summary>
        public static void OpenOffice(string source, string file, bool isArchiveFile)
        {
            FileUtils.OpenFile(file);
        }
    }
}
