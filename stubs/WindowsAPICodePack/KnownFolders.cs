// Stand-in for the WindowsAPICodePack library (not served): the known-folder paths the Cleaner reads.
// Downloads comes from the shell (SHGetKnownFolderPath, so a relocated folder is followed); the
// others from Environment.SpecialFolder. Touches no WPF type.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public interface IKnownFolder
    {
        string Path { get; }
    }

    public static class KnownFolders
    {
        private static readonly Guid DownloadsId = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        public static IKnownFolder Downloads => new FolderPath(GetDownloadsPath());
        public static IKnownFolder Videos => new FolderPath(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));
        public static IKnownFolder Documents => new FolderPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        public static IKnownFolder Pictures => new FolderPath(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));

        private static string GetDownloadsPath()
        {
            if (OperatingSystem.IsWindows() && SHGetKnownFolderPath(DownloadsId, 0, IntPtr.Zero, out IntPtr pathPtr) == 0)
            {
                try
                {
                    return Marshal.PtrToStringUni(pathPtr);
                }
                finally
                {
                    Marshal.FreeCoTaskMem(pathPtr);
                }
            }
            // The library works only through the Windows shell. This stub falls back to the
            // Downloads folder under the user profile when it is not on Windows or the shell call
            // fails.
            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr ppszPath);

        private class FolderPath : IKnownFolder
        {
            public FolderPath(string path)
            {
                Path = path;
            }

            public string Path { get; }
        }
    }
}
