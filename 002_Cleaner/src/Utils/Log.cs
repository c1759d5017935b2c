/*
 * Wraps one NLog logger for the app and packs the log folder, plus optional extra files, into a
 * password-protected AES-256 zip. writelog masks the current Windows user name before writing at
 * Info level. GetLogFile and GetLogFiles differ only in taking one extra file or a list. Both
 * rebuild debug.zip under the RaldaLor folder in roaming app data and return its path, or an empty
 * string when the log folder is missing or anything fails.
 */
using Cleaner.Properties;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cleaner.Utils
{
    /// <summary>
    /// 日志
    /// </summary>
    public class Log
    {

        public static NLog.Logger Instance { get; private set; }

        static Log()
        {
            // Reapplies the current NLog configuration to existing loggers before taking the
            // logger named after this class; the static constructor runs before first use, so
            // Instance is ready for writelog.
            NLog.LogManager.ReconfigExistingLoggers();
            Instance = NLog.LogManager.GetCurrentClassLogger();
        }

        public static void writelog(string logStr)
        {
            String username = Environment.UserName;
            string mlogStr = logStr;
            // Every occurrence of the user name is replaced with sechide, case-sensitively, so a
            // path under the user's profile folder is logged with sechide in place of the name.
            if (mlogStr.Contains(username))
            {
                mlogStr = mlogStr.Replace(username, "sechide");
            }

            Instance.Info(mlogStr);
        }

        /// <summary>
        /// 获取打包之后的文件
        /// </summary>
        /// <returns></returns>
        public static string GetLogFile(string sampleFile)
        {
            string filepath = "";
            try
            {
                string appdatapath = System.IO.Path.Combine(Environment.GetEnvironmentVariable("AppData"), "RaldaLor");
                string logdatapath = System.IO.Path.Combine(appdatapath, "log");
                if (System.IO.Directory.Exists(logdatapath))
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        filepath = System.IO.Path.Combine(appdatapath, "debug.zip");
                        if (System.IO.File.Exists(filepath))
                        {
                            System.IO.File.Delete(filepath);
                        }
                        zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                        zip.Password = "<zip-password>";
                        zip.AddDirectory(logdatapath);
                        // The extra file is stored under an archive folder inside the zip, beside
                        // the contents of the log folder.
                        if (sampleFile != null && sampleFile.Length > 0 && System.IO.File.Exists(sampleFile))
                        {
                            zip.AddFile(sampleFile, "archive");
                        }

                        zip.Save(filepath);
                    }

                }
            }
            catch (Exception)
            {

            }

            // filepath is assigned before saving, so this existence check is what separates a
            // saved archive from a failed attempt.
            if (filepath.Length > 0 && System.IO.File.Exists(filepath))
            {
                return filepath;
            }
            return "";
        }


        public static string GetLogFiles(List<string> sampleFiles)
        {
            string filepath = "";
            try
            {
                string appdatapath = System.IO.Path.Combine(Environment.GetEnvironmentVariable("AppData"), "RaldaLor");
                string logdatapath = System.IO.Path.Combine(appdatapath, "log");
                if (System.IO.Directory.Exists(logdatapath))
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        filepath = System.IO.Path.Combine(appdatapath, "debug.zip");
                        if (System.IO.File.Exists(filepath))
                        {
                            System.IO.File.Delete(filepath);
                        }
                        zip.Encryption = EncryptionAlgorithm.WinZipAes256;
                        zip.Password = "<zip-password>";
                        zip.AddDirectory(logdatapath);
                        if (sampleFiles != null && sampleFiles.Count() > 0)
                        {

                            foreach (var item in sampleFiles)
                            {
                                if (System.IO.File.Exists(item))
                                {
                                    string entryDir = "archive";
                                    int n = 1;
                                    // Name clashes move the file into numbered folders. For
                                    // example, the first a.txt goes to archive, the second to
                                    // archive/1 and the third to archive/2.
                                    while (zip.ContainsEntry(entryDir + "/" + System.IO.Path.GetFileName(item)))
                                    {
                                        entryDir = "archive/" + n++;
                                    }
                                    zip.AddFile(item, entryDir);
                                }
                            }
                        }

                        zip.Save(filepath);
                    }

                }
            }
            catch (Exception)
            {

            }

            if (filepath.Length > 0 && System.IO.File.Exists(filepath))
            {
                return filepath;
            }
            return "";
        }
    }
}
