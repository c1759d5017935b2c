/*
 * Wraps Windows shell and file-system calls: opening Explorer with an item selected, testing
 * whether a file can be opened exclusively, and deleting a path in three ways. The three ways are
 * the shell's SHFileOperation to the recycle bin, the VisualBasic FileSystem helpers to the
 * recycle bin, and a permanent delete on a thread-pool task. Every delete path first asks
 * UtilsManager.HasDeleteOperationPermission and stops when it returns false. The structs mirror
 * the native SHFILEOPSTRUCT layout, and SHFILEOPSTRUCT64 is the one passed to the imported
 * SHFileOperation.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Cleaner.Utils
{
    public static class APIHelper
    {
        /// <summary>
        /// Shell values for SHFileOperation: FO_DELETE selects deletion, FOF_ALLOWUNDO routes
        /// deleted items to the recycle bin, and FOF_NOCONFIRMATION suppresses the prompt.
        /// </summary>
        public const int FO_DELETE = 3;
        public const int FOF_ALLOWUNDO = 64;
        public const int FOF_NOCONFIRMATION = 16;

        /// <summary>
        /// ILCreateFromPathW builds an item ID list for a path, SHOpenFolderAndSelectItems opens
        /// its parent folder, and ILFree releases the list, which the caller owns.
        /// </summary>
        [DllImport("shell32.dll", ExactSpelling = true)]
        private static extern void ILFree(IntPtr pidlList);

        [DllImport("shell32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr ILCreateFromPathW(string pszPath);

        [DllImport("shell32.dll", ExactSpelling = true)]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlList, uint cild, IntPtr children, uint dwFlags);

        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;

            [MarshalAs(UnmanagedType.U4)]
            public int wFunc;

            public string pFrom;
            public string pTo;
            public short fFlags;

            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;

            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        /// <summary>
        /// Imported under the name SHFileOperation64; it returns 0 on success, and the struct is
        /// passed by ref so the shell can write fAnyOperationsAborted back.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "SHFileOperation", CharSet = CharSet.Auto, SetLastError = true, ThrowOnUnmappableChar = true)]
        private static extern int SHFileOperation64(ref SHFILEOPSTRUCT64 lpFileOp);

        /// <summary>
        /// Uses natural alignment, and the LPTStr strings follow CharSet.Auto so they match the
        /// character set of the imported entry point.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEOPSTRUCT64
        {
            public IntPtr hwnd;
            public uint wFunc;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string pFrom;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string pTo;

            public ushort fFlags;
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszProgressTitle;
        }

        /// <summary>
        /// Returns silently when the path is neither an existing file nor an existing directory.
        /// </summary>
        public static void OpenFolderAndSelect(string itemPathToSelect)
        {
            if (!File.Exists(itemPathToSelect) && !Directory.Exists(itemPathToSelect))
                return;

            IntPtr pidlList = ILCreateFromPathW(itemPathToSelect);
            // A zero pointer means the ID list could not be built, and then nothing is opened.
            if (pidlList != IntPtr.Zero)
            {
                try
                {
                    // With no child items passed, the shell selects the item the list names inside
                    // its parent folder, and a failing HRESULT becomes an exception.
                    Marshal.ThrowExceptionForHR(SHOpenFolderAndSelectItems(pidlList, 0, IntPtr.Zero, 0));
                }
                finally
                {
                    // Runs even when the call above throws, so the ID list is always released.
                    ILFree(pidlList);
                }
            }
        }

        /// <summary>
        /// Opens for read with FileShare.None, so any failure reports true: a missing file, a file
        /// another process holds open, or denied access.
        /// </summary>
        public static bool IsNoAccess(string filePath)
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                return false;
            }
            catch
            {
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }

        /// <summary>
        /// Returns false when the permission check fails or when SHFileOperation returns a nonzero
        /// code.
        /// </summary>
        public static bool DeleteFileToRecyclebin(string file, bool showConfirmDialog = false)
        {
            if (!UtilsManager.HasDeleteOperationPermission(file))
                return false;

            SHFILEOPSTRUCT64 fileop = new SHFILEOPSTRUCT64();
            fileop.wFunc = FO_DELETE;
            fileop.fFlags = FOF_ALLOWUNDO;
            // Without a dialog, fFlags becomes 64 | 16 = 80: undoable and unprompted.
            if (!showConfirmDialog)
                fileop.fFlags |= FOF_NOCONFIRMATION;

            // pFrom is a list ended by a double null; this explicit terminator plus the
            // marshaller's own gives that end, so only one path is passed.
            fileop.pFrom = file + "\0"; // Need end with '\0'
            fileop.pTo = null;
            return (SHFileOperation64(ref fileop) == 0);
        }

        /// <summary>
        /// Tries the file case first, then the directory case; a path that is neither does nothing,
        /// and every exception is swallowed.
        /// </summary>
        public static void DeleteFileToRecyclebinVB(string file)
        {
            try
            {
                if (!UtilsManager.HasDeleteOperationPermission(file))
                    return;

                if (File.Exists(file))
                {
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(file,
                    Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                    Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                }
                else if (Directory.Exists(file))
                {
                    Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(file,
                    Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                    Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Deletes permanently, not to the recycle bin, and removes directories recursively; it
        /// returns true even when the path did not exist.
        /// </summary>
        public static async Task<bool> DeleteFile(string path)
        {
            var result = Task.Run(() => {
                try
                {
                    if (!UtilsManager.HasDeleteOperationPermission(path))
                        return false;

                    if (File.Exists(path))
                        System.IO.File.Delete(path);

                    if (Directory.Exists(path))
                        Directory.Delete(path, true);

                    return true;
                }
                catch
                {
                    // Any I/O or access exception becomes false, so the awaited task never faults.
                    return false;
                }
            });
            return await result;

        }
    }
}
