using RaldaLor.Utils;

namespace RaldaLor.Models
{
    /// <summary>
    /// Normal means unsorted; DisplayText then shows no arrow.
    /// </summary>
    public enum FileListViewSortDirection
    {
        Normal,
        Ascending,
        Descending
    }

    /// <summary>
    /// A file list column header: title, sort property and sort direction (shown as an arrow)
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
                // DisplayText depends on Direction, so its change is raised as well, and only when
                // Direction really changed.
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
                        // Example: header "Name" with Ascending shows "Name ▲".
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
