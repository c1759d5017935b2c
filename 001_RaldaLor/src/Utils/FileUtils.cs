using RaldaLor.Models;
using RaldaLor.Utils.Compress;
using System;
using System.Diagnostics;
using System.IO;

namespace RaldaLor.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// File size in bytes; 0 when the file is missing or cannot be read
        /// </summary>
        public static long GetFileSize(string file)
        {
            try
            {
                return new FileInfo(file).Length;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// The extension with its dot; "" when there is none
        /// </summary>
        public static string GetFileExt(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return "";
            }
            return Path.GetExtension(file);
        }

        /// <summary>
        /// Deletes a file or folder (read-only items too); throws on failure
        /// </summary>
        public static void DeleteFile(string path, FileType type)
        {
            if (type == FileType.File)
            {
                File.SetAttributes(path, FileAttributes.Normal);
                File.Delete(path);
            }
            else
            {
                foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                }
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Opens the file in its associated program
        /// </summary>
        public static void OpenFile(string file)
        {
            UtilManager.OpenFile(file);
        }

        /// <summary>
        /// Opens the folder in Explorer
        /// </summary>
        public static void OpenFileInExplore(string dir)
        {
            if (String.IsNullOrWhiteSpace(dir))
            {
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo("explorer.exe", "\"" + dir + "\""));
            }
            catch
            {

            }
        }

        /// <summary>
        /// Selects the file in Explorer
        /// </summary>
        public static void SelectFileInExplore(string file)
        {
            UtilManager.OpenFileInExplore(file, true);
        }

        /// <summary>
        /// A free full path in the folder: "name.ext", then "name 2.ext" to "name 99.ext"; "" when the folder or name is empty or all are taken
        /// </summary>
        public static string getValidFileName(string dir, string name, string ext)
        {
            string validName = CompressImageUtils.getValidFileNameInFolder(dir, name, ext);
            return validName == "" ? "" : Path.Combine(dir, validName);
        }

        /// <summary>
        /// The output path of a compressed PDF
        /// </summary>
        public static string getPDFFileName(string dir, string fileName)
        {
            return getValidFileName(dir, Path.GetFileNameWithoutExtension(fileName), ".pdf");
        }
    }
}
