/*
 * Static helpers for a cleaner app that turn byte counts into 1024-based unit strings, send files
 * and folders to the Recycle Bin, open Explorer, total folder sizes and check the current user's
 * access rules on folders. GetDirSizeByPath runs HasDeleteOperationPermission on every folder it
 * descends into, so only subtrees that pass that check are counted. The private lock object is
 * shared by the delete and traverse checks, so those two checks run one at a time across threads.
 */
namespace Cleaner.Utils;
using Cleaner;
using Cleaner.Properties;
using System;
using System.Collections.Generic;
using System.IO;

using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Media.Imaging;
using Microsoft.VisualBasic.FileIO;
using Windows.ApplicationModel;

public static class UtilsManager
{
    /// <summary>
    /// Lock shared by HasDeleteOperationPermission and HasTraverseOperationPermission;
    /// HasReadOperationPermission does not take it.
    /// </summary>
    private static object obj = new object();

    public static string GetProductName()
    {
        return Resources.AppDisplayName;
    }

    public static string GetAppVersion()
    {
        // Reads the identity of the installed package, so this works only when the process has
        // package identity; the revision part is left out of the result.
        PackageVersion version = Package.Current.Id.Version;
        return $"{version.Major}.{version.Minor}.{version.Build}";
    }

    public static string GetUUID()
    {
        string uuid = ConfigManager.GetUserUUID();
        // An empty stored UUID triggers one generation, then the value is read back from
        // ConfigManager.
        if (uuid.Length == 0)
        {
            ConfigManager.GenerateUserUUID();
            uuid = ConfigManager.GetUserUUID();
        }
        return uuid;
    }

    /// <summary>
    /// Picks the largest 1024-based unit the value reaches: 1536 is not below 1024 but is below
    /// 1024², so it becomes 1536/1024 = "1.50 KB". Negative values fall into the byte branch.
    /// </summary>
    public static string GetFileSizeString(long lenth)
    {
        double num = 1024.0;
        if ((double)lenth < num)
        {
            return lenth.ToString() + " B";
        }
        if ((double)lenth < Math.Pow(num, 2.0))
        {
            return ((double)lenth / num).ToString("f2") + " KB";
        }
        if ((double)lenth < Math.Pow(num, 3.0))
        {
            return ((double)lenth / Math.Pow(num, 2.0)).ToString("f2") + " MB";
        }
        if ((double)lenth < Math.Pow(num, 4.0))
        {
            return ((double)lenth / Math.Pow(num, 3.0)).ToString("f2") + " GB";
        }
        return ((double)lenth / Math.Pow(num, 4.0)).ToString("f2") + " TB";
    }

    /// <summary>
    /// Same thresholds as GetFileSizeString, so this number joined with GetFileSizeSymbolString's
    /// unit gives the same text.
    /// </summary>
    public static string GetFileSizeValueString(long lenth)
    {
        double num = 1024.0;
        if ((double)lenth < num)
        {
            return lenth.ToString();
        }
        if ((double)lenth < Math.Pow(num, 2.0))
        {
            return ((double)lenth / num).ToString("f2");
        }
        if ((double)lenth < Math.Pow(num, 3.0))
        {
            return ((double)lenth / Math.Pow(num, 2.0)).ToString("f2");
        }
        if ((double)lenth < Math.Pow(num, 4.0))
        {
            return ((double)lenth / Math.Pow(num, 3.0)).ToString("f2");
        }
        return ((double)lenth / Math.Pow(num, 4.0)).ToString("f2");
    }

    public static string GetFileSizeSymbolString(long lenth)
    {
        double num = 1024.0;
        if ((double)lenth < num)
        {
            return " B";
        }
        if ((double)lenth < Math.Pow(num, 2.0))
        {
            return " KB";
        }
        if ((double)lenth < Math.Pow(num, 3.0))
        {
            return " MB";
        }
        if ((double)lenth < Math.Pow(num, 4.0))
        {
            return " GB";
        }
        return " TB";
    }

    public static bool IsEmailValid(string strEmail)
    {
        return Regex.Match(strEmail, "[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\\.[A-Za-z]{2}").Success;
    }

    public static void DeleteFileToRecycleBin(string filepath)
    {
        try
        {
            // .ini files, missing files and files IsNoAccess reports as locked or unreadable are
            // skipped without notice.
            if (Path.GetExtension(filepath) != ".ini" && FileSystem.FileExists(filepath) && !IsNoAccess(filepath))
            {
                // AllDialogs lets the shell show its progress and confirmation dialogs; any
                // exception, including one from a cancelled dialog, is swallowed, so callers get
                // no failure signal.
                FileSystem.DeleteFile(filepath, UIOption.AllDialogs, RecycleOption.SendToRecycleBin);
            }
        }
        catch
        {
        }
    }

    public static void DeleteDirToRecycleBin(string dirpath)
    {
        try
        {
            // The extension test runs on the folder path, so a folder whose name ends in ".ini" is
            // skipped.
            if (Path.GetExtension(dirpath) != ".ini" && FileSystem.DirectoryExists(dirpath))
            {
                FileSystem.DeleteDirectory(dirpath, UIOption.AllDialogs, RecycleOption.SendToRecycleBin);
            }
        }
        catch
        {
        }
    }

    public static bool IsNoAccess(string filePath)
    {
        FileStream ts = null;
        bool result;
        try
        {
            // FileShare.None makes the open fail if any other handle is open, as well as on
            // missing files or denied read access; each failure is reported as "no access".
            ts = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
            result = false;
        }
        catch
        {
            result = true;
        }
        finally
        {
            ts?.Close();
        }
        return result;
    }

    public static void OpenFileInExplore(string file)
    {
        if (string.IsNullOrWhiteSpace(file))
        {
            return;
        }
        try
        {
            string Argument2 = "";
            // Trailing slashes and spaces are removed so "/select" points at the item itself:
            // "C:\a\b.txt\" becomes /select, "C:\a\b.txt", which opens the parent folder with the
            // file highlighted.
            char[] trimChar = new char[3] { '\\', '/', ' ' };
            string path1 = file.TrimEnd(trimChar);
            Argument2 = "/select, \"" + path1 + "\"";
            System.Diagnostics.Process.Start("explorer.exe", Argument2);
        }
        catch
        {
        }
    }

    public static void OpenFolderInExplore(string folder)
    {
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }
        try
        {
            System.Diagnostics.Process.Start("explorer.exe", folder);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns 0 for a missing folder or one that fails the delete check; on cancellation or an
    /// exception it returns whatever it has added so far.
    /// </summary>
    public static long GetDirSizeByPath(string dir, CancellationTokenSource token = null)
    {
        long size = 0L;
        if (!Directory.Exists(dir))
        {
            return size;
        }
        try
        {
            DirectoryInfo totalDir = new DirectoryInfo(dir);
            // Applied at every level of recursion, so a subfolder without a matching Allow-Delete
            // rule adds 0 even when its parent passed.
            if (!HasDeleteOperationPermission(dir))
            {
                return 0L;
            }
            DirectoryInfo[] dirs = totalDir.GetDirectories();
            FileInfo[] files = totalDir.GetFiles();
            DirectoryInfo[] array = dirs;
            foreach (DirectoryInfo directory in array)
            {
                // Cancellation is checked before each subfolder and each file, so a cancelled run
                // yields a partial sum.
                if (token?.IsCancellationRequested == true)
                {
                    break;
                }
                size += GetDirSizeByPath(directory.FullName, token);
            }
            FileInfo[] array2 = files;
            foreach (FileInfo file in array2)
            {
                if (token?.IsCancellationRequested == true)
                {
                    break;
                }
                size += file.Length;
            }
        }
        catch (Exception)
        {
        }
        return size;
    }

    public static bool HasDeleteOperationPermission(string folder)
    {
        lock (obj)
        {
            string currentUserIdentity = Path.Combine(Environment.UserDomainName, Environment.UserName);
            List<FileSystemAccessRule> rules = new DirectoryInfo(folder).GetAccessControl().GetAccessRules(includeExplicit: true, includeInherited: true, typeof(NTAccount)).OfType<FileSystemAccessRule>()
                .Where((FileSystemAccessRule i) => i.IdentityReference.Value == currentUserIdentity)
                .ToList();
            // Any single Allow rule with the Delete bit is enough; Deny rules are not consulted.
            // There is no try here, so exceptions from reading the ACL reach the caller.
            if (rules.Count > 0 && rules.Any((FileSystemAccessRule i) => (i.FileSystemRights & FileSystemRights.Delete) != 0 && i.AccessControlType == AccessControlType.Allow))
            {
                return true;
            }
        }
        return false;
    }

    public static bool HasReadOperationPermission(string folder)
    {
        try
        {
            string currentUserIdentity = Path.Combine(Environment.UserDomainName, Environment.UserName);
            List<FileSystemAccessRule> rules = new DirectoryInfo(folder).GetAccessControl().GetAccessRules(includeExplicit: true, includeInherited: true, typeof(NTAccount)).OfType<FileSystemAccessRule>()
                .Where((FileSystemAccessRule i) => i.IdentityReference.Value == currentUserIdentity)
                .ToList();
            // Tests only the ReadAttributes bit, and unlike the delete check, exceptions give
            // false.
            if (rules.Count > 0 && rules.Any((FileSystemAccessRule i) => (i.FileSystemRights & FileSystemRights.ReadAttributes) != 0 && i.AccessControlType == AccessControlType.Allow))
            {
                return true;
            }
        }
        catch (Exception)
        {
        }
        return false;
    }

    public static bool HasTraverseOperationPermission(string folder)
    {
        lock (obj)
        {
            try
            {
                string currentUserIdentity = Path.Combine(Environment.UserDomainName, Environment.UserName);
                List<FileSystemAccessRule> rules = new DirectoryInfo(folder).GetAccessControl().GetAccessRules(includeExplicit: true, includeInherited: true, typeof(NTAccount)).OfType<FileSystemAccessRule>()
                    .Where((FileSystemAccessRule i) => i.IdentityReference.Value == currentUserIdentity)
                    .ToList();
                // ExecuteFile has the same bit value as Traverse for folders; exceptions give
                // false while the lock is held.
                if (rules.Count > 0 && rules.Any((FileSystemAccessRule i) => (i.FileSystemRights & FileSystemRights.ExecuteFile) != 0 && i.AccessControlType == AccessControlType.Allow))
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
        }
        return false;
    }

    public static BitmapImage GetBitmapImage(string pngName)
    {
        // Builds a relative pack URI into the Images folder of the Cleaner assembly, so the PNG
        // must be built into that assembly as a resource.
        return new BitmapImage(new Uri("/Cleaner;component/Images/" + pngName, UriKind.Relative));
    }
}
