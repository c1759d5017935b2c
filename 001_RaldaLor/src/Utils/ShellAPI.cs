/*
 * Declares SHGetSpecialFolderLocation, which gives a folder's item ID list, and SHGetFileInfo,
 * which fills an SHFILEINFO record from it.
 */
using System;
using System.Runtime.InteropServices;

namespace RaldaLor.Utils
{
    /// <summary>
    /// The shell32 declarations needed to read special folders' display names
    /// </summary>
    public static class ShellAPI
    {
        public const int MAX_PATH = 260;

        /// <summary>
        /// Passed as SHGetFileInfo's cbFileInfo so the shell knows the record's size.
        /// </summary>
        public static readonly uint cbFileInfo = (uint)Marshal.SizeOf(typeof(SHFILEINFO));

        /// <summary>
        /// The fixed-length Unicode buffers of MAX_PATH and 80 characters keep the layout the same
        /// as the native record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        public enum CSIDL
        {
            DESKTOP = 0x0000,
            DRIVES = 0x0011
        }

        [Flags]
        public enum SHGFI : uint
        {
            DISPLAYNAME = 0x000000200,
            TYPENAME = 0x000000400,
            /// <summary>
            /// PIDL tells SHGetFileInfo that its first argument is an item ID list, not a path
            /// string.
            /// </summary>
            PIDL = 0x000000008
        }

        [DllImport("shell32.dll")]
        public static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, SHGFI uFlags);
    }
}
