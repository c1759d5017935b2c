using System;
using System.Collections.ObjectModel;

namespace RaldaLor.Models
{
    /// <summary>
    /// One row of the file list: a file or folder on disk, or an entry in an archive (Index is the entry number; -1 for disk items and made-up folders)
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
        /// The name shown; FileName when not set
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
        /// The entry's full name in the archive
        /// </summary>
        public string SourcePath { get; set; } = "";

        /// <summary>
        /// FilePath + "\" + FileName; inside an archive the entry path, so "\" is kept. A drive's FileName is its root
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
    /// A quick link; Intent is the indent level
    /// </summary>
    public class LinkItemModel : FileItemModel
    {
        public int Intent { get; set; }
    }

    public class LinkItemModelCollection : ObservableCollection<LinkItemModel>
    {
    }
}
