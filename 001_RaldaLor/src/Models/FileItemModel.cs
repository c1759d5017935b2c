using System;
using System.Collections.ObjectModel;

namespace RaldaLor.Models
{
    /// <summary>
    /// 文件列表中的一项：磁盘上的文件/文件夹，或压缩包中的条目（Index 为条目序号，磁盘项及合成的文件夹为 -1）
    /// </summary>
    public class FileItemModel
    {
        public FileItemModel()
        {
        }

        public FileItemModel(string filePath, string fileName, ulong fileSize, DateTime lastWriteTime, FileType fileType, bool isInArchive, int index, string sourcePath)
        {
            FilePath = filePath;
            FileName = fileName;
            FileSize = fileSize;
            LastWriteTime = lastWriteTime;
            FileType = fileType;
            IsInArchive = isInArchive;
            Index = index;
            SourcePath = sourcePath;
        }

        public string FilePath { get; set; } = "";

        public string FileName { get; set; } = "";

        private string _fileDisplayName;
        /// <summary>
        /// 显示名称，未设置时为 FileName
        /// </summary>
        public string FileDisplayName
        {
            get { return _fileDisplayName ?? FileName; }
            set { _fileDisplayName = value; }
        }

        public ulong FileSize { get; set; }

        public DateTime LastWriteTime { get; set; }

        public FileType FileType { get; set; }

        public bool IsInArchive { get; set; }

        public int Index { get; set; } = -1;

        /// <summary>
        /// 压缩包中条目的完整名称
        /// </summary>
        public string SourcePath { get; set; } = "";

        /// <summary>
        /// FilePath + "\" + FileName；压缩包内为条目路径，因此保留 "\"。驱动器的 FileName 即其根目录
        /// </summary>
        public string FullName
        {
            get
            {
                if (string.IsNullOrEmpty(FilePath) || System.IO.Path.IsPathRooted(FileName))
                {
                    return FileName;
                }
                return FilePath.TrimEnd('\\') + "\\" + FileName;
            }
        }
    }

    public class FileItemModelCollection : ObservableCollection<FileItemModel>
    {
    }

    /// <summary>
    /// 快速链接，Intent 为缩进级别
    /// </summary>
    public class LinkItemModel : FileItemModel
    {
        public int Intent { get; set; }
    }

    public class LinkItemModelCollection : ObservableCollection<LinkItemModel>
    {
    }
}
