/*
 * Runs on a thread-pool task that checks the folder and keeps only the requested files that exist.
 * With no files left it shell-opens the folder; otherwise it builds shell item ID lists for the
 * folder and each file and asks the shell to show the folder with those files selected. The
 * returned task is the continuation, which logs a fault instead of passing it on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using NLog;

namespace RaldaLor.Utils
{
    /// <summary>
    /// Opens Explorer on a folder with some of its files selected.
    /// </summary>
    public static class ExplorerUtils
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        [DllImport("shell32.dll", ExactSpelling = true)]
        private static extern void ILFree(IntPtr pidlList);

        [DllImport("shell32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr ILCreateFromPathW(string pszPath);

        [DllImport("shell32.dll", ExactSpelling = true)]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, uint cidl, IntPtr[] apidl, uint dwFlags);

        /// <summary>
        /// Null, empty and missing entries of files are skipped; with none left the folder is just
        /// opened. A missing folder or a shell failure opens nothing.
        /// </summary>
        public static Task OpenFolderAsync(string folder, string[] files, CancellationToken cancellationToken = default)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                {
                    return;
                }
                // Only existing files pass, so a directory path given as an item is dropped.
                var items = (files ?? new string[0]).Where(f => !string.IsNullOrEmpty(f) && File.Exists(f)).ToArray();
                if (items.Length == 0)
                {
                    Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
                    return;
                }
                // The folder's ID list is made first; if it cannot be made, no item lists are
                // created.
                IntPtr folderPidl = ILCreateFromPathW(folder);
                if (folderPidl == IntPtr.Zero)
                {
                    return;
                }
                // Paths the shell cannot parse are dropped, so the count passed below matches the
                // array.
                var itemPidls = items.Select(ILCreateFromPathW).Where(p => p != IntPtr.Zero).ToArray();
                try
                {
                    SHOpenFolderAndSelectItems(folderPidl, (uint)itemPidls.Length, itemPidls, 0);
                }
                finally
                {
                    // Each list from ILCreateFromPathW is released with ILFree, even when the call
                    // throws.
                    foreach (var pidl in itemPidls)
                    {
                        ILFree(pidl);
                    }
                    ILFree(folderPidl);
                }
            }, cancellationToken).ContinueWith(t =>
            {
                // A task cancelled before it starts is not faulted, so it is not logged.
                if (t.IsFaulted)
                {
                    Logger.Error(t.Exception, "OpenFolderAsync");
                }
            });
        }

        /// <summary>
        /// A path with no parent, such as a drive root, gives a null folder, and nothing opens.
        /// </summary>
        public static Task SelectItemInExplorerAsync(string path)
        {
            return OpenFolderAsync(Path.GetDirectoryName(path), new[] { path });
        }
    }
}
