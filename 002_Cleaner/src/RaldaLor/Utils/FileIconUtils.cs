/*
 * Turns Windows shell icons into WPF ImageSource objects by calling SHGetFileInfo, converting the
 * returned HICON to a bitmap and destroying the native handle in a finally block.
 * GetArchiveDirectoryIcon keeps small icons in a static dictionary keyed by lowercase extension,
 * with "fold" for folders and "defaultfile" for names without one, so each key asks the shell only
 * until it gets a non-null icon. GetDirectoryIcon and GetFileIcon query the shell without caching,
 * and only when they throw do they fall back to that cache with a placeholder name. The dictionary
 * is shared static state with no locking. GetAppIcon loads a packed image resource instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RaldaLor.Utils
{
    public static class FileIconUtils
    {
        /// <summary>
        /// Win32 file attribute bits. The code below uses NORMAL (128), DIRECTORY (16) and
        /// TEMPORARY (256).
        /// </summary>
        private const uint FILE_ATTRIBUTE_READONLY = 1u;
        private const uint FILE_ATTRIBUTE_HIDDEN = 2u;
        private const uint FILE_ATTRIBUTE_SYSTEM = 4u;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 16u;
        private const uint FILE_ATTRIBUTE_ARCHIVE = 32u;
        private const uint FILE_ATTRIBUTE_DEVICE = 64u;
        private const uint FILE_ATTRIBUTE_NORMAL = 128u;
        private const uint FILE_ATTRIBUTE_TEMPORARY = 256u;
        private const uint FILE_ATTRIBUTE_SPARSE_FILE = 512u;
        private const uint FILE_ATTRIBUTE_REPARSE_POINT = 1024u;
        private const uint FILE_ATTRIBUTE_COMPRESSED = 2048u;
        private const uint FILE_ATTRIBUTE_OFFLINE = 4096u;
        private const uint FILE_ATTRIBUTE_NOT_CONTENT_INDEXED = 8192u;
        private const uint FILE_ATTRIBUTE_ENCRYPTED = 16384u;
        private const uint FILE_ATTRIBUTE_VIRTUAL = 65536u;

        /// <summary>
        /// Entries are never removed, and only non-null icons are added, so a key whose lookup
        /// failed is tried again on the next call.
        /// </summary>
        private static Dictionary<string, ImageSource> fileIconDict = new Dictionary<string, ImageSource>();

        /// <summary>
        /// A zero return means the shell filled nothing. Callers then return null without trying
        /// any fallback.
        /// </summary>
        [DllImport("shell32", EntryPoint = "SHGetFileInfo")]
        private static extern IntPtr SHGetFileInfo(
          string pszPath,
          uint dwFileAttributes,
          out FileIconUtils.SHFILEINFO psfi,
          uint cbFileInfo,
          FileIconUtils.SHGFI flags);

        /// <summary>
        /// With the ICON flag the shell hands back an HICON owned by the caller, so every
        /// successful call here must be paired with DestroyIcon.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "DestroyIcon", SetLastError = true)]
        private static extern uint DestroyIcon(IntPtr phicon);

        private static ImageSource GetIcon(string path, bool smallIcon, bool isDirectory)
        {
            // Small-icon example: SYSICONINDEX | ICON | USEFILEATTRIBUTES | SMALLICON = 16384 +
            // 256 + 16 + 1 = 16657.
            FileIconUtils.SHGFI shgfi = FileIconUtils.SHGFI.SYSICONINDEX | FileIconUtils.SHGFI.ICON | FileIconUtils.SHGFI.USEFILEATTRIBUTES;
            if (smallIcon)
                shgfi |= FileIconUtils.SHGFI.SMALLICON;
            // Because USEFILEATTRIBUTES is set, the shell uses these attributes and the name in
            // path instead of reading the disk, so the path need not exist.
            uint dwFileAttributes = FILE_ATTRIBUTE_NORMAL;
            if (isDirectory)
                dwFileAttributes |= FILE_ATTRIBUTE_DIRECTORY;
            IntPtr phicon = IntPtr.Zero;
            try
            {
                FileIconUtils.SHFILEINFO psfi;
                if (FileIconUtils.SHGetFileInfo(path, dwFileAttributes, out psfi, (uint)Marshal.SizeOf(typeof(FileIconUtils.SHFILEINFO)), shgfi).Equals((object)IntPtr.Zero))
                    return null;
                // phicon is assigned only after a successful call, so the finally block frees only
                // a handle the shell actually returned.
                phicon = psfi.hIcon;
                return Imaging.CreateBitmapSourceFromHIcon(psfi.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                if (phicon != IntPtr.Zero)
                    FileIconUtils.DestroyIcon(phicon);
            }
        }

        /// <summary>
        /// Always asks for small icons. Any exception inside is swallowed and the method returns
        /// whatever was found so far, possibly null.
        /// </summary>
        public static ImageSource GetArchiveDirectoryIcon(string fileName, bool isFolder)
        {
            ImageSource archiveDirectoryIcon = (ImageSource)null;
            try
            {
                if (isFolder)
                {
                    // The folder entry is keyed on "fold" whatever fileName is, so the icon of the
                    // first folder looked up is reused for every folder.
                    if (FileIconUtils.fileIconDict.ContainsKey("fold"))
                    {
                        archiveDirectoryIcon = FileIconUtils.fileIconDict["fold"];
                    }
                    else
                    {
                        archiveDirectoryIcon = FileIconUtils.GetIcon(fileName, true, true);
                        if (archiveDirectoryIcon != null)
                            FileIconUtils.fileIconDict.Add("fold", archiveDirectoryIcon);
                    }
                }
                else
                {
                    // An empty name returns null before the cache is consulted. A null name throws
                    // at Length and ends in the outer catch, also returning null.
                    if (fileName.Length <= 0)
                        return null;
                    string lower = "";
                    try
                    {
                        // FileInfo can throw on malformed paths. The error is ignored and the
                        // empty extension falls through to the "defaultfile" key.
                        lower = new FileInfo(fileName).Extension.ToLower();
                    }
                    catch
                    {
                    }
                    // Example: "Report.PDF" gives ".pdf", while "README" or "folder.".
                    if (lower.Length <= 0)
                        lower = "defaultfile";
                    if (FileIconUtils.fileIconDict.ContainsKey(lower))
                    {
                        archiveDirectoryIcon = FileIconUtils.fileIconDict[lower];
                    }
                    else
                    {
                        // The icon comes from the full name but is stored under the extension
                        // alone, so later files with the same extension get this icon unchanged.
                        archiveDirectoryIcon = FileIconUtils.GetIcon(fileName, true, false);
                        if (archiveDirectoryIcon != null)
                            FileIconUtils.fileIconDict.Add(lower, archiveDirectoryIcon);
                    }
                }
            }
            catch
            {
            }
            return archiveDirectoryIcon;
        }

        /// <summary>
        /// No USEFILEATTRIBUTES flag and zero attributes make the shell inspect the real item at
        /// dirName, so a missing path gives a zero return and null.
        /// </summary>
        public static ImageSource GetDirectoryIcon(string dirName, bool largeIcon)
        {
            bool flag = false;
            try
            {
                FileIconUtils.SHFILEINFO psfi = new FileIconUtils.SHFILEINFO();
                int cbFileInfo = Marshal.SizeOf<FileIconUtils.SHFILEINFO>(psfi);
                FileIconUtils.SHGFI flags;
                if (largeIcon)
                {
                    flags = FileIconUtils.SHGFI.ICON;
                }
                else
                {
                    flags = FileIconUtils.SHGFI.ICON | FileIconUtils.SHGFI.SMALLICON;
                }
                IntPtr phicon = IntPtr.Zero;
                try
                {
                    if (FileIconUtils.SHGetFileInfo(dirName, 0U, out psfi, (uint)cbFileInfo, flags).Equals((object)IntPtr.Zero))
                        return null;
                    phicon = psfi.hIcon;
                    return Imaging.CreateBitmapSourceFromHIcon(psfi.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    if (phicon != IntPtr.Zero)
                        FileIconUtils.DestroyIcon(phicon);
                }
            }
            catch
            {
                // Only an exception reaches here. A plain zero return from the shell has already
                // returned null.
                flag = true;
            }
            if (flag)
            {
                try
                {
                    // The fallback is always the small cached folder icon, even when largeIcon was
                    // requested.
                    return FileIconUtils.GetArchiveDirectoryIcon("folder", true);
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// USEFILEATTRIBUTES with the TEMPORARY attribute lets the shell answer from the file
        /// name's extension without opening the file.
        /// </summary>
        public static ImageSource GetFileIcon(string fileName, bool largeIcon)
        {
            bool flag = false;
            try
            {
                FileIconUtils.SHFILEINFO psfi = new FileIconUtils.SHFILEINFO(true);
                int cbFileInfo = Marshal.SizeOf<FileIconUtils.SHFILEINFO>(psfi);
                FileIconUtils.SHGFI flags;
                if (largeIcon)
                {
                    flags = FileIconUtils.SHGFI.ICON | FileIconUtils.SHGFI.USEFILEATTRIBUTES;
                }
                else
                {
                    flags = FileIconUtils.SHGFI.ICON | FileIconUtils.SHGFI.SMALLICON | FileIconUtils.SHGFI.USEFILEATTRIBUTES;
                }
                IntPtr phicon = IntPtr.Zero;
                try
                {
                    if (FileIconUtils.SHGetFileInfo(fileName, FILE_ATTRIBUTE_TEMPORARY, out psfi, (uint)cbFileInfo, flags).Equals((object)IntPtr.Zero))
                        return null;
                    phicon = psfi.hIcon;
                    return Imaging.CreateBitmapSourceFromHIcon(psfi.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    if (phicon != IntPtr.Zero)
                        FileIconUtils.DestroyIcon(phicon);
                }
            }
            catch
            {
                flag = true;
            }
            if (flag)
            {
                try
                {
                    // "file" has no extension, so this fallback resolves to the cached
                    // "defaultfile" icon in small size.
                    return FileIconUtils.GetArchiveDirectoryIcon("file", true);
                }
                catch
                {
                }
            }
            return null;
        }

        public static ImageSource GetAppIcon()
        {
            // A new BitmapImage is created on every call. Nothing is cached here.
            return new BitmapImage(new Uri("pack://Application:,,,/res/images/zip.png", UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Layout passed to SHGetFileInfo. Marshal.SizeOf of this struct supplies cbFileInfo. No
        /// CharSet is given on the struct or the import, so both use default ANSI marshalling with
        /// fixed 260- and 80-character buffers.
        /// </summary>
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;

            /// <summary>
            /// Starts the handle at zero and the strings empty. GetFileIcon builds its buffer this
            /// way, while GetDirectoryIcon uses the default struct.
            /// </summary>
            public SHFILEINFO(bool b)
            {
                hIcon = IntPtr.Zero;
                iIcon = 0;
                dwAttributes = 0u;
                szDisplayName = "";
                szTypeName = "";
            }
        }

        /// <summary>
        /// The high bits choose what to return. The low bits tune the icon request and are OR-ed
        /// in. LARGEICON is 0, so a large icon is the result whenever SMALLICON is absent.
        /// </summary>
        private enum SHGFI : int
        {
            ICON = 256,
            DISPLAYNAME = 512,
            TYPENAME = 1024,
            ATTRIBUTES = 2048,
            ICONLOCATION = 4096,
            EXETYPE = 8192,
            SYSICONINDEX = 16384,
            LINKOVERLAY = 32768,
            SELECTED = 65536,
            ATTR_SPECIFIED = 131072,
            LARGEICON = 0,
            SMALLICON = 1,
            OPENICON = 2,
            SHELLICONSIZE = 4,
            PIDL = 8,
            USEFILEATTRIBUTES = 16,
        }
    }
}
