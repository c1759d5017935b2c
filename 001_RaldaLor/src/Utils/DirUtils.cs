/*
 * Finds free names for extraction folders and zip files by adding " 2", " 3" and so on to a base
 * name. It also hands out scratch folders under the temp area and resolves localized names and
 * paths of shell special folders. The name finders test both Directory.Exists and File.Exists, so
 * a file of that name blocks a folder name too. They return "" on empty input or when no name is
 * free. GetTemporaryDirectoryRaldaLor rotates two slot folders and deletes the idle one on its own
 * thread, after ClearAttributes resets file attributes.
 */
using RaldaLor.Models;
using System;
using System.IO;
using System.Threading;

namespace RaldaLor.Utils
{
    public static class DirUtils
    {



        /// <summary>
        /// Returns the folder name alone, not a full path. For example, "D:\out" with "report.rar"
        /// gives "report", or "report 2" if "report" is taken.
        /// </summary>
        public static string getValidArchiveExtractFolder(string path, string archifleFileName)
        {
            if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(archifleFileName))
            {
                string archiveName = Path.GetFileNameWithoutExtension(archifleFileName);
                if (string.IsNullOrEmpty(archiveName))
                {
                    return "";
                }

                //长度合计不能超过128（包含“（数字）”）
                if (path.Length + archiveName.Length > 128)
                {
                    //可用长度超过32时，保证可用长度为32，避免出现一堆（数字）
                    if (archiveName.Length > 32)
                    {
                        // Example: a 110-character path plus a 40-character name totals 150, which
                        // is over 128, so the name is cut to its first 32 characters. A
                        // 20-character name is kept whole even when the total is over 128.
                        archiveName = archiveName.Substring(0, 32);
                    }
                }

                string curFolder = archiveName;

                // Candidates are the base name, then "name 2" up to "name 98". Each pass tests the
                // current name and only then builds the next, so the " 99" built on the last pass
                // is never tested.
                for (int i = 2; i < 100; ++i)
                {
                    var validPath = Path.Combine(path, curFolder);
                    if (!Directory.Exists(validPath) && !File.Exists(validPath))
                    {
                        return curFolder;
                    }
                    curFolder = archiveName + string.Format(" {0}", i);
                }
            }

            return "";
        }

        public static string getValidArchiveExtractFolder2(string path, string archifleFileName)
        {
            //e:\abc
            //e:\abc1.rar
            //e:\abc\abc1.rar
            if (path != null && path.Length > 0 && archifleFileName != null && archifleFileName.Length > 0)
            {
                // The base is the directory part of the second argument, not its file name, and no
                // length cap applies.
                string archiveName = Path.GetDirectoryName(archifleFileName);
                string curFolder = archiveName;

                for (int i = 2; i < 100; ++i)
                {
                    var validPath = Path.Combine(path, curFolder);
                    if (!Directory.Exists(validPath) && !File.Exists(validPath))
                    {
                        return curFolder;
                    }
                    curFolder = archiveName + string.Format(" {0}", i);
                }
            }

            return "";
        }

        /// <summary>
        /// Same search as getValidArchiveExtractFolder without the length cap, but returns the full
        /// combined path, such as "D:\out\report 2".
        /// </summary>
        public static string getValidFolderFullName(string path, string archifleFileName)
        {
            if (path != null && path.Length > 0 && archifleFileName != null && archifleFileName.Length > 0)
            {
                string archiveName = Path.GetFileNameWithoutExtension(archifleFileName);
                string curFolder = archiveName;

                for (int i = 2; i < 100; ++i)
                {
                    var validPath = Path.Combine(path, curFolder);
                    if (!Directory.Exists(validPath) && !File.Exists(validPath))
                    {
                        return validPath;
                    }
                    curFolder = archiveName + string.Format(" {0}", i);
                }
            }

            return "";
        }

        public static string getValidFileNameInFolder(string path, string fileName)
        {
            if (!string.IsNullOrWhiteSpace(path) && !string.IsNullOrWhiteSpace(fileName))
            {
                // Tries "name.zip" first, then "name 2.zip" up to "name 98.zip". The result is the
                // file name alone, and whitespace-only input counts as empty.
                string curFileName = fileName + ".zip";
                for (int i = 2; i < 100; ++i)
                {
                    var validFileName = Path.Combine(path, curFileName);
                    if (!Directory.Exists(validFileName) && !File.Exists(validFileName))
                    {
                        return curFileName;
                    }
                    curFileName = fileName + string.Format(" {0}", i) + ".zip";
                }
            }

            return "";
        }

        #region 获取临时文件夹
        public static string GetTemporaryDirectory()
        {
            // GetRandomFileName gives a random name, so each call creates a fresh folder under the
            // user temp path. Nothing here removes it later.
            string tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(tempDirectory);
            return tempDirectory;
        }

        /// <summary>
        /// Walks subfolders depth-first and sets every file to Normal, so a following recursive
        /// Directory.Delete is not stopped by read-only files. Folder attributes stay as they are.
        /// Any exception ends the walk silently, leaving the remaining files untouched.
        /// </summary>
        private static void ClearAttributes(string currentDir)
        {
            try
            {
                if (Directory.Exists(currentDir))
                {
                    string[] subDirs = Directory.GetDirectories(currentDir);

                    foreach (string dir in subDirs)
                        ClearAttributes(dir);

                    string[] files = Directory.GetFiles(currentDir);
                    foreach (string file in files)
                        File.SetAttributes(file, FileAttributes.Normal);
                }
            }
            catch { }
        }
        /// <summary>
        /// Hands out a new folder in one of two slots, Temp1 and Temp2, under
        /// LocalApplicationData\Temp\RaldaLor. Deletion of the passive slot is started on every call,
        /// so folders returned earlier from it last only until the slots swap. Returns "" when no
        /// free name is found or LocalApplicationData is empty.
        /// </summary>
        public static string GetTemporaryDirectoryRaldaLor()
        {
            string tempPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (!string.IsNullOrEmpty(tempPath))
            {
                tempPath = Path.Combine(tempPath, @"Temp\RaldaLor");

                //创建两个临时文件夹
                string path1 = Path.Combine(tempPath, "Temp1");
                string path2 = Path.Combine(tempPath, "Temp2");
                string name = "RaldaLor";
                // Temp1 is active by default, which is what applies when neither slot folder
                // exists yet.
                string activePath = path1;
                string passivePath = path2;

                //注意：先处理文件，避免文件夹不存在导致使用文件
                if (File.Exists(path1))
                {
                    try
                    {
                        File.Delete(path1);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (File.Exists(path2))
                {
                    try
                    {
                        File.Delete(path2);
                    }
                    catch (Exception)
                    {
                    }
                }

                //判断谁是Active，谁是Passive（判断依据顺序是：路径是否存在>子目录是否存在）
                if (Directory.Exists(path1))
                {
                    // RaldaLor9 is the last name the loop below can create (RaldaLor0 to RaldaLor9), so
                    // its presence marks this slot as used up and the other slot becomes active.
                    // When both folders exist, Temp1 alone decides.
                    if (!Directory.Exists(Path.Combine(path1, "RaldaLor9")))
                    {
                        activePath = path1;
                        passivePath = path2;
                    }
                    else
                    {
                        // Example: Temp1 holds RaldaLor0 to RaldaLor9, so Temp2 becomes active and
                        // Temp1 is queued for deletion. Once Temp1 is gone, the next call finds
                        // only Temp2 and keeps it active until it too reaches RaldaLor9.
                        activePath = path2;
                        passivePath = path1;
                    }
                }
                else if (Directory.Exists(path2))
                {
                    if (!Directory.Exists(Path.Combine(path2, "RaldaLor9")))
                    {
                        activePath = path2;
                        passivePath = path1;
                    }
                    else
                    {
                        activePath = path1;
                        passivePath = path2;
                    }
                }

                //在后台尝试删除Passive临时文件夹
                if (passivePath.Length > 0)
                {
                    if (Directory.Exists(passivePath))
                    {
                        // Deletion runs on a new thread, so the caller gets its folder without
                        // waiting. A Thread is foreground by default, so process exit waits for
                        // it. If the deletion fails, the folder stays and a later call tries
                        // again.
                        Thread aThread = new Thread(
                        () =>
                        {
                            try
                            {
                                ClearAttributes(passivePath);
                                Directory.Delete(passivePath, true);
                            }
                            catch { }
                        });
                        aThread.Start();
                    }
                }

                //在Active文件夹中找到第一个可用的子文件夹并创建
                for (int i = 0; i < 10; i++)
                {
                    // Ten names, RaldaLor0 to RaldaLor9; a file with the name also rules it out.
                    string tempName = name + string.Format("{0}", i);
                    string path = Path.Combine(activePath, tempName);
                    if (!(Directory.Exists(path) || File.Exists(path)))
                    {
                        // CreateDirectory also creates Temp\RaldaLor and the slot folder when they
                        // are missing, so the first call works on a fresh profile.
                        Directory.CreateDirectory(path);
                        return path;
                    }
                }
            }
            // Also reached when all ten names in the active slot are taken. For example, if both
            // slots are full, Temp2 becomes active but full, so this call fails while Temp1 is
            // being deleted, and a later call picks Temp1.
            return "";
        }
        #endregion

        /// <summary>
        /// A recursive delete with every error ignored. Unlike the slot cleanup, it does not reset
        /// file attributes first.
        /// </summary>
        public static void removeDirectoryIgnoreException(string dir)
        {
            if (dir == null || dir.Length <= 0)
            {
                return;
            }
            try
            {
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
            catch (Exception)
            {
            }
        }

        #region 获取特殊文件夹的本地名称
        public static string MyComputerDisplayName
        {
            get
            {
                IntPtr myPIDL = IntPtr.Zero;

                ShellAPI.SHFILEINFO shinfo = new ShellAPI.SHFILEINFO();

                // The shell returns a PIDL for the Computer folder. With SHGFI.PIDL set,
                // SHGetFileInfo reads its first argument as that PIDL and writes the localized
                // display name into shinfo.
                ShellAPI.SHGetSpecialFolderLocation(IntPtr.Zero, ShellAPI.CSIDL.DRIVES, out myPIDL);

                ShellAPI.SHGetFileInfo(myPIDL, 0, ref shinfo, ShellAPI.cbFileInfo, ShellAPI.SHGFI.DISPLAYNAME | ShellAPI.SHGFI.PIDL | ShellAPI.SHGFI.TYPENAME);
                return shinfo.szDisplayName;
            }
        }
        public static string DesktopDisplayName
        {
            get
            {
                IntPtr myPIDL = IntPtr.Zero;

                ShellAPI.SHFILEINFO shinfo = new ShellAPI.SHFILEINFO();

                // Same PIDL lookup as above, for the Desktop folder.
                ShellAPI.SHGetSpecialFolderLocation(IntPtr.Zero, ShellAPI.CSIDL.DESKTOP, out myPIDL);

                ShellAPI.SHGetFileInfo(myPIDL, 0, ref shinfo, ShellAPI.cbFileInfo, ShellAPI.SHGFI.DISPLAYNAME | ShellAPI.SHGFI.PIDL | ShellAPI.SHGFI.TYPENAME);
                return shinfo.szDisplayName;
            }
        }

        public static string DisplayNameOfSpecialFile(FileType fileType)
        {
            ShellAPI.CSIDL csidl;
            // Only Desktop and My Computer map to a shell folder. Every other FileType returns ""
            // without any shell call.
            switch (fileType)
            {
                case FileType.SpecialFolderDesktop:
                    csidl = ShellAPI.CSIDL.DESKTOP;
                    break;
                case FileType.SpecialFolderMyComputer:
                    csidl = ShellAPI.CSIDL.DRIVES;
                    break;
                default:
                    return "";
            }

            IntPtr myPIDL = IntPtr.Zero;

            ShellAPI.SHFILEINFO shinfo = new ShellAPI.SHFILEINFO();

            ShellAPI.SHGetSpecialFolderLocation(IntPtr.Zero, csidl, out myPIDL);

            ShellAPI.SHGetFileInfo(myPIDL, 0, ref shinfo, ShellAPI.cbFileInfo, ShellAPI.SHGFI.DISPLAYNAME | ShellAPI.SHGFI.PIDL | ShellAPI.SHGFI.TYPENAME);
            return shinfo.szDisplayName;
        }
        #endregion

        #region 获取系统库目录
        public static string GetPathOfSpecialFolder(FileType fileType)
        {
            bool needFolderPath = false;
            // Contacts marks "no case matched" because no case assigns it. An unlisted FileType
            // therefore skips the fallback and returns "", since Directory.Exists("") is false.
            KnownFolder kType = KnownFolder.Contacts;
            string retPath = "";
            try
            {
                switch (fileType)
                {
                    case FileType.SpecialFolderDesktop:
                        kType = KnownFolder.Desktop;
                        retPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                        break;
                    case FileType.SpecialFolderMyDocuments:
                        kType = KnownFolder.Documents;
                        retPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                        break;
                    case FileType.SpecialFolderMyMusic:
                        kType = KnownFolder.Music;
                        retPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                        break;
                    case FileType.SpecialFolderMyVideos:
                        kType = KnownFolder.Videos;
                        retPath = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                        break;
                    case FileType.SpecialFolderMyPictures:
                        kType = KnownFolder.Pictures;
                        retPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                        break;
                    case FileType.SpecialFolderMyDownloads:
                        kType = KnownFolder.Downloads;
                        // Environment.SpecialFolder has no Downloads member, so the path is built
                        // under the user profile. A relocated Downloads folder then fails the
                        // existence test below and takes the KnownFolders fallback.
                        retPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                        break;
                }
            }
            catch
            {
                needFolderPath = true;
            }

            //获取失败 或者 路径不存在
            if (needFolderPath || !Directory.Exists(retPath))
            {
                // The fallback runs when the Environment lookup threw or gave a folder that does
                // not exist. retPath is cleared first, so a failed fallback yields "" rather than
                // the stale path.
                if (kType != KnownFolder.Contacts)
                {
                    retPath = "";
                    try
                    {
                        var path = KnownFolders.GetPath(kType);
                        if (Directory.Exists(path))
                        {
                            retPath = path;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return retPath;
        }
        #endregion


        public static string GetConverterAppDataPath()
        {
            try
            {
                // ApplicationData.Current needs package identity. When it throws, the user's
                // roaming AppData folder is used instead, so the result can point to either place.
                return Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "VideoConverter");
            }
            catch (Exception)
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VideoConverter");
            }
        }

        public static string GetAppFFMpegBinPath()
        {
            // Resolved against the application's base directory, not the current working
            // directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpegbin");
        }
    }
}
