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
    /// 最近使用的压缩包密码（按文件大小匹配），LastUpdateTime 为 Ticks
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
    /// 用户保存的密码及其显示名称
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
