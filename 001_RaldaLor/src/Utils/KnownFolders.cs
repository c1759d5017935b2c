/*
 * Maps each KnownFolder value to a fixed GUID by its position and asks the shell for that folder's
 * current path, throwing on a failing HRESULT.
 */
using System;
using System.Runtime.InteropServices;

namespace RaldaLor.Utils
{
    public enum KnownFolder
    {
        Contacts,
        Desktop,
        Documents,
        Downloads,
        Music,
        Pictures,
        Videos
    }

    /// <summary>
    /// Reads the system library folders through SHGetKnownFolderPath (may throw)
    /// </summary>
    public static class KnownFolders
    {
        /// <summary>
        /// Indexed by the enum's integer value, so the entry order must follow the KnownFolder
        /// declaration order; a member added without a GUID here makes GetPath throw
        /// IndexOutOfRangeException.
        /// </summary>
        private static readonly Guid[] _guids =
        {
            new Guid("56784854-C6CB-462B-8169-88E350ACB882"),
            new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641"),
            new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7"),
            new Guid("374DE290-123F-4565-9164-39C4925E467B"),
            new Guid("4BD8D571-6D19-48D3-BE97-422220080E43"),
            new Guid("33E28130-4E1E-4676-835A-98395C3BC3BB"),
            new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC")
        };

        public static string GetPath(KnownFolder knownFolder)
        {
            IntPtr outPath;
            int result = SHGetKnownFolderPath(_guids[(int)knownFolder], 0, IntPtr.Zero, out outPath);
            if (result < 0)
            {
                Marshal.ThrowExceptionForHR(result);
            }
            try
            {
                // The shell allocates this string buffer, so it is freed with FreeCoTaskMem after
                // it is copied.
                return Marshal.PtrToStringUni(outPath);
            }
            finally
            {
                Marshal.FreeCoTaskMem(outPath);
            }
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);
    }
}
