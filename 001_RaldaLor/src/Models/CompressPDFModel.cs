/*
 * Holds the bindable state of one PDF queued for compression, built on MvvmLight's
 * ObservableObject, whose Set updates a field and raises PropertyChanged only when the value
 * differs. The result path and result size are kept separately for each of the three compression
 * levels. CompressedFilePath and CompressedFileSize read and write whichever slot matches the
 * current CompressionLevel. Changing CompressionLevel therefore announces both again, so views
 * switch to the figures already stored for the new level without anything being recomputed.
 */
namespace RaldaLor.Models
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;

    public class CompressPDFModel : ObservableObject
    {
        string sourcePath;
        string fileName;
        string fileExtName;
        private string compressedDir;
        string fileSize;

        /// <summary>
        /// 压缩后存放的文件夹
        /// </summary>
        public string CompressedDir
        {
            get { return compressedDir; }
            set { Set(ref compressedDir, value); }
        }

        public string FileSize
        {
            get { return fileSize; }
            set { Set(ref fileSize, value); }
        }

        private Utils.CompressionCustomLevel compressionLevel;

        public Utils.CompressionCustomLevel CompressionLevel
        {
            get { return compressionLevel; }
            set
            {
                Set(ref compressionLevel, value);
                // CompressedFileSize and CompressedFilePath depend on the current strength, so they
                // are raised whenever the strength changes.
                this.RaisePropertyChanged(() => CompressedFileSize);
                this.RaisePropertyChanged(() => CompressedFilePath);
            }
        }

        /// <summary>
        /// 文件扩展名
        /// </summary>
        public string FileExtName
        {
            get { return fileExtName; }
            set { Set(ref fileExtName, value); }
        }

        /// <summary>
        /// 源文件地址
        /// </summary>
        public string SourcePath
        {
            get { return sourcePath; }
            set { Set(ref sourcePath, value); }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { Set(ref fileName, value); }
        }

        /// <summary>
        /// 压缩后文件地址
        /// </summary>
        public string CompressedFilePath
        {
            get // 根据客户选择返回具体压缩强度的路径
            {
                // High, Medium and Low each own a separate path slot; any other level value yields
                // an empty string rather than null.
                switch (compressionLevel)
                {
                    case Utils.CompressionCustomLevel.High:
                        return compressedHighPath;
                    case Utils.CompressionCustomLevel.Medium:
                        return compressedMediumPath;
                    case Utils.CompressionCustomLevel.Low:
                        return compressedLowPath;
                    default:
                        return string.Empty;
                }
            }
            set
            {
                // Writes only the slot for the current level. A path stored while High is selected
                // stays hidden after switching to Low until a path is stored for Low. A level
                // matching no case stores nothing but still raises the notification below.
                switch (compressionLevel)
                {
                    case Utils.CompressionCustomLevel.High:
                        compressedHighPath = value;
                        break;
                    case Utils.CompressionCustomLevel.Medium:
                        compressedMediumPath = value;
                        break;
                    case Utils.CompressionCustomLevel.Low:
                        compressedLowPath = value;
                        break;
                }

                // Raised by hand because the value lives in per-level fields rather than in one
                // backing field passed to Set.
                this.RaisePropertyChanged(nameof(CompressedFilePath));
            }
        }

        /// <summary>
        /// 压缩后文件大小
        /// </summary>
        public string CompressedFileSize
        {
            get // 根据客户选择返回具体压缩强度的大小
            {
                // The mapping is inverted in naming: High returns the Min size, Medium the Mid
                // size and Low the Max size.
                switch (compressionLevel)
                {
                    case Utils.CompressionCustomLevel.High:
                        return CompressedMinSize;
                    case Utils.CompressionCustomLevel.Medium:
                        return CompressedMidSize;
                    case Utils.CompressionCustomLevel.Low:
                        return CompressedMaxSize;
                    default:
                        return string.Empty;
                }
            }
            set // 根据客户选择的压缩强度设置对应的数据
            {
                // Example: with High selected, setting "1.2 MB" goes through CompressedMinSize,
                // which raises its own notification, and then CompressedFileSize is raised as
                // well. Switching to Low afterwards reads CompressedMaxSize, which was not
                // touched.
                switch (compressionLevel)
                {
                    case Utils.CompressionCustomLevel.High:
                        CompressedMinSize = value;
                        break;
                    case Utils.CompressionCustomLevel.Medium:
                        CompressedMidSize = value;
                        break;
                    case Utils.CompressionCustomLevel.Low:
                        CompressedMaxSize = value;
                        break;
                }

                // Raised even when the level matched no case and nothing was stored.
                this.RaisePropertyChanged(nameof(CompressedFileSize));
            }
        }

        /// <summary>
        /// 压缩后最小文件大小——自定义
        /// </summary>
        public string CompressedMinSize
        {
            get { return compressedMinSize; }
            set { Set(ref compressedMinSize, value); }
        }

        /// <summary>
        /// 压缩后最大文件大小——自定义
        /// </summary>
        public string CompressedMaxSize
        {
            get { return compressedMaxSize; }
            set { Set(ref compressedMaxSize, value); }
        }

        /// <summary>
        /// 压缩后中等文件大小——自定义
        /// </summary>
        public string CompressedMidSize
        {
            get { return compressedMidSize; }
            set { Set(ref compressedMidSize, value); }
        }


        bool _isFileSelected;
        /// <summary>
        /// 判断文件是否被选中
        /// </summary>
        public bool IsFileSelected
        {
            get { return _isFileSelected; }
            set { Set(ref _isFileSelected, value); }
        }


        bool _isEnable;

        public bool IsEnable
        {
            get { return _isEnable; }
            set { Set(ref _isEnable, value); }
        }


        /// <summary>
        /// 定义压缩状态
        /// </summary>
        private Utils.CompressionStatus compressedStatus;

        public Utils.CompressionStatus CompressedStatus
        {
            get { return compressedStatus; }
            set { Set(ref compressedStatus, value); }
        }

        /// <summary>
        /// Size slots start as empty strings, so each per-level getter returns "" rather than null
        /// before a value is stored.
        /// </summary>
        private string compressedMinSize = string.Empty;
        private string compressedMidSize = string.Empty;
        private string compressedMaxSize = string.Empty;
        private string compressedFilePath = string.Empty;
        private string compressedFileSize = string.Empty;

        /// <summary>
        /// Path slots also start empty; CompressedFilePath reads and writes exactly one of these
        /// three, chosen by the level.
        /// </summary>
        private string compressedHighPath = string.Empty;
        private string compressedMediumPath = string.Empty;
        private string compressedLowPath = string.Empty;

        private object locker = new object();
    }
}
