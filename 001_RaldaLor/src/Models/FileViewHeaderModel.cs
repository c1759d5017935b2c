using RaldaLor.Utils;

namespace RaldaLor.Models
{
    public enum FileListViewSortDirection
    {
        Normal,
        Ascending,
        Descending
    }

    /// <summary>
    /// 文件列表列头：标题、排序属性及排序方向（显示为箭头）
    /// </summary>
    public class FileViewHeaderModel : BindableBase
    {
        private string _header;
        public string Header
        {
            get { return _header; }
            set { SetProperty(ref _header, value); }
        }

        public string SortProperty { get; set; }

        private FileListViewSortDirection _direction;
        public FileListViewSortDirection Direction
        {
            get { return _direction; }
            set
            {
                if (SetProperty(ref _direction, value))
                {
                    OnPropertyChanged(nameof(DisplayText));
                }
            }
        }

        public string DisplayText
        {
            get
            {
                switch (Direction)
                {
                    case FileListViewSortDirection.Ascending:
                        return Header + " ▲";
                    case FileListViewSortDirection.Descending:
                        return Header + " ▼";
                    default:
                        return Header;
                }
            }
        }
    }
}
