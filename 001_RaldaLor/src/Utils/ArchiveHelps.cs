using RaldaLor.Views;
using System;
using System.IO;
using System.Linq;

namespace RaldaLor.Utils
{
    public static class ArchiveHelps
    {
        // Files whose opening needs the whole archive extracted (a program may need other files in it)
        private static readonly string[] _needExtractAllExts = { ".exe", ".msi", ".bat", ".cmd", ".com" };

        /// <summary>
        /// Whether the extension is an archive's; archiveType is its index in the supported list, -1 when not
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
        /// True when handled. An APK file shows ApkWindow; if the user chooses to extract, it opens as an archive (false)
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
        /// Programs and the like need the whole archive extracted before they open
        /// </summary>
        public static bool IsFileNeedExtractAll(string fileName)
        {
            return _needExtractAllExts.Contains(Path.GetExtension(fileName ?? "").ToLowerInvariant());
        }

        /// <summary>
        /// The open dialog filter: the supported archives, and all files
        /// </summary>
        public static string GetARchiveFilters()
        {
            var patterns = string.Join(";", FileExtensionsHelper.compressExtArray_ExtDefaultApp_All.Select(t => "*" + t));
            return RaldaLor.Properties.Resources.ZipAppDisplayName + " (" + patterns + ")|" + patterns + "|*.*|*.*";
        }

        /// <summary>
        /// Only zip can be repaired
        /// </summary>
        public static bool isFileSupportRepair(string file)
        {
            return Path.GetExtension(file ?? "").Equals(".zip", StringComparison.OrdinalIgnoreCase);
        }
    }
}
