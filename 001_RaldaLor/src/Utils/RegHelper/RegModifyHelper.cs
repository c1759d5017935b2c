/*
 * Changes the registry by running reg.exe and regini.exe inside a hidden cmd.exe, rather than by
 * writing through RegistryKey. The RegistryKey extension methods first turn a key's full name into
 * the short-root path that reg.exe accepts. They then pass plain paths to SetValueCore or
 * DeleteSubKeyCore, which split the work into batches of up to eight commands. Each batch is
 * joined with " & " into one cmd.exe call, and the batches run in parallel. Every public call
 * blocks until all of its processes have exited. Permission resets write a temporary regini script
 * into the packaged app's local cache folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;

namespace RaldaLor.Utils.RegHelper
{
    /// <summary>
    /// 此功能为修改注册表，需管理员权限！
    /// </summary>
    internal static class RegModifyHelper
    {
        /// <summary>
        /// Maps the root names found in RegistryKey.Name to the short forms used on the reg.exe
        /// command line. Any root not listed here makes GetCommandKey return an empty string, and
        /// callers then do nothing.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> regKeyMap = new Dictionary<string, string>()
        {
            ["HKEY_CLASSES_ROOT"] = "HKCR",
            ["HKEY_CURRENT_USER"] = "HKCU",
            ["HKEY_LOCAL_MACHINE"] = "HKLM",
            ["HKEY_USERS"] = "HKU",
            ["HKEY_CURRENT_CONFIG"] = "HKCC"
        };

        /// <summary>
        /// 打包应用临时文件夹地址
        /// </summary>
        static string TempFolderPath
        {
            get
            {
                // Reads ApplicationData.Current, so the app must be running with a package
                // identity.
                return ApplicationData.Current.LocalCacheFolder.Path;
            }
        }

        /// <summary>
        /// 创建注册表项
        /// </summary>
        /// <param name="registryKey">任意继承于此注册表项的所有子注册表项</param>
        /// <param name="subKeys"></param>
        internal static void CreateSubKeyEx(this Microsoft.Win32.RegistryKey registryKey, string[] subKeys)
        {
            // Each relative subkey is joined to the key's command path. For example, key
            // HKEY_CURRENT_USER\Software with subkey "A" becomes "HKCU\Software\A".
            string baseKey = GetCommandKey(registryKey);
            if (string.IsNullOrEmpty(baseKey))
            {
                return;
            }
            CreateSubKeyEx(subKeys.Select(c => string.Format(@"{0}\{1}", baseKey, c)).ToArray());
        }

        /// <summary>
        /// 创建注册表项
        /// </summary>
        /// <param name="registryKey">任意继承于此注册表项的所有子注册表项</param>
        /// <param name="subKey"></param>
        /// <returns></returns>
        internal static Microsoft.Win32.RegistryKey CreateSubKeyEx(this Microsoft.Win32.RegistryKey registryKey, string subKey)
        {
            string baseKey = GetCommandKey(registryKey);
            if (string.IsNullOrEmpty(baseKey))
            {
                return null;
            }
            // The key is created by reg.exe first and then reopened through RegistryKey.
            // OpenSubKey(string) opens it read-only and gives null if the key still does not
            // exist.
            CreateSubKeyEx(baseKey + @"\" + subKey);
            try
            {
                return registryKey.OpenSubKey(subKey);
            }
            catch
            {

            }
            // Both a failed open and an unmappable root end in null, so callers must check for it.
            return null;
        }

        /// <summary>
        /// 删除注册表项，请右键-以管理员身份运行
        /// </summary>
        /// <param name="registryKeys"></param>
        /// <param name="removePermission">尝试移除权限</param>
        internal static void DeleteEx(Microsoft.Win32.RegistryKey[] registryKeys, bool removePermission = false)
        {
            foreach (var item in registryKeys)
            {
                // The path is not checked for emptiness here, unlike in the extension methods.
                string baseKey = GetCommandKey(item);
                DeleteSubKeyEx(baseKey);
                try
                {
                    // Tries to open a subkey named by the key's full name beneath the key itself.
                    // A non-null result with removePermission set leads to a regini permission
                    // reset and a second delete. A null result disposes the passed key.
                    using var _item = item.OpenSubKey(item.Name, false);
                    if (removePermission && _item != null)
                    {
                        RemovePermission(baseKey);
                        DeleteSubKeyEx(baseKey);
                    }
                    if (_item == null)
                    {
                        item.Dispose();
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// 删除注册表项(子项)，请右键-以管理员身份运行
        /// </summary>
        /// <param name="registryKey">任意继承于此注册表项的所有子注册表项</param>
        /// <param name="subKey"></param>
        /// <param name="removePermission">尝试移除权限</param>
        internal static void DeleteSubKeyEx(this Microsoft.Win32.RegistryKey registryKey, string subKey, bool removePermission = false)
        {

            string baseKey = GetCommandKey(registryKey);
            if (string.IsNullOrEmpty(baseKey))
            {
                return;
            }
            string targetKey = baseKey + @"\" + subKey;
            // The delete is tried once, then regini rewrites the key's permissions and the delete
            // is run again. A key that resisted the first attempt may therefore go on the second.
            DeleteSubKeyEx(targetKey);
            using var _item = registryKey.OpenSubKey(targetKey, false);
            RemovePermission(targetKey);
            DeleteSubKeyEx(targetKey);
        }

        /// <summary>
        /// 删除注册表项(值)，请右键-以管理员身份运行
        /// </summary>
        /// <param name="registryKey">任意继承于此注册表项的所有子注册表项</param>
        /// <param name="valueName"></param>
        internal static void DeleteValueEx(this Microsoft.Win32.RegistryKey registryKey, string valueName)
        {
            // An empty name returns early, because a delete with no value name would remove the
            // whole key instead of one value.
            if (string.IsNullOrEmpty(valueName))
            {
                return;
            }
            string baseKey = GetCommandKey(registryKey);
            if (string.IsNullOrEmpty(baseKey))
            {
                return;
            }
            DeleteValueEx(new(string subKey, string valueName)[] { (baseKey,valueName) });
        }

        /// <summary>
        /// 写入注册表，请右键-以管理员身份运行
        /// </summary>
        /// <param name="registryKey">任意继承于此注册表项的所有子注册表项</param>
        /// <param name="valueName"></param>
        /// <param name="value">值类型为：int，byte[]，string[]，string之一。若值为null，则仅创建注册表项，不添加值</param>
        /// <exception cref="ArgumentException"></exception>
        internal static void SetValueEx(this Microsoft.Win32.RegistryKey registryKey, string valueName, object value)
        {
            // An empty name returns early, so this overload never creates a bare key.
            if (string.IsNullOrEmpty(valueName))
            {
                return;
            }
            string baseKey = GetCommandKey(registryKey);
            if (string.IsNullOrEmpty(baseKey))
            {
                return;
            }
            SetValueEx(baseKey, valueName, value);
        }

        /// <summary>
        /// 写入注册表，请右键-以管理员身份运行
        /// </summary>
        /// <param name="values"></param>
        /// <exception cref="ArgumentException"></exception>
        internal static void SetValueEx(IReadOnlyList<(Microsoft.Win32.RegistryKey registryKey, string valueName, object value)> values)
        {
            if (values is null || values.Count == 0)
            {
                return;
            }
            (string registryKey, string valueName, object value)[] _values = values.Select(c => (registryKey: GetCommandKey(c.registryKey), c.valueName, c.value)).Where(c => !string.IsNullOrEmpty(c.registryKey)).ToArray();
            SetValueCore(_values);
        }

        /// <summary>
        /// 创建注册表项
        /// </summary>
        /// <param name="subKeys"></param>
        internal static void CreateSubKeyEx(params string[] subKeys)
        {
            // A null name and value produce "reg.exe add <key> /f" only, which creates the key
            // without writing any value.
            SetValueCore(subKeys.Select(c => (c: c, valueName: (string?)null, value: (object?)null)).ToArray());
        }

        /// <summary>
        /// 写入注册表，请右键-以管理员身份运行
        /// </summary>
        /// <param name="subKey"></param>
        /// <param name="valueName"></param>
        /// <param name="value">值类型为：int，byte[]，string[]，string之一。若值为null，则仅创建注册表项，不添加值</param>
        /// <exception cref="ArgumentException"></exception>
        internal static void SetValueEx(string subKey, string? valueName, object? value)
        {
            SetValueEx(new[] { (subKey: subKey, valueName: valueName, value: value) });
        }

        /// <summary>
        /// 写入注册表，请右键-以管理员身份运行
        /// </summary>
        /// <param name="values">值类型为：int，byte[]，string[]，string之一。若值为null，则仅创建注册表项，不添加值</param>
        /// <exception cref="ArgumentException"></exception>
        internal static void SetValueEx(IReadOnlyList<(string subKey, string? valueName, object? value)> values)
        {
            SetValueCore(values);
        }

        /// <summary>
        /// 删除注册表项(子项)
        /// </summary>
        /// <param name="subKeys"></param>
        internal static void DeleteSubKeyEx(params string[] subKeys)
        {
            // A null value name makes DeleteSubKeyCore emit no /v, so the whole key and its
            // subtree are deleted.
            DeleteSubKeyCore(subKeys.Select(c => (c, (string?)null)).ToArray());
        }

        /// <summary>
        /// 删除注册表项(值)
        /// </summary>
        /// <param name="subKeys"></param>
        private static void DeleteValueEx(IReadOnlyList<(string subKey, string? valueName)> subKeys)
        {
            // Entries with an empty name are filtered out here too, so a value delete can never
            // turn into a key delete.
            DeleteSubKeyCore(subKeys.Where(c => !string.IsNullOrEmpty(c.valueName)).ToArray());
        }

        /// <summary>
        /// 尝试移除注册表项权限
        /// </summary>
        /// <param name="subKeys"></param>
        internal static void RemovePermission(params string[] subKeys)
        {
            // Paths are handed to regini exactly as given, so they must already be in the form
            // that regini reads.
            RemovePermissionCore(subKeys, TempFolderPath);
        }

        /// <summary>
        /// 写入注册表
        /// </summary>
        /// <param name="values">值类型为：int，byte[]，string[]，string之一。若值为null，则仅创建注册表项，不添加值</param>
        /// <exception cref="ArgumentException"></exception>
        private static void SetValueCore(IReadOnlyList<(string subKey, string? valueName, object? value)> values)
        {
            if (values is null || values.Count == 0)
            {
                return;
            }
            // Task.WaitAll makes the call synchronous. Each group of up to eight commands runs as
            // its own cmd.exe process on the thread pool, so commands in different groups have no
            // fixed order between them.
            Task.WaitAll(GroupByIndex(values).Select(group => Task.Run(() =>
            {
                // The command text after /c is wrapped in one pair of outer quotes, so that cmd
                // treats the chained commands as a single argument.
                StringBuilder stringBuilder = new("/c \"");
                foreach (var item in group)
                {
                    var subKey = item.subKey;
                    var valueName = item.valueName;
                    var value = item.value;

                    string _item = NormalizeParameter(subKey);
                    stringBuilder.Append("reg.exe add ").Append(_item);
                    if (!string.IsNullOrEmpty(valueName))
                    {
                        string _valueName = NormalizeParameter(valueName);
                        if (value == null)
                        {
                            // With a name but a null value, /ve is written, followed by the quoted
                            // name.
                            stringBuilder.Append(" /ve " + _valueName);
                        }
                        else
                        {
                            var (regType, data) = ConvertValueToParameter(value);
                            // The type and data come from ConvertValueToParameter, which has
                            // already quoted the data.
                            stringBuilder.Append(" /v " + _valueName + " /t " + regType + " /d " + data);
                        }
                    }
                    // /f suppresses reg.exe's overwrite prompt, which could never be answered in a
                    // hidden window. The " & " chains the next command in the batch.
                    stringBuilder.Append(" /f & ");
                }
                // Cuts off the final "& " and leaves a trailing space. Two items therefore give /c
                // "reg.exe add ... /f & reg.exe add ... /f ".
                stringBuilder.Length -= 2;
                stringBuilder.Append('\"');
                RunCommand(stringBuilder.ToString());
            })).ToArray());
        }

        /// <summary>
        /// 删除注册表项(指定值)
        /// </summary>
        /// <param name="subKeys"></param>
        private static void DeleteSubKeyCore(IReadOnlyList<(string subKey, string? valueName)> subKeys)
        {
            if (subKeys is null || subKeys.Count == 0)
            {
                return;
            }
            Task.WaitAll(GroupByIndex(subKeys).Select(group => Task.Run(() =>
            {
                StringBuilder stringBuilder = new("/c \"");
                foreach (var item in group)
                {
                    var subKey = item.subKey;
                    var valueName = item.valueName;

                    string _item = NormalizeParameter(subKey);
                    stringBuilder.Append("reg.exe delete ").Append(_item);
                    if (!string.IsNullOrEmpty(valueName))
                    {
                        string _valueName = NormalizeParameter(valueName);
                        stringBuilder.Append(" /v ").Append(_valueName);
                    }
                    // /f skips the delete confirmation prompt.
                    stringBuilder.Append(" /f & ");
                }
                stringBuilder.Length -= 2;
                stringBuilder.Append('\"');
                RunCommand(stringBuilder.ToString());
            })).ToArray());
        }

        /// <summary>
        /// 尝试移除注册表项权限
        /// </summary>
        /// <param name="subKeys"></param>
        /// <param name="tempFileFolder"></param>
        private static void RemovePermissionCore(IReadOnlyList<string> subKeys, string tempFileFolder)
        {
            if (subKeys is null || subKeys.Count == 0)
            {
                return;
            }
            // The regini script has one line per key path, followed by " [7]".
            StringBuilder stringBuilder = new();
            foreach (var item in subKeys)
            {
                stringBuilder.Append(item).AppendLine(" [7]");
            }
            string fileName;
            string filePath;
            // GUID names are drawn again until one is free, so an existing file is never
            // overwritten.
            do
            {
                fileName = Guid.NewGuid().ToString("N") + ".ini";
                filePath = Path.Combine(tempFileFolder, fileName);
            } while (File.Exists(filePath));
            using (var stream = File.CreateText(filePath))
            {
                stream.Write(stringBuilder.ToString());
            }
            // Runs on the calling thread and waits for regini to exit before the script file is
            // removed.
            RunCommand("/c \"regini.exe " + NormalizeParameter(filePath) + "\"");
            try
            {
                // A failed delete is ignored, so a script file may be left in the cache folder.
                File.Delete(filePath);
            }
            catch { }
        }

        private static string NormalizeParameter(string parameter)
        {
            // Surrounding quotes are stripped, then cmd's special characters are escaped with ^.
            // Each remaining quote is then doubled. For example, a&b becomes "a^&b" and then
            // ""a^&b"".
            string escaped = parameter.Trim('\"')
                .Replace("^", "^^")
                .Replace("&", "^&")
                .Replace("|", "^|")
                .Replace("<", "^<")
                .Replace(">", "^>");
            return ('\"' + escaped + '\"').Replace("\"", "\"\"");
        }

        private static T[][] GroupByIndex<T>(IEnumerable<T> collection, int count = 8)
        {
            // Element i goes into group i / count. With 20 items and a count of 8 the group sizes
            // are 8, 8 and 4, kept in input order.
            return collection.Select((c, i) => (c, i)).GroupBy(c => c.i / count).Select(c => c.Select(x => x.c).ToArray()).ToArray();
        }

        /// <summary>
        /// Picks the reg.exe type and data text from the value's runtime type. An int becomes
        /// REG_DWORD in decimal. A byte[] becomes REG_BINARY in lowercase hex, so {0x0A, 0xFF}
        /// gives "0aff". A string[] becomes REG_MULTI_SZ, so {"a","b"} gives a\0b\0\0 with a
        /// literal backslash-zero as the separator.
        /// </summary>
        private static (string regType, string data) ConvertValueToParameter(object value)
        {
            string x = "", y = "";
            if (value is int)
            {
                x = "REG_DWORD";
                y = $"{value}";
            }
            else if (value is Array)
            {
                if (value is byte[] bytes)
                {
                    x = "REG_BINARY";
                    y = bytes.Aggregate(new StringBuilder(), (s, c) => s.AppendFormat("{0:x2}", c)).ToString();
                }
                else if (value is string[] strings)
                {
                    x = "REG_MULTI_SZ";
                    y = strings.Aggregate(new StringBuilder(), (s, c) => s.Append(c).Append("\\0")).Append("\\0").ToString();
                }
                else
                {
                    // Arrays other than byte[] and string[] are refused with an ArgumentException.
                    throw new ArgumentException(nameof(value));
                }
            }
            else
            {
                x = "REG_SZ";
                // Any other type, such as long or bool, is stored as REG_SZ through its ToString
                // text.
                y = value.ToString();
            }
            return (x, NormalizeParameter(y));
        }

        /// <summary>
        /// Turns a key's full name into its reg.exe path. HKEY_LOCAL_MACHINE\SOFTWARE\X gives
        /// HKLM\SOFTWARE\X, and a bare root such as HKEY_CURRENT_USER gives HKCU. An empty name or
        /// an unmapped root gives an empty string.
        /// </summary>
        private static string GetCommandKey(Microsoft.Win32.RegistryKey subKey)
        {
            var _subKey = subKey.Name;
            var rootKey = _subKey.Split('\\').FirstOrDefault();
            if (string.IsNullOrEmpty(rootKey))
            {
                return string.Empty;
            }
            if (!regKeyMap.TryGetValue(rootKey, out var cmdKey))
            {
                return string.Empty;
            }
            // TrimEnd removes any trailing backslash left after the root is replaced.
            return (cmdKey + _subKey.Substring(rootKey.Length)).TrimEnd('\\');
        }

        private static void RunCommand(string cmd)
        {
            try
            {
                // Starts cmd.exe through ShellExecuteEx with the verb "open" and nShow 0.
                SHELLEXECUTEINFO info = new SHELLEXECUTEINFO();
                info.cbSize = Marshal.SizeOf(info);
                info.lpVerb = "open";
                info.lpFile = "cmd.exe";
                info.lpParameters = cmd;
                info.nShow = 0;
                info.fMask = 0x00000040;

                ShellExecuteEx(ref info);

                // Waiting with uint.MaxValue blocks until cmd.exe exits. This is what lets callers
                // treat a return as "commands finished".
                WaitForSingleObject(info.hProcess, uint.MaxValue);
                // Closes the process handle once the wait is over. Any exception along the way is
                // swallowed, so failures go unreported.
                CloseHandle(info.hProcess);
            }
            catch
            { }
        }

        /// <summary>
        /// Passed by ref to ShellExecuteEx, so the field order must match the native structure.
        /// cbSize tells the native side how large the structure is.
        /// </summary>
        struct SHELLEXECUTEINFO
        {
            public int cbSize;
            public uint fMask;
            public IntPtr hwnd;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpVerb;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpFile;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpParameters;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpDirectory;
            public int nShow;
            public IntPtr hInstApp;
            public IntPtr lpIDList;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpClass;
            public IntPtr hkeyClass;
            public uint dwHotKey;
            public IntPtr hIcon;
            public IntPtr hProcess;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int GetCurrentPackageFullName(
        ref int packageFullNameLength,
        ref StringBuilder packageFullName
        );

        /// <summary>
        /// Performs an operation on a specified file.
        /// </summary>
        /// <param name="lpExecInfo"></param>
        /// <returns></returns>
        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern UInt32 WaitForSingleObject(IntPtr hHandle, UInt32 dwMilliseconds);
    }
}
