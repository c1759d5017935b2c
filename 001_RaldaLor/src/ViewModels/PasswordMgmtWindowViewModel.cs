/*
 * Backs a dialog that edits and picks archive passwords from two lists, saved favourites and
 * recently used passwords, both held as private copies of the shared lists. Those shared lists
 * live in view models from the SimpleIoc container. Commands add, edit, delete, reorder and clear
 * entries in the copies and set IsContentEdited, and nothing reaches the shared lists or config
 * until SavePasswordToConfig. Two states drive closing: RequriedPasswordMgmtState is the mode the
 * window was opened for, and CurPasswordMgmtState is the current mode. Finishing in the opened
 * mode closes the window, while finishing in EditPassword after starting in SelectPassword returns
 * to select mode. The view sees closing through IsWinClose and DialogResult.
 */
using RaldaLor.Models;
using RaldaLor.Properties;
using RaldaLor.Utils;
using RaldaLor.Views;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System.Linq;
using System.Windows;

namespace RaldaLor.ViewModels
{
    public class PasswordMgmtWindowViewModel : BindableBase
    {
        /// <summary>
        /// Working copies filled by LoadPasswordLists; every command edits these, and only
        /// SavePasswordLists writes them back to the shared lists.
        /// </summary>
        SavedPasswordModelCollection _savedPasswordList;
        FilePasswordModelCollection _cachedPasswordList;
        SavedPasswordModel _selectedSavedPasswordItem;
        FilePasswordModel _selectedCachedPasswordItem;

        RelayCommand _addNewSavedPasswordCmd;
        RelayCommand _passwordMgmtCmd;
        RelayCommand _savePasswordToConfigCmd;
        RelayCommand _selectPasswordCmd;
        RelayCommand _cancelCmd;
        RelayCommand _clearSavedPasswordCmd;
        RelayCommand _clearCachedPasswordCmd;
        RelayCommand<object> _editSavedPasswordCmd;
        RelayCommand<object> _deleteSavedPasswordCmd;
        RelayCommand<object> _moveupSavedPasswordCmd;
        RelayCommand<object> _movedownSavedPasswordCmd;
        RelayCommand<object> _addCachedToSavedPasswordCmd;
        RelayCommand<object> _deleteCachedPasswordCmd;

        /// <summary>
        /// The required state is the mode the window was opened in, and the current state is the
        /// mode shown now; CloseWindowOrSwitchMgmtState compares the two.
        /// </summary>
        PasswordMgmtWindowState _requriedPasswordMgmtState;
        PasswordMgmtWindowState _curPasswordMgmtState;

        FileViewHeaderModel fileNameHeader;
        FileViewHeaderModel cachedPasswordHeader;
        FileViewHeaderModel displayNameHeader;
        FileViewHeaderModel savedPasswordHeader;
        FileViewHeaderModel actionTakenHeader;

        private ArchiveSavedPasswordViewModel ArchiveSavedPasswordVM
        {
            get
            {
                // Resolves the container's default instance on every access, so this dialog reads
                // and writes the same list that other users of that view model see.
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

        public PasswordMgmtWindowViewModel()
        {
            // The lists are copied first, which needs both archive password view models to be
            // registered already; both states then start in SelectPassword, so by default
            // finishing in select mode closes the window.
            LoadPasswordLists();

            SelectedPassword = "";

            RequriedPasswordMgmtState = PasswordMgmtWindowState.SelectPassword;
            CurPasswordMgmtState = PasswordMgmtWindowState.SelectPassword;
        }

        bool _isWinClose;
        public bool IsWinClose
        {
            get
            {
                return _isWinClose;
            }
            set
            {
                // Raises the change while the value is true, then resets the field without a
                // notification; the next close request therefore goes from false to true again and
                // raises a new change.
                _isWinClose = value;
                OnPropertyChanged("IsWinClose");
                if (IsWinClose)
                {
                    ResetWindowCloseState();
                }
            }
        }

        private void ResetWindowCloseState()
        {
            _isWinClose = false;
        }

        bool? _dialogResult;
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { SetProperty<bool?>(ref _dialogResult, value); }
        }

        public SavedPasswordModelCollection TempSavedPasswordList
        {
            get
            {
                return _savedPasswordList;
            }
            set
            {
                _savedPasswordList = value;
            }
        }

        public FilePasswordModelCollection TempCachedPasswordList
        {
            get
            {
                return _cachedPasswordList;
            }
            set
            {
                _cachedPasswordList = value;
            }
        }

        public SavedPasswordModel SelectedSavedPasswordItem
        {
            get
            {
                return _selectedSavedPasswordItem;
            }
            set
            {
                // Selecting in one list clears the other list's selection, so at most one of the
                // two selections is non-null; clearing to null does not recurse.
                SetProperty<SavedPasswordModel>(ref _selectedSavedPasswordItem, value);
                if (_selectedSavedPasswordItem != null)
                {
                    this.SelectedCachedPasswordItem = null;
                }
            }
        }

        public FilePasswordModel SelectedCachedPasswordItem
        {
            get
            {
                return _selectedCachedPasswordItem;
            }
            set
            {
                SetProperty<FilePasswordModel>(ref _selectedCachedPasswordItem, value);
                if (_selectedCachedPasswordItem != null)
                {
                    this.SelectedSavedPasswordItem = null;
                }
            }
        }

        /// <summary>
        /// Filled only by SelectOnePassword, and read by whoever opened the dialog after it closes
        /// with DialogResult true.
        /// </summary>
        public string SelectedPassword { set; get; }

        public string SavedPasswordListTitle
        {
            get
            {
                // Reads as the label followed by the item count, for example "label (3)" for three
                // saved entries; it is recomputed on every read.
                return string.Format("{0} ({1})", Resources.FavoritePasswordLabDesc, TempSavedPasswordList.Count);
            }
        }

        public string CachedPasswordListTitle
        {
            get
            {
                return string.Format("{0} ({1})", Resources.RecentBtnDesc, TempCachedPasswordList.Count);
            }
        }

        public PasswordMgmtWindowState RequriedPasswordMgmtState
        {
            get
            {
                return _requriedPasswordMgmtState;
            }
            set
            {
                SetProperty<PasswordMgmtWindowState>(ref _requriedPasswordMgmtState, value);
            }
        }

        public PasswordMgmtWindowState CurPasswordMgmtState
        {
            get
            {
                return _curPasswordMgmtState;
            }
            set
            {
                SetProperty<PasswordMgmtWindowState>(ref _curPasswordMgmtState, value);
            }
        }

        public FileViewHeaderModel FileNameHeader
        {
            get
            {
                // Created on first read through the setter, so SetProperty raises a change for the
                // new header; each header starts with Direction Normal and names the model
                // property it sorts by.
                return fileNameHeader ?? (FileNameHeader = new FileViewHeaderModel()
                {
                    Header = Resources.MainWinListHeadName,
                    SortProperty = "FileName",
                    Direction = FileListViewSortDirection.Normal
                });
            }
            set
            {
                SetProperty(ref fileNameHeader, value);
            }
        }

        public FileViewHeaderModel CachedPasswordHeader
        {
            get
            {
                return cachedPasswordHeader ?? (CachedPasswordHeader = new FileViewHeaderModel()
                {
                    Header = Resources.PasswordListHeadDesc,
                    SortProperty = "Password",
                    Direction = FileListViewSortDirection.Normal
                });
            }
            set
            {
                SetProperty(ref cachedPasswordHeader, value);
            }
        }

        public FileViewHeaderModel DisplayNameHeader
        {
            get
            {
                return displayNameHeader ?? (DisplayNameHeader = new FileViewHeaderModel()
                {
                    Header = Resources.DisplayNameListHeadDesc,
                    SortProperty = "DisplayName",
                    Direction = FileListViewSortDirection.Normal
                });
            }
            set
            {
                SetProperty(ref displayNameHeader, value);
            }
        }

        public FileViewHeaderModel SavedPasswordHeader
        {
            get
            {
                return savedPasswordHeader ?? (SavedPasswordHeader = new FileViewHeaderModel()
                {
                    Header = Resources.PasswordListHeadDesc,
                    SortProperty = "Password",
                    Direction = FileListViewSortDirection.Normal
                });
            }
            set
            {
                SetProperty(ref savedPasswordHeader, value);
            }
        }

        public FileViewHeaderModel ActionTakenHeader
        {
            get
            {
                return actionTakenHeader ?? (ActionTakenHeader = new FileViewHeaderModel()
                {
                    Header = Resources.ActionTakenListHeadDesc,
                    SortProperty = "ActionTaken",
                    Direction = FileListViewSortDirection.Normal
                });
            }
            set
            {
                SetProperty(ref actionTakenHeader, value);
            }
        }


        /// <summary>
        /// Set to true by every edit of the temporary lists, and reset by LoadPasswordLists and
        /// SavePasswordLists.
        /// </summary>
        public bool IsContentEdited { set; get; }

        public RelayCommand AddNewSavedPasswordCmd
        {
            get
            {
                // Each command is built once and cached, and its setter can replace it; the
                // can-execute here is always true.
                return _addNewSavedPasswordCmd ?? (_addNewSavedPasswordCmd = new RelayCommand(() =>
                {
                    {
                        AddNewSavedPassword();
                    }
                }, () => CanAddNewSavedPassword));
            }

            set
            {
                _addNewSavedPasswordCmd = value;
            }
        }

        /// <summary>
        /// Opens the password editor for a new favourite and adds the result to the temporary saved
        /// list; any exception is swallowed.
        /// </summary>
        private void AddNewSavedPassword()
        {
            try
            {
                // Only paid users may add favourites; others get the purchase window and nothing
                // is added or tracked.
                if (!CouldUserAddNewSavedPassword())
                {
                    IAPUtils.ShowPurchaseWindows("PasswordMgmtWinAddNew");
                    return;
                }

                SavedPasswordWindow passwordWin = new SavedPasswordWindow();
                // The dialog is owned and centred on the main window only when that window exists
                // and is visible; otherwise it is centred on the screen.
                if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
                {
                    passwordWin.Owner = Application.Current.MainWindow;
                    passwordWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    passwordWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                bool? dialogRes = passwordWin.ShowDialog();
                // The entry is added only when the dialog is accepted and the password is not
                // blank; the display name is passed on as entered, and a null name makes the
                // public overload skip the entry.
                if (dialogRes == true && !string.IsNullOrWhiteSpace(passwordWin.Password))
                {
                    string tempPassword = passwordWin.Password;
                    string tempDisplayName = passwordWin.DisplayName;
                    AddNewSavedPassword(tempPassword, tempDisplayName);
                    OnPropertyChanged("TempSavedPasswordList");
                }
                // Sent whether the dialog was accepted or cancelled.
                GAManager.SendEvent("PasswordMgmtWin", "AddNewSavedPassword", "Times", 1);
            }
            catch { }
        }

        private bool CanAddNewSavedPassword
        {
            get
            {
                return true;
            }
        }

        public RelayCommand PasswordMgmtCmd
        {
            get
            {
                return _passwordMgmtCmd ?? (_passwordMgmtCmd = new RelayCommand(() =>
                {
                    {
                        PasswordMgmt();
                    }
                }, () => CanPasswordMgmt));
            }

            set
            {
                _passwordMgmtCmd = value;
            }
        }

        private void PasswordMgmt()
        {
            // Moves only from SelectPassword to EditPassword; in any other state the command does
            // nothing.
            if (CurPasswordMgmtState == PasswordMgmtWindowState.SelectPassword)
            {
                CurPasswordMgmtState = PasswordMgmtWindowState.EditPassword;
            }
        }

        private bool CanPasswordMgmt
        {
            get
            {
                return true;
            }
        }

        public RelayCommand SavePasswordToConfigCmd
        {
            get
            {
                return _savePasswordToConfigCmd ?? (_savePasswordToConfigCmd = new RelayCommand(() =>
                {
                    {
                        SavePasswordToConfig();
                    }
                }, () => CanSavePasswordToConfig));
            }

            set
            {
                _savePasswordToConfigCmd = value;
            }
        }

        private void SavePasswordToConfig()
        {
            // Writes the temporary lists to the shared view models and their config, then closes
            // the window or returns to select mode, and reports success through DialogResult.
            GAManager.SendEvent("PasswordMgmtWin", "SavePasswordToConfig", "Times", 1);

            SavePasswordLists();
            CloseWindowOrSwitchMgmtState();
            this.DialogResult = true;
        }

        private bool CanSavePasswordToConfig
        {
            get
            {
                return true;
            }
        }

        public RelayCommand SelectPasswordCmd
        {
            get
            {
                return _selectPasswordCmd ?? (_selectPasswordCmd = new RelayCommand(() =>
                {
                    {
                        SelectOnePassword();
                    }
                }, () => CanSelectOnePassword));
            }

            set
            {
                _selectPasswordCmd = value;
            }
        }

        private void SelectOnePassword()
        {
            // Cleared first, so every early return leaves it empty.
            SelectedPassword = "";
            if (SelectedSavedPasswordItem == null && SelectedCachedPasswordItem == null)
            {
                MessageBox.Show("Please select a password from Saved Password or Recent Password.");
                return;
            }
            // The selection setters keep at most one of these non-null, so only one of the
            // assignments takes effect.
            if (SelectedSavedPasswordItem != null)
            {
                SelectedPassword = SelectedSavedPasswordItem.Password;
            }
            if (SelectedCachedPasswordItem != null)
            {
                SelectedPassword = SelectedCachedPasswordItem.Password;
            }
            if (string.IsNullOrWhiteSpace(SelectedPassword))
            {
                MessageBox.Show("The selected password is empty.");
                return;
            }
            // If the window was opened in select mode it closes; if the current state differs from
            // the required one and is EditPassword, the dialog switches back to select mode
            // instead, while DialogResult is still set to true.
            CloseWindowOrSwitchMgmtState();
            this.DialogResult = true;
        }

        private bool CanSelectOnePassword
        {
            get
            {
                return true;
            }
        }

        public RelayCommand CancelCmd
        {
            get
            {
                return _cancelCmd ?? (_cancelCmd = new RelayCommand(() =>
                {
                    {
                        Cancel();
                    }
                }, () => CanCancel));
            }

            set
            {
                _cancelCmd = value;
            }
        }

        /// <summary>
        /// Cancel writes nothing back; edits stay only in the temporary copies, which
        /// LoadPasswordLists rebuilds when returning to select mode.
        /// </summary>
        private void Cancel()
        {
            GAManager.SendEvent("PasswordMgmtWin", "CancelBtn", "Times", 1);

            // Only when an edit session was entered from select mode are the temporary lists
            // rebuilt from the shared ones, which drops the unsaved edits; those setters raise no
            // change, so the lists and titles are announced by hand.
            if (CurPasswordMgmtState != RequriedPasswordMgmtState && CurPasswordMgmtState == PasswordMgmtWindowState.EditPassword)
            {
                LoadPasswordLists();
                SelectedSavedPasswordItem = null;
                SelectedCachedPasswordItem = null;
                OnPropertyChanged("TempSavedPasswordList");
                OnPropertyChanged("TempCachedPasswordList");
                OnPropertyChanged("SavedPasswordListTitle");
                OnPropertyChanged("CachedPasswordListTitle");
            }
            // After the reload this returns to select mode; in the opened mode it closes the
            // window, with DialogResult false in both cases.
            CloseWindowOrSwitchMgmtState();
            this.DialogResult = false;
        }

        private bool CanCancel
        {
            get
            {
                return true;
            }
        }

        public RelayCommand ClearSavedPasswordCmd
        {
            get
            {
                return _clearSavedPasswordCmd ?? (_clearSavedPasswordCmd = new RelayCommand(() =>
                {
                    {
                        ClearSavedPassword();
                    }
                }, () => CanClearSavedPassword));
            }

            set
            {
                _clearSavedPasswordCmd = value;
            }
        }

        private void ClearSavedPassword()
        {
            GAManager.SendEvent("PasswordMgmtWin", "ClearSavedPassword", "Times", 1);

            // Empties only the temporary copy; the shared list keeps its entries until a save.
            TempSavedPasswordList?.Clear();
            IsContentEdited = true;
        }

        private bool CanClearSavedPassword
        {
            get
            {
                // The command is enabled only while a temporary list exists.
                return TempSavedPasswordList != null;
            }
        }

        public RelayCommand ClearCachedPasswordCmd
        {
            get
            {
                return _clearCachedPasswordCmd ?? (_clearCachedPasswordCmd = new RelayCommand(() =>
                {
                    {
                        ClearCachedPassword();
                    }
                }, () => CanClearCachedPassword));
            }

            set
            {
                _clearCachedPasswordCmd = value;
            }
        }

        private void ClearCachedPassword()
        {
            GAManager.SendEvent("PasswordMgmtWin", "ClearCachedPassword", "Times", 1);

            TempCachedPasswordList?.Clear();
            IsContentEdited = true;
        }

        private bool CanClearCachedPassword
        {
            get
            {
                return TempCachedPasswordList != null;
            }
        }

        public RelayCommand<object> EditSavedPasswordCmd
        {
            get
            {
                // Parameterised commands receive the row's item as their argument and are enabled
                // only for the matching model type; null fails the type test as well.
                return _editSavedPasswordCmd ?? (_editSavedPasswordCmd = new RelayCommand<object>((obj) =>
                {
                    EditSavedPassword(obj);
                }, (obj) => CanEditSavedPassword(obj)));
            }

            set
            {
                _editSavedPasswordCmd = value;
            }
        }

        private bool CanEditSavedPassword(object obj)
        {
            if (obj == null || !(obj is SavedPasswordModel))
            {
                return false;
            }
            return true;
        }

        void EditSavedPassword(object obj)
        {
            try
            {
                GAManager.SendEvent("PasswordMgmtWin", "EditSavedPassword", "Times", 1);

                // The item is edited in place in the temporary list, after it becomes the selected
                // saved item, which clears any recent selection.
                var v = obj as SavedPasswordModel;
                if (v != null)
                {
                    this.SelectedSavedPasswordItem = v;
                    SavedPasswordWindow passwordWin = new SavedPasswordWindow();
                    if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
                    {
                        passwordWin.Owner = Application.Current.MainWindow;
                        passwordWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        passwordWin.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    // The editor opens with the current values, and a cancelled dialog or a blank
                    // password leaves the item unchanged.
                    passwordWin.Password = v.Password;
                    passwordWin.DisplayName = v.DisplayName;
                    bool? dialogRes = passwordWin.ShowDialog();
                    if (dialogRes == true && !string.IsNullOrWhiteSpace(passwordWin.Password))
                    {
                        string tempPassword = passwordWin.Password;
                        string tempDisplayName = passwordWin.DisplayName;
                        v.Password = tempPassword;
                        v.DisplayName = tempDisplayName;
                        IsContentEdited = true;
                    }
                }
            }
            catch { }
        }

        public RelayCommand<object> DeleteSavedPasswordCmd
        {
            get
            {
                return _deleteSavedPasswordCmd ?? (_deleteSavedPasswordCmd = new RelayCommand<object>((obj) =>
                {
                    DeleteSavedPassword(obj);
                }, (obj) => CanDeleteSavedPassword(obj)));
            }

            set
            {
                _deleteSavedPasswordCmd = value;
            }
        }

        private bool CanDeleteSavedPassword(object obj)
        {
            if (obj == null || !(obj is SavedPasswordModel))
            {
                return false;
            }
            return true;
        }

        void DeleteSavedPassword(object obj)
        {
            try
            {
                GAManager.SendEvent("PasswordMgmtWin", "DeleteSavedPassword", "Times", 1);

                var v = obj as SavedPasswordModel;
                if (v != null)
                {
                    // Items not found in the temporary list are ignored, so repeated deletes do
                    // nothing.
                    if (TempSavedPasswordList.Contains(v))
                    {
                        TempSavedPasswordList.Remove(v);
                        IsContentEdited = true;
                        OnPropertyChanged("TempSavedPasswordList");
                    }
                }
            }
            catch { }
        }

        public RelayCommand<object> AddCachedToSavedPasswordCmd
        {
            get
            {
                return _addCachedToSavedPasswordCmd ?? (_addCachedToSavedPasswordCmd = new RelayCommand<object>((obj) =>
                {
                    AddCachedToSavedPassword(obj);
                }, (obj) => CanAddCachedToSavedPassword(obj)));
            }

            set
            {
                _addCachedToSavedPasswordCmd = value;
            }
        }

        private bool CanAddCachedToSavedPassword(object obj)
        {
            if (obj == null || !(obj is FilePasswordModel))
            {
                return false;
            }
            return true;
        }

        void AddCachedToSavedPassword(object obj)
        {
            try
            {
                // Unlike the add-new command, the event is sent before the paid-user check, so
                // blocked attempts are counted too.
                GAManager.SendEvent("PasswordMgmtWin", "AddCachedToSavedPassword", "Times", 1);

                if (!CouldUserAddNewSavedPassword())
                {
                    IAPUtils.ShowPurchaseWindows("PasswordMgmtWinAddCache");
                    return;
                }

                var v = obj as FilePasswordModel;
                if (v != null)
                {
                    this.SelectedCachedPasswordItem = v;
                    if (TempCachedPasswordList.Contains(v))
                    {
                        // The display name is passed as an empty string, not null, so the overload
                        // accepts it; the overload then selects the new saved item, which clears
                        // the recent selection made just above.
                        AddNewSavedPassword(v.Password, "");
                        IsContentEdited = true;
                        OnPropertyChanged("TempSavedPasswordList");
                    }
                }
            }
            catch { }
        }


        public RelayCommand<object> MoveUpSavedPasswordCmd
        {
            get
            {
                return _moveupSavedPasswordCmd ?? (_moveupSavedPasswordCmd = new RelayCommand<object>((obj) =>
                {
                    MoveUpSavedPassword(obj);
                }, (obj) => CanMoveUpSavedPassword(obj)));
            }

            set
            {
                _moveupSavedPasswordCmd = value;
            }
        }

        private bool CanMoveUpSavedPassword(object obj)
        {
            if (obj == null || !(obj is SavedPasswordModel))
            {
                return false;
            }
            return true;
        }

        void MoveUpSavedPassword(object obj)
        {
            try
            {
                GAManager.SendEvent("PasswordMgmtWin", "MoveUpSavedPassword", "Times", 1);

                var v = obj as SavedPasswordModel;
                if (v != null)
                {
                    this.SelectedSavedPasswordItem = v;
                    // IndexOf gives -1 for an item not in the list, which the bounds check then
                    // rejects.
                    int curPos = TempSavedPasswordList.IndexOf(v);
                    int nextPos = curPos - 1;
                    // For a list of three, an item at index 2 moves to 1, while an item at index 0
                    // would need index -1, so the top item stays in place.
                    if (curPos >= 0 && nextPos >= 0)
                    {
                        this.TempSavedPasswordList.Move(curPos, nextPos);
                        IsContentEdited = true;
                        OnPropertyChanged("TempSavedPasswordList");
                    }
                }
            }
            catch { }
        }

        public RelayCommand<object> MoveDownSavedPasswordCmd
        {
            get
            {
                return _movedownSavedPasswordCmd ?? (_movedownSavedPasswordCmd = new RelayCommand<object>((obj) =>
                {
                    MoveDownSavedPassword(obj);
                }, (obj) => CanMoveDownSavedPassword(obj)));
            }

            set
            {
                _movedownSavedPasswordCmd = value;
            }
        }

        private bool CanMoveDownSavedPassword(object obj)
        {
            if (obj == null || !(obj is SavedPasswordModel))
            {
                return false;
            }
            return true;
        }

        void MoveDownSavedPassword(object obj)
        {
            try
            {
                GAManager.SendEvent("PasswordMgmtWin", "MoveDownSavedPassword", "Times", 1);

                var v = obj as SavedPasswordModel;
                if (v != null)
                {
                    this.SelectedSavedPasswordItem = v;
                    int curPos = TempSavedPasswordList.IndexOf(v);
                    int nextPos = curPos + 1;
                    // For a list of three, an item at index 1 moves to 2, while the last item at
                    // index 2 would need index 3, which is not below Count, so it stays.
                    if (curPos >= 0 && nextPos < TempSavedPasswordList.Count)
                    {
                        this.TempSavedPasswordList.Move(curPos, nextPos);
                        IsContentEdited = true;
                        OnPropertyChanged("TempSavedPasswordList");
                    }
                }
            }
            catch { }
        }

        public RelayCommand<object> DeleteCachedPasswordCmd
        {
            get
            {
                return _deleteCachedPasswordCmd ?? (_deleteCachedPasswordCmd = new RelayCommand<object>((obj) =>
                {
                    DeleteCachedPassword(obj);
                }, (obj) => CanDeleteCachedPassword(obj)));
            }

            set
            {
                _deleteCachedPasswordCmd = value;
            }
        }

        private bool CanDeleteCachedPassword(object obj)
        {
            if (obj == null || !(obj is FilePasswordModel))
            {
                return false;
            }
            return true;
        }

        void DeleteCachedPassword(object obj)
        {
            try
            {
                GAManager.SendEvent("PasswordMgmtWin", "DeleteCachedPassword", "Times", 1);

                var v = obj as FilePasswordModel;
                if (v != null)
                {
                    // Removal touches only the temporary recent list and is written out only by a
                    // save.
                    if (TempCachedPasswordList.Contains(v))
                    {
                        TempCachedPasswordList.Remove(v);
                        IsContentEdited = true;
                    }
                }
            }
            catch { }
        }

        void CloseWindowOrSwitchMgmtState()
        {
            // Opened in SelectPassword and still there: the window closes. Opened in
            // SelectPassword but now in EditPassword: the dialog returns to select mode and stays
            // open. Any other mismatch leaves both state and window unchanged.
            if (CurPasswordMgmtState == RequriedPasswordMgmtState)
            {
                IsWinClose = true;
            }
            else if (CurPasswordMgmtState == PasswordMgmtWindowState.EditPassword)
            {
                CurPasswordMgmtState = PasswordMgmtWindowState.SelectPassword;
            }
        }

        private bool CouldUserAddNewSavedPassword()
        {
            // Paid status from StoreManager is the only rule for adding favourites; it gates both
            // the add-new and the add-from-recent commands.
            if (StoreManager.Instance.IsPaidUser())
            {
                return true;
            }

            return false;
        }

        private void LoadPasswordLists()
        {
            try
            {
                // New collections are built from new model objects holding the shared values, so
                // edits touch only these copies until a save.
                TempSavedPasswordList = new SavedPasswordModelCollection();
                foreach (var saveItem in ArchiveSavedPasswordVM.SavedPasswordList)
                {
                    SavedPasswordModel tempItem = new SavedPasswordModel();
                    tempItem.Password = saveItem.Password;
                    tempItem.DisplayName = saveItem.DisplayName;
                    TempSavedPasswordList.Add(tempItem);
                }

                TempCachedPasswordList = new FilePasswordModelCollection();
                // Recent passwords are listed newest first by LastUpdateTime; each copy carries
                // only Password, FileSize and FileFullName.
                foreach (var cacheItem in ArchiveCachedPasswordVM.CachedPasswordList.OrderByDescending(t => t.LastUpdateTime))
                {
                    FilePasswordModel tempItem = new FilePasswordModel();
                    tempItem.Password = cacheItem.Password;
                    tempItem.FileSize = cacheItem.FileSize;
                    tempItem.FileFullName = cacheItem.FileFullName;
                    TempCachedPasswordList.Add(tempItem);
                }

                // Reached only when both lists were copied without error; an exception skips it
                // and leaves whatever lists were built so far.
                IsContentEdited = false;
            }
            catch
            {
            }
        }

        private void SavePasswordLists()
        {
            try
            {
                // Each shared list is cleared and refilled from the temporary list in its shown
                // order, so reordering and deletes carry over; SyncToConfig then persists each
                // list.
                ArchiveSavedPasswordVM.SavedPasswordList.Clear();
                foreach (var saveItem in TempSavedPasswordList)
                {
                    ArchiveSavedPasswordVM.SavedPasswordList.Add(saveItem);
                }
                ArchiveSavedPasswordVM.SyncToConfig();

                ArchiveCachedPasswordVM.CachedPasswordList.Clear();
                foreach (var cacheItem in TempCachedPasswordList)
                {
                    ArchiveCachedPasswordVM.CachedPasswordList.Add(cacheItem);
                }
                ArchiveCachedPasswordVM.SyncToConfig();

                // Skipped if any step throws, and the exception is swallowed, so the caller still
                // closes or switches state.
                IsContentEdited = false;
            }
            catch
            {
            }
        }

        public void AddNewSavedPassword(string password, string displayName)
        {
            try
            {
                // A blank password or a null display name adds nothing; an empty display name is
                // allowed.
                if (string.IsNullOrWhiteSpace(password) || displayName == null)
                {
                    return;
                }
                SavedPasswordModel savedPassword = new SavedPasswordModel();
                savedPassword.Password = password;
                savedPassword.DisplayName = displayName;
                this.TempSavedPasswordList.Add(savedPassword);
                IsContentEdited = true;
                // Selecting the new entry also clears any recent-list selection through the
                // setter.
                this.SelectedSavedPasswordItem = savedPassword;
            }
            catch { }
        }

        /// <summary>
        /// remove from saved list
        /// </summary>
        /// <param name="item"></param>
        public void RemoveSavedPassword(SavedPasswordModel item)
        {
            try
            {
                if (item == null)
                {
                    return;
                }
                // Removes only from the temporary copy, so the change reaches the shared list only
                // through SavePasswordLists; a null or missing item does nothing.
                if (this.TempSavedPasswordList.Contains(item))
                {
                    this.TempSavedPasswordList.Remove(item);
                    IsContentEdited = true;
                }
            }
            catch { }
        }
    }
}
