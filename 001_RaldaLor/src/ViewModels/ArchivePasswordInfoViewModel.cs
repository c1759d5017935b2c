/*
 * Builds the list of password suggestions shown to the user by merging two sources resolved from
 * the SimpleIoc container. First come up to three distinct passwords from the cache view model,
 * most recent first, then every saved password with its display name. Each suggestion is an
 * ArchivePasswordInfo whose icon and label are derived from its type and name. LoadPassword must
 * be called to fill or refresh the list, because the constructor does not fill it.
 */
using RaldaLor.Models;
using RaldaLor.Utils;
using Microsoft.WindowsAPICodePack.Dialogs;
using NLog;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System.Windows.Input;
using RaldaLor.Properties;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace RaldaLor.ViewModels
{
    public class ArchivePasswordInfoViewModel : BindableBase
    {
        public class ArchivePasswordInfo
        {
            public string Password { get; set; }
            public string DisplayName { get; set; }
            public MgmtPasswordType PasswordType { get; set; }

            public ImageSource Icon
            {
                get
                {
                    // Types other than cached and saved have no icon.
                    if (PasswordType == MgmtPasswordType.CachedPassword)
                    {
                        return ArchivePasswordInfoViewModel.Recent;
                    } 
                    else if(PasswordType == MgmtPasswordType.SavedPassword)
                    {
                        return ArchivePasswordInfoViewModel.Favorite;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            public string ViewName
            {
                get
                {
                    // A saved entry with a name shows as "[name]" and hides the password text.
                    // Unnamed entries show the password itself, and so do all cached entries,
                    // since they get an empty name.
                    if (!string.IsNullOrWhiteSpace(DisplayName))
                    {
                        return string.Format("[{0}]", DisplayName);
                    }
                    return this.Password;
                }
            }

            public ArchivePasswordInfo(string password, MgmtPasswordType type, string displayName)
            {
                this.Password = password;
                this.DisplayName = displayName;
                this.PasswordType = type;
            }
        }

        /// <summary>
        /// Each access builds a new image from the application's pack resources instead of reusing
        /// one.
        /// </summary>
        public static BitmapImage Recent { get { return new BitmapImage(new Uri("pack://Application:,,,/res/images/recent.png", UriKind.RelativeOrAbsolute)); } }
        public static BitmapImage Favorite { get { return new BitmapImage(new Uri("pack://Application:,,,/res/images/favorite.png", UriKind.RelativeOrAbsolute)); } }

        private ObservableCollection<ArchivePasswordInfo> archivePasswordInfoList = new ObservableCollection<ArchivePasswordInfo>();
        public ObservableCollection<ArchivePasswordInfo> ArchivePasswordInfoList { get { return archivePasswordInfoList; } set { this.archivePasswordInfoList = value; OnPropertyChanged("ArchivePasswordInfoList"); } }

        private ArchiveSavedPasswordViewModel ArchiveSavedPasswordVM
        {
            get
            {
                // Resolved from the container on each access, so this view model reads the same
                // instance the container hands to other callers.
                return SimpleIoc.Default.GetInstance<ArchiveSavedPasswordViewModel>();
            }
        }

        private ArchiveCachedPasswordViewModel ArchiveCachedPasswordVM
        {
            get
            {
                return SimpleIoc.Default.GetInstance<ArchiveCachedPasswordViewModel>();
            }
        }
        public ArchivePasswordInfoViewModel()
        {
           
        }

        public void LoadPassword()
        {
            // Any exception leaves the list holding whatever was added before it.
            try
            {
                this.ArchivePasswordInfoList?.Clear();
                // Sorting newest first and then grouping by password keeps each password once, in
                // the order of its latest use, because GroupBy keeps first-seen order. For
                // example, entries a@7, b@9, a@5, c@3 and d@1 sort to b,a,a,c,d, group to b,a,c,d,
                // and Take(3) gives b,a,c.
                var recentPasswords = (ArchiveCachedPasswordVM.CachedPasswordList.OrderByDescending((t) => { return t.LastUpdateTime; }).GroupBy(t => t.Password).Select(t => t.Key).ToList()).Take(3);
                foreach (var password in recentPasswords)
                {
                    this.ArchivePasswordInfoList.Add(new ArchivePasswordInfo(password, MgmtPasswordType.CachedPassword, ""));
                }

                // All saved passwords are added, even ones already listed from the cache.
                foreach (var item in ArchiveSavedPasswordVM.SavedPasswordList)
                {
                    this.ArchivePasswordInfoList.Add(new ArchivePasswordInfo(item.Password, MgmtPasswordType.SavedPassword, item.DisplayName));
                }
            }
            catch
            {
            }
        }
    }
}
