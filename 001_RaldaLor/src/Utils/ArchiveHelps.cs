using RaldaLor.Views;
using System;
using System.IO;
using System.Linq;

namespace RaldaLor.Utils
{
    public static class ArchiveHelps
    {
        //打开时需要解压整个压缩包的文件（可执行文件可能依赖包内其他文件）
        private static readonly string[] _needExtractAllExts = { ".exe", ".msi", ".bat", ".cmd", ".com" };

        /// <summary>
        /// 按扩展名判断是否为压缩包；archiveType 为其在支持列表中的序号，不是时为 -1
        /// </summary>
        public static bool isArchiveFile(string file, out int archiveType)
        {
            archiveType = -1;
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }
            string ext = Path.GetExtension(file).ToLowerInvariant();
            archiveType = Array.IndexOf(FileExtensionsHelper.compressExtArray_ExtDefaultApp_All, ext);
            return archiveType >= 0;
        }

        /// <summary>
        /// 已处理时返回 true。APK 文件显示 ApkWindow，用户选择"解压"时继续按压缩包打开（返回 false）
        /// </summary>
        public static bool checkAndShowingUserGuideOrApk(string file)
        {
            if (!Path.GetExtension(file ?? "").Equals(".apk", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return System.Windows.Application.Current.Dispatcher.Invoke(() => new ApkWindow(file).ShowDialog() != true);
        }

        /// <summary>
        /// 可执行文件等打开前需要解压整个压缩包
        /// </summary>
        public static bool IsFileNeedExtractAll(string fileName)
        {
            return _needExtractAllExts.Contains(Path.GetExtension(fileName ?? "").ToLowerInvariant());
        }

        /// <summary>
        /// 打开对话框的过滤器：支持的压缩包，及所有文件
        /// </summary>
        public static string GetARchiveFilters()
        {
            var patterns = string.Join(";", FileExtensionsHelper.compressExtArray_ExtDefaultApp_All.Select(t => "*" + t));
            return RaldaLor.Properties.Resources.ZipAppDisplayName + " (" + patterns + ")|" + patterns + "|*.*|*.*";
        }

        /// <summary>
        /// 只有 zip 可以修复
        /// </summary>
        public static bool isFileSupportRepair(string file)
        {
            return Path.GetExtension(file ?? "").Equals(".zip", StringComparison.OrdinalIgnoreCase);
        }
    }
}
