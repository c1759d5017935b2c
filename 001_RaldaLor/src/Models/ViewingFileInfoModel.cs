using RaldaLor.Utils;

namespace RaldaLor.Models
{
    /// <summary>
    /// 当前查看的位置：磁盘文件夹，或其中的压缩包及包内路径
    /// </summary>
    public class ViewingFileInfoModel : BindableBase
    {
        private bool _isViewingArcihiveFile;
        public bool IsViewingArcihiveFile
        {
            get { return _isViewingArcihiveFile; }
            set { SetProperty(ref _isViewingArcihiveFile, value); OnPathChanged(); }
        }

        private string _exploreFileViewPath = "";
        public string ExploreFileViewPath
        {
            get { return _exploreFileViewPath; }
            set { SetProperty(ref _exploreFileViewPath, value ?? ""); OnPathChanged(); }
        }

        private string _archiveFileName = "";
        public string ArchiveFileName
        {
            get { return _archiveFileName; }
            set { SetProperty(ref _archiveFileName, value ?? ""); OnPathChanged(); }
        }

        private string _archiveFileViewPath = "";
        public string ArchiveFileViewPath
        {
            get { return _archiveFileViewPath; }
            set { SetProperty(ref _archiveFileViewPath, value ?? ""); OnPathChanged(); }
        }

        private FileType _curViewingExploreFolderType = FileType.Directory;
        public FileType CurViewingExploreFolderType
        {
            get { return _curViewingExploreFolderType; }
            set { SetProperty(ref _curViewingExploreFolderType, value); }
        }

        /// <summary>
        /// 压缩包的完整路径；没有压缩包时为 ""
        /// </summary>
        public string ArchiveFileFullName
        {
            get
            {
                if (string.IsNullOrEmpty(ArchiveFileName))
                {
                    return "";
                }
                return System.IO.Path.Combine(ExploreFileViewPath, ArchiveFileName);
            }
        }

        /// <summary>
        /// 地址栏显示的路径：文件夹，或 "压缩包名\包内路径"
        /// </summary>
        public string CurDirText
        {
            get
            {
                if (!IsViewingArcihiveFile)
                {
                    return ExploreFileViewPath;
                }
                return ArchiveFileName + "\\" + ArchiveFileViewPath;
            }
        }

        private void OnPathChanged()
        {
            OnPropertyChanged(nameof(ArchiveFileFullName));
            OnPropertyChanged(nameof(CurDirText));
        }
    }
}
