using RaldaLor.Utils;

namespace RaldaLor.Models
{
    /// <summary>
    /// The place being viewed: a folder on disk, or an archive in it and a path inside the archive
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
        /// The full path of the archive; "" when there is none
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
        /// The path the address bar shows: the folder, or "archive name\path inside"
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
