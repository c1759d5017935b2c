using RaldaLor.Utils;
using RaldaLor.ViewModels;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace RaldaLor
{
    /// <summary>
    /// 程序启动及打开其他程序
    /// </summary>
    public static class AppManager
    {
        /// <summary>
        /// 在任何窗口之前调用：注册视图模型，读取分析开关
        /// </summary>
        public static void Startup()
        {
            Locator.RegisterInstance();

            ConfigManager.isGAEnabledMem = ConfigManager.IsGAEnabled();
            NotificationManager.ScheduleWNSChannelTask();
        }

        /// <summary>
        /// 打开 Cleaner：独立进程，从本程序的输出目录启动，参数为界面语言的 LCID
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
        /// 没有内置的 Office 查看器：以关联程序打开文件
        /// </summary>
        public static void OpenOffice(string source, string file, bool isArchiveFile)
        {
            FileUtils.OpenFile(file);
        }
    }
}
