using RaldaLor.Utils;
using System.Collections.ObjectModel;

namespace RaldaLor.Models
{
    public enum MgmtPasswordType
    {
        CachedPassword,
        SavedPassword
    }

    /// <summary>
    /// A recently used archive password (matched by file size); LastUpdateTime is in ticks
    /// </summary>
    public class FilePasswordModel
    {
        public string FileFullName { get; set; }

        public ulong FileSize { get; set; }

        public string Password { get; set; }

        public long LastUpdateTime { get; set; }
    }

    public class FilePasswordModelCollection : ObservableCollection<FilePasswordModel>
    {
    }

    /// <summary>
    /// A password the user saved, with its display name
    /// </summary>
    public class SavedPasswordModel : BindableBase
    {
        private string _password;
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        private string _displayName;
        public string DisplayName
        {
            get { return _displayName; }
            set { SetProperty(ref _displayName, value); }
        }
    }

    public class SavedPasswordModelCollection : ObservableCollection<SavedPasswordModel>
    {
    }
}
