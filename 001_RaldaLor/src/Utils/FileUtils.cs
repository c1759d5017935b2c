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
        /// 文件大小（字节），文件不存在或无法读取时为 0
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
        /// 扩展名（带点），没有时为 ""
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
        /// 删除文件或文件夹（含只读项）；失败时抛出异常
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
        /// 以关联程序打开文件
        /// </summary>
        public static void OpenFile(string file)
        {
            UtilManager.OpenFile(file);
        }

        /// <summary>
        /// 在资源管理器中打开文件夹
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
        /// 在资源管理器中选中文件
        /// </summary>
        public static void SelectFileInExplore(string file)
        {
            UtilManager.OpenFileInExplore(file, true);
        }

        /// <summary>
        /// 文件夹中可用的完整路径："name.ext"，然后 "name 2.ext" 到 "name 99.ext"；目录或名称为空、或都被占用时为 ""
        /// </summary>
        public static string getValidFileName(string dir, string name, string ext)
        {
            string validName = CompressImageUtils.getValidFileNameInFolder(dir, name, ext);
            return validName == "" ? "" : Path.Combine(dir, validName);
        }

        /// <summary>
        /// 压缩后 PDF 的输出路径
        /// </summary>
        public static string getPDFFileName(string dir, string fileName)
        {
            return getValidFileName(dir, Path.GetFileNameWithoutExtension(fileName), ".pdf");
        }
    }
}
