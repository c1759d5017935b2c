/*
 * Drives a file-manager window that browses either a folder on disk or the inside of an archive
 * opened with SevenZipSharp, and hosts the commands that compress, extract, append, delete and
 * preview. Navigation state sits in ViewingFileInfo (archive mode flag, explore path, archive
 * name, inner path) and in the SevenZipExtractor held by Extractor. The goto methods update that
 * state first and then refill FileList through getFilesInExploreFolder, getFilesInSpecialFolder or
 * getFilesInArchiveFolder. Archive edits close the extractor and rewrite the archive on another
 * thread behind a modal progress window fed by ArchiveManager callbacks; refreshCurrentFileView
 * then opens a new extractor and lists the folder again. Password failures come back as
 * ArchiveOperateionResult values, and FailedAfterAutoFillPassword makes callers retry once with a
 * new extractor.
 */
using RaldaLor.Models;
using RaldaLor.Properties;
using RaldaLor.Utils;
using RaldaLor.Views;
using GalaSoft.MvvmLight.Command;
using ImageMagick;
using Microsoft.WindowsAPICodePack.Dialogs;
using SevenZip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Threading;


namespace RaldaLor.ViewModels
{
    /// <summary>
    /// Inherits SetProperty and OnPropertyChanged from BindableBase. Properties whose setters call
    /// SetProperty notify bindings. Plain auto-properties such as ViewingFileInfo, IsDragJobDoing
    /// and SelectedFileNameHeader do not notify, so a binding to them sees only the value present
    /// when it first reads.
    /// </summary>
    public class MainWindowViewModel : BindableBase
    {

        /// <summary>
        /// The view model owns the extractor stored here. Code must stop using an old reference
        /// once a new value has been assigned, because the setter disposes the previous instance.
        /// </summary>
        private SevenZipExtractor _extractor = null;

        public SevenZipExtractor Extractor
        {
            get
            {
                return _extractor;
            }
            // Disposes the held extractor before storing the new value. Assigning null therefore
            // releases the current extractor without opening another. Callers such as
            // gotoFolderInViewingArchiveFile and refreshCurExtractor rely on this to swap
            // extractors in one step.
            set
            {
                //First release it then new it
                if (_extractor != null)
                {
                    _extractor.Dispose();
                    _extractor = null;
                }
                _extractor = value;
            }
        }

        /// <summary>
        /// Only refreshCurExtractor reads this flag. When it is true, that method stops right after
        /// swapping in a new extractor and does not list the archive folder again.
        /// </summary>
        public bool IsDragJobDoing { get; set; } = false;

        /// <summary>
        /// Resolved once, when the view model is built, from the Downloads special folder through
        /// DirUtils. It is a public field, so changing it later does not notify bindings.
        /// </summary>
        public string AppDefaultFolder = DirUtils.GetPathOfSpecialFolder(FileType.SpecialFolderMyDownloads);
        /// <summary>
        /// KeyCur and IndexCur hold the type-to-select state for FVKeyUp. Key.Return serves as the
        /// "no letter yet" value, because CanFVKeyUp only lets keys from D0 through Z reach
        /// FVKeyUp, so a real key press can never equal it.
        /// </summary>
        private Key KeyCur = Key.Return;
        /// <summary>
        /// A value of -1 makes the next key press in FVKeyUp search from the top of the list
        /// instead of continuing after the current selection.
        /// </summary>
        private int IndexCur = -1;

        /// <summary>
        /// The constructor creates this collection. The listing methods clear and refill it instead
        /// of replacing it whenever it exists, so views bound to FileList keep the same collection
        /// instance.
        /// </summary>
        private FileItemModelCollection _fileList = null;
        public FileItemModelCollection FileList { get { return _fileList; } }
        /// <summary>
        /// Holds the entries of the navigation list. TryUpdateLinkItems clears and rebuilds it
        /// whenever gotoFolderInExplore changes the folder, and once from the constructor.
        /// </summary>
        private LinkItemModelCollection _linkList = null;
        public LinkItemModelCollection LinkList { get { return _linkList; } }

        private List<string> dragTempFolder = new List<string>();

        private FileItemModel _selectedFileItem = null;
        /// <summary>
        /// Every set calls UpdatePreview after SetProperty, even when the same item is assigned
        /// again, so reselecting an item reloads its preview.
        /// </summary>
        public FileItemModel SelectedFileItem
        {
            get { return _selectedFileItem; }
            set
            {
                SetProperty(ref _selectedFileItem, value);
                UpdatePreview();
            }
        }
        /// <summary>
        /// Token source of the preview load that is running. Each new selection cancels it and
        /// replaces it, so an older load that checks its token stops instead of finishing.
        /// </summary>
        private CancellationTokenSource previewCts;

        /// <summary>
        /// Cancels the previous preview load and starts updateSelectedFilePreview with a fresh
        /// token. Because of ConfigureAwait(false), the code after the await may run on a pool
        /// thread, so raising SelectFilePreview and clearing previewCts are sent to the dispatcher.
        /// A load that sees cancellation throws OperationCanceledException, and the empty catch
        /// ends it without raising SelectFilePreview. Being async void, it gives its caller, the
        /// SelectedFileItem setter, nothing to await.
        /// </summary>
        private async void UpdatePreview()
        {
            previewCts?.Cancel();         
            previewCts = null;
            var newCts = new CancellationTokenSource();
            previewCts = newCts;
            try
            {
                await updateSelectedFilePreview(newCts.Token).ConfigureAwait(false);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    OnPropertyChanged(nameof(SelectFilePreview));
                    previewCts = null;
                });
            }catch { }

        }


        /// <summary>
        /// Selects the first item whose FileName equals filename exactly, with case-sensitive ==.
        /// When nothing matches, SelectedFileItem becomes null, and that also clears the preview
        /// through the setter.
        /// </summary>
        public void SetSelectedValue(string filename)
        {
            var list = this.FileList;
            if (list == null) return;

            var item = list.FirstOrDefault(c => c.FileName == filename);
            this.SelectedFileItem = item;

        }

        /// <summary>
        /// Clears the current preview and raises SelectFilePreview at once, so the old image
        /// disappears before any early return. It returns without loading anything for no
        /// selection, a directory, a blank name or path, or a name that ImageUtils.IsImageFile
        /// rejects. Files on disk are decoded directly. Archive entries go through
        /// tryGetFileImageInViewingArchive and get one retry with a new extractor. Cancellation is
        /// passed up to UpdatePreview, other exceptions are swallowed, and the finally resets
        /// IsGetingPreviewImage on every path.
        /// </summary>
        private async Task updateSelectedFilePreview(CancellationToken cancellationToken)
        {
            try
            {
                // The cover starts Collapsed and is asked to be Visible only once an image exists.
                // The property setter then decides whether it really shows.
                this.FilePreviewCoverVisibility = Visibility.Collapsed;
                // Writes the backing field directly because SelectFilePreview has no setter, so
                // change notification has to be raised by hand on the next line.
                _selectFilePreview = null;
                OnPropertyChanged(nameof(SelectFilePreview));
                string fullName = SelectedFileItem?.FullName;
                if (SelectedFileItem == null ||
                    SelectedFileItem?.FileType == FileType.Directory ||
                    string.IsNullOrWhiteSpace(SelectedFileItem?.FileName) ||
                    string.IsNullOrWhiteSpace(fullName) ||
                    !ImageUtils.IsImageFile(SelectedFileItem?.FileName))
                {
                    return;
                }

                // Set only after the early-return checks pass; the finally still clears it on
                // every exit, including the early return.
                this.IsGetingPreviewImage = true;
                if (!this.ViewingFileInfo.IsViewingArcihiveFile)
                {
                    _selectFilePreview = await GetFileImage(fullName, cancellationToken);
                    if (_selectFilePreview != null)
                    {
                        this.FilePreviewCoverVisibility = Visibility.Visible;
                    }
                }
                else
                {
                    var (preview, result) = await tryGetFileImageInViewingArchive(SelectedFileItem, cancellationToken);
                    _selectFilePreview = preview;
                    if (_selectFilePreview != null)
                    {
                        this.FilePreviewCoverVisibility = Visibility.Visible;
                    }
                    // tryGetFileImageInViewingArchive also returns FailedAfterAutoFillPassword for
                    // the HResult it singles out in its catch, so both that case and a failing
                    // cached password reach this retry.
                    if (result == ArchiveOperateionResult.FailedAfterAutoFillPassword)
                    {
                        // GetNewExtractorOfCurrentArchiveFile sleeps on the calling thread between
                        // its attempts. When every attempt fails this adds roughly three seconds
                        // before giving up.
                        var newExtractor = GetNewExtractorOfCurrentArchiveFile();
                        if (newExtractor != null)
                        {
                            // The setter disposes the extractor that failed before the retry below
                            // uses the new one.
                            this.Extractor = newExtractor;
                            var (retryPreview, retryResult) = await tryGetFileImageInViewingArchive(SelectedFileItem, cancellationToken);
                            // If the retry fails, the first attempt's null preview stays. The
                            // retry's result is not passed on to anything.
                            if (retryResult == ArchiveOperateionResult.Success)
                            {
                                _selectFilePreview = retryPreview;
                                if (_selectFilePreview != null)
                                {
                                    this.FilePreviewCoverVisibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Rethrown so UpdatePreview's empty catch ends the superseded load without raising
                // SelectFilePreview. The finally below still resets IsGetingPreviewImage.
                throw;
            }
            catch (Exception)
            {
            }
            finally
            {
                this.IsGetingPreviewImage = false;
            }
        }

        /// <summary>
        /// Only updateSelectedFilePreview writes this field. Bindings learn of changes only through
        /// the explicit OnPropertyChanged calls, because the property exposes no setter.
        /// </summary>
        private BitmapSource _selectFilePreview;
        public BitmapSource SelectFilePreview
        {
            get { return _selectFilePreview; }
        }

        private Visibility _filePreviewCoverVisibility;
        /// <summary>
        /// A request for Visible becomes Collapsed when IAPUtils.IsPaidOrTrialUser accepts the
        /// "PreviewImage" feature, so only users it rejects see the cover over the preview.
        /// Collapsed requests pass through unchanged. Example: updateSelectedFilePreview asks for
        /// Visible for a paid user, and the stored value is Collapsed. If the check throws, the
        /// cover is collapsed as well.
        /// </summary>
        public Visibility FilePreviewCoverVisibility
        {
            get { return _filePreviewCoverVisibility; }
            set
            {
                try
                {
                    var visibility = value;
                    if (visibility == Visibility.Visible)
                    {
                        visibility = IAPUtils.IsPaidOrTrialUser("PreviewImage") ? Visibility.Collapsed : Visibility.Visible;
                    }
                    SetProperty(ref _filePreviewCoverVisibility, visibility);
                }
                catch
                {
                    SetProperty(ref _filePreviewCoverVisibility, Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// Returns a new instance on every read. TryGotoPreviousFolder uses only its FileName, and
        /// getFilesInSpecialFolder adds it as the first entry of the Desktop view.
        /// </summary>
        private static FileItemModel FileItemMyComputer
        {
            get
            {
                return new FileItemModel
                {
                    FilePath = "",
                    FileName = "MyPC",
                    FileType = FileType.SpecialFolderMyComputer
                };
            }
        }
        /// <summary>
        /// Also a new object per read. Its Intent is 1, between the Desktop entry's 0 and the 2
        /// given to library folders and drives in TryUpdateLinkItems.
        /// </summary>
        private static LinkItemModel LinkItemMyComputer
        {
            get
            {
                return new LinkItemModel
                {
                    FilePath = "",
                    FileName = "MyPC",
                    FileType = FileType.SpecialFolderMyComputer,
                    Intent = 1
                };
            }
        }

        /// <summary>
        /// FilePath is the Desktop folder's parent and FileName its last segment. Returns null when
        /// the Desktop path is blank or when anything throws. A Desktop at a drive root has no
        /// Parent, so it also ends up in the catch and gives null.
        /// </summary>
        private static LinkItemModel LinkItemDesktop
        {
            get
            {
                try
                {
                    var desktopDir = DirUtils.GetPathOfSpecialFolder(FileType.SpecialFolderDesktop);
                    if (!string.IsNullOrWhiteSpace(desktopDir))
                    {
                        var dir = new DirectoryInfo(desktopDir);
                        return new LinkItemModel
                        {
                            FilePath = dir.Parent.FullName,
                            FileName = dir.Name,
                            FileType = FileType.SpecialFolderDesktop,
                            Intent = 0
                        };
                     
                    }
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Builds one item per ready drive from DriveInfo.GetDrives. Drives that are not ready,
        /// such as an empty optical drive, are skipped. The display name shows the label and the
        /// first two characters of the drive name. Example: "Data (D:) ".
        /// </summary>
        private static List<FileItemModel> FileItemDrives
        {
            get
            {
                try
                {
                    List<FileItemModel> driveItems = new List<FileItemModel>();
                    // Queried fresh on every read of the property; getFilesInSpecialFolder reads
                    // the property twice in a row, once to test for null and once to enumerate.
                    DriveInfo[] allDrives = DriveInfo.GetDrives();
                    foreach (DriveInfo drive in allDrives)
                    {
                        if (!drive.IsReady) continue;
                        driveItems?.Add(new FileItemModel
                        {
                            FilePath = drive.RootDirectory.FullName,
                            FileName = drive.Name,
                            FileDisplayName = $"{drive.VolumeLabel} ({drive.Name.Substring(0,2)}) ",
                            FileSize = (ulong)drive.TotalSize,
                            FileType = FileType.Drives
                        });
                    }
                    // Any exception during the loop discards the partly built list, so callers get
                    // null instead of some of the drives.
                    return driveItems;
                }catch(Exception e){}

                return null;
            }
        }

        /// <summary>
        /// Drive entries for the navigation list. FilePath stays empty, so FullName depends on
        /// FileName alone. Drives that are not ready, such as an empty optical drive, are skipped.
        /// </summary>
        private static List<LinkItemModel> LinkItemDrives
        {
            get
            {
                try
                {
                    // Each read builds new LinkItemModel instances. TryUpdateLinkItems sets Intent
                    // on the instances it enumerates in its second read, and those are the ones
                    // added to LinkList.
                    List<LinkItemModel> driveItems = new List<LinkItemModel>();
                    DriveInfo[] allDrives = DriveInfo.GetDrives();
                    foreach (DriveInfo drive in allDrives)
                    {
                        if (!drive.IsReady) continue;
                        driveItems?.Add(new LinkItemModel
                        {
                            FilePath = "",
                            FileName = drive.Name,
                            FileDisplayName = $"{drive.VolumeLabel} ({drive.Name.Substring(0, 2)}) ",
                            FileSize = (ulong)drive.TotalSize,
                            FileType = FileType.Drives
                        });
                    }
                    return driveItems;
                }
                catch (Exception e) { }

                return null;
            }
        }

        private string _comments;

        /// <summary>
        /// Name of the entry to reselect once an archive folder listing finishes.
        /// TryGotoPreviousFolder clears it at the start and sets it only before stepping up to a
        /// parent folder inside an archive.
        /// </summary>
        private string _lastName;

        public string Comments
        {
            get { return _comments; }
            // HasComments is updated before the value is stored. A comment made only of whitespace
            // is therefore kept, but reported as absent.
            set
            {
                HasComments = !string.IsNullOrWhiteSpace(value);
                SetProperty(ref _comments, value);
            }
        }

        /// <summary>
        /// TryLinkChanged sets this to false before navigating, so choosing an entry closes the
        /// popup.
        /// </summary>
        private bool isPopupOpen;
        public bool IsPopupOpen
        {
            get
            {
                return this.isPopupOpen;
            }
            set
            {
                SetProperty(ref this.isPopupOpen, value);
            }
        }

        private bool isToolBoxPopupOpen;

        /// <summary>
        /// Set by DropFile while a drop is handled. openAndViewArchiveFile reads it to clear the
        /// cached password and to reject archives with no entries. TryGotoFile reads it to skip
        /// showing a zero-size or special file in the list.
        /// </summary>
        private bool isDragJob;

        private bool hasComments;
        public bool HasComments
        {
            get
            {
                return this.hasComments;
            }
            set
            {
                SetProperty(ref this.hasComments, value);
            }
        }

        /// <summary>
        /// Reset to false before each extraction from an archive. tryOpenFileInViewingArchive sets
        /// it to true when EmbededOpenFileUtils.CheckAndOpenFile returns 0 or 2.
        /// </summary>
        private bool _couldShowRate = false;
        public bool CouldShowRate
        {
            get
            {
                return this._couldShowRate;
            }
            set
            {
                SetProperty(ref this._couldShowRate, value);
            }
        }
        /// <summary>
        /// Must be assigned before UpdateLinkItems runs, because TryUpdateLinkItems reads
        /// IsViewingArcihiveFile and CurViewingExploreFolderType from it.
        /// </summary>
        public ViewingFileInfoModel ViewingFileInfo { get; set; }

        private string fileViewSortPropertyName;
        private FileListViewSortDirection fileViewSortDirection;
        private FileViewHeaderModel fileNameHeader;
        private FileViewHeaderModel fileSizeHeader;
        private FileViewHeaderModel fileDateHeader;
        public FileViewHeaderModel SelectedFileNameHeader { get; set; }

        public FileListViewSortDirection FileViewSortDirection
        {
            get { return this.fileViewSortDirection; }
            set { SetProperty(ref this.fileViewSortDirection, value); }
        }
        public string FileViewSortPropertyName
        {
            get { return this.fileViewSortPropertyName; }
            set { SetProperty(ref this.fileViewSortPropertyName, value); }
        }
        public FileViewHeaderModel FileNameHeader
        {
            // Creates the header through the property setter on first read, so that first read
            // also raises PropertyChanged. SortProperty holds the name passed on for sorting, and
            // Direction starts at Normal; the size and date headers below follow the same pattern.
            get { return this.fileNameHeader ?? (this.FileNameHeader = new FileViewHeaderModel { Header = Properties.Resources.NameListHeadDesc, SortProperty = "FileName", Direction = FileListViewSortDirection.Normal }); }
            set { SetProperty(ref this.fileNameHeader, value); }
        }

        public FileViewHeaderModel FileSizeHeader
        {
            get { return this.fileSizeHeader ?? (this.FileSizeHeader = new FileViewHeaderModel { Header = Properties.Resources.MainWinListHeadSize, SortProperty = "FileSize", Direction = FileListViewSortDirection.Normal }); }
            set { SetProperty(ref this.fileSizeHeader, value); }
        }
        public FileViewHeaderModel FileDateHeader
        {
            get { return this.fileDateHeader ?? (this.FileDateHeader = new FileViewHeaderModel { Header = Properties.Resources.MainWinListHeadDateM, SortProperty = "LastWriteTime", Direction = FileListViewSortDirection.Normal }); }
            set { SetProperty(ref this.fileDateHeader, value); }
        }

        /// <summary>
        /// Swallows any exception from the rebuild. When that happens, LinkList keeps whatever was
        /// added before the failure. gotoFolderInExplore calls this on the dispatcher.
        /// </summary>
        private void UpdateLinkItems(string viewPath)
        {
            try
            {
                TryUpdateLinkItems(viewPath);
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Rebuilds the navigation list in a fixed order: Desktop, MyPC, the five library folders,
        /// then each ready drive, with the ancestors of viewPath placed right after the drive that
        /// contains them, then the visible subfolders of the Desktop. Example: viewing
        /// C:\Users\a\Docs adds drive C:\ followed by Users, a and Docs with Intent 3, 4 and 5,
        /// when GetPreviousModel's result "C:\" matches that drive's FullName.
        /// </summary>
        private void TryUpdateLinkItems(string viewPath)
        {
            LinkList.Clear();
            if (LinkItemDesktop != null)
            {
                LinkList?.Add(LinkItemDesktop);
            }
            if (LinkItemMyComputer != null)
            {
                LinkList?.Add(LinkItemMyComputer);
            }
            // Neither value changes in this method. intentIndex (1) is used for Desktop
            // subfolders, and intentQuickCount (2) for library folders and drives. Ancestor
            // entries count upward from 2, starting at 3.
            int intentIndex = 1;
            int intentQuickCount = 2;
            //Add system default folders into quick navigate
            FileType[] specfiltypeArr = {
                FileType.SpecialFolderMyDownloads,
                FileType.SpecialFolderMyDocuments,
                FileType.SpecialFolderMyMusic,
                FileType.SpecialFolderMyPictures,
                FileType.SpecialFolderMyVideos};
            // A library folder whose path is blank is skipped. A folder at a drive root has a null
            // Parent, which would throw and end the whole rebuild inside UpdateLinkItems' catch.
            foreach (var specfolder in specfiltypeArr)
            {
                var winfolder = DirUtils.GetPathOfSpecialFolder(specfolder);
                if (!string.IsNullOrWhiteSpace(winfolder))
                {
                    var newdir = new DirectoryInfo(winfolder);
                    LinkList?.Add(new LinkItemModel
                    {
                        FilePath = newdir.Parent.FullName,
                        FileName = newdir.Name,
                        FileType = specfolder,
                        Intent = intentQuickCount
                    });
                }
            }
            if (LinkItemDrives != null)
            {
                int intentQuickCountDrive = intentQuickCount;
                string preinDict = "";
                Stack<LinkItemModel> pres = new Stack<LinkItemModel>();
                // Ancestors are computed when viewing an archive or any explore type other than
                // Desktop. In the Desktop view the drives appear without ancestor entries.
                if (ViewingFileInfo.IsViewingArcihiveFile || ViewingFileInfo.CurViewingExploreFolderType != FileType.SpecialFolderDesktop)
                {
                    preinDict = GetPreviousModel(pres, viewPath);
                }
                foreach (var drive in LinkItemDrives)
                {
                    drive.Intent = intentQuickCount;
                    LinkList?.Add(drive);
                    if (!string.IsNullOrWhiteSpace(preinDict) && preinDict.Equals(drive.FullName))
                    {
                        // Enumerating a Stack yields the most recently pushed item first.
                        // GetPreviousModel pushes the deepest folder first, so the folder nearest
                        // the root is listed first. Example: for C:\Users\a\Docs the order is
                        // Users, a, Docs.
                        foreach (var tmp in pres)
                        {
                            tmp.Intent = ++intentQuickCountDrive;
                            LinkList?.Add(tmp);
                        }
                    }
                }
            }

            // Desktop subfolders are read from disk on each rebuild. Hidden folders are skipped,
            // as in the file listings. An error here also ends inside UpdateLinkItems' catch,
            // after everything above has been added.
            string desktopDir = DirUtils.GetPathOfSpecialFolder(FileType.SpecialFolderDesktop);
            if (!string.IsNullOrWhiteSpace(desktopDir))
            {
                var d = new DirectoryInfo(desktopDir);
                var dd = d.GetDirectories();
                foreach (var tmp in dd)
                {
                    if ((tmp.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                    {
                        LinkList?.Add(new LinkItemModel
                        {
                            FilePath = tmp.Parent.FullName,
                            FileName = tmp.Name,
                            FileType = FileType.DirectoryOnDesktop,
                            Intent = intentIndex
                        });
                    }
                }
            }

        }

        /// <summary>
        /// Walks upward from pathCur. At each level it pushes a Directory entry whose FilePath is
        /// the parent and whose FileName is the level's name. It returns the Name of the topmost
        /// level, which for a rooted path is the root itself. Example: "D:\x\y" pushes y, then x,
        /// and returns "D:\". An empty or whitespace pathCur pushes nothing and returns "".
        /// </summary>
        private string GetPreviousModel(Stack<LinkItemModel> pres, string pathCur)
        {
            string preinDict = "";
            string preDict = pathCur;
            if (!string.IsNullOrWhiteSpace(preDict) || Directory.Exists(preDict))
            {
                var preDirInfo = new DirectoryInfo(preDict);
                preinDict = preDirInfo.Name;
                var parentInfo = preDirInfo.Parent;
                if (parentInfo != null)
                {
                    var tmp = new LinkItemModel
                    {
                        FilePath = parentInfo.FullName,
                        FileName = preinDict,
                        FileType = FileType.Directory
                    };
                    pres.Push(tmp);
                    return GetPreviousModel(pres, Directory.Exists(parentInfo.FullName) ? parentInfo.FullName : parentInfo.Name);
                }
                else
                {
                    return preinDict;
                }
            }
            return preinDict;
        }

        /// <summary>
        /// The order matters: both collections and ViewingFileInfo must exist before
        /// UpdateLinkItems("") reads them. An empty path means no ancestor entries are added.
        /// SetProcessRingVisbility(false) starts the view model in the not-busy state.
        /// </summary>
        public MainWindowViewModel()
        {
            this.FilePreviewCoverVisibility = Visibility.Collapsed;
            this._fileList = new FileItemModelCollection();
            this._linkList = new LinkItemModelCollection();
            this.SetProcessRingVisbility(false);
            this.IsGetingPreviewImage = false;
            this.ViewingFileInfo = new ViewingFileInfoModel();
            this.UpdateLinkItems("");

        }

        private AsyncRelayCommand _gotoPreviousFolderCmd;
        public AsyncRelayCommand GotoPreviousFolderCmd
        {
            get
            {
                // Created on first read and then cached; the setter replaces the cached instance.
                // The other command properties below follow the same pattern. Here CanExecute
                // follows IsBusyingNow through CanGotoPreviousFolder.
                if (this._gotoPreviousFolderCmd == null)
                {
                    this._gotoPreviousFolderCmd = new AsyncRelayCommand(() => GotoPreviousFolder(), () => this.CanGotoPreviousFolder());
                }
                return this._gotoPreviousFolderCmd;
            }
            set
            {
                this._gotoPreviousFolderCmd = value;
            }
        }
        
        /// <summary>
        /// Swallows every exception from moving back, so the async command never ends in a faulted
        /// task.
        /// </summary>
        private async Task GotoPreviousFolder()
        {

            try
            {
                await TryGotoPreviousFolder().ConfigureAwait(false);
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Moves one level up. On disk, the Desktop, File and Drives views stop at once. MyPC goes
        /// to the Desktop. Any other view goes to the parent directory, or to MyPC from a drive
        /// root, and the folder just left is then selected. Inside an archive, the root level
        /// closes the archive and shows its containing folder with the archive selected; deeper
        /// levels drop the last segment of the inner path. The finally hides the busy ring on every
        /// exit.
        /// </summary>
        private async Task TryGotoPreviousFolder()
        {

            try
            {
                string lastfName = "";
                // Cleared so that a later archive listing does not reselect a stale name. It is
                // set again only when stepping up inside an archive.
                _lastName = "";
                if (!this.ViewingFileInfo.IsViewingArcihiveFile)
                {
                    if (ViewingFileInfo.CurViewingExploreFolderType == FileType.SpecialFolderDesktop ||
                       ViewingFileInfo.CurViewingExploreFolderType == FileType.File ||
                        ViewingFileInfo.CurViewingExploreFolderType == FileType.Drives)
                    {
                       return;
                    }
                    else if (ViewingFileInfo.CurViewingExploreFolderType == FileType.SpecialFolderMyComputer)
                    {
                        lastfName = FileItemMyComputer.FileName;
                        await gotoFolderInDesktop().ConfigureAwait(false);
                    }
                    else 
                    {
                        DirectoryInfo dirprevInfo = new DirectoryInfo(this.ViewingFileInfo.ExploreFileViewPath);
                        if (!dirprevInfo.Exists)
                        {
                             MessageBox.Show(RaldaLor.Properties.Resources.Msg_FoldNotExistChooseAnother, "", MessageBoxButton.OK);
                            return;
                        }
                        lastfName = dirprevInfo.Name;
                        var dirCur = dirprevInfo.Parent;
                        if (dirCur == null)
                        {
                            if (dirprevInfo.Root.FullName == dirprevInfo.FullName)
                            {
                                gotoFolderInMyComputer();
                            }
                        }
                        else
                        {
                            ViewingFileInfo.ExploreFileViewPath = dirCur.FullName;
                            await gotoFolderInExplore(ViewingFileInfo.ExploreFileViewPath).ConfigureAwait(false);
                        }
                    }
                    // Reselects the folder that was just left. Example: going up from C:\a\b shows
                    // C:\a with "b" selected.
                    SetSelectedValue(lastfName);
                }
                else
                {
                    int backDepth = 0;
                    string filePath = "";
                    if (string.IsNullOrWhiteSpace(ViewingFileInfo.ArchiveFileName))
                    {
                        return;
                    }
                    // An empty inner path means the archive's root is on screen, so going back
                    // leaves the archive altogether.
                    int previousPathLength = ViewingFileInfo.ArchiveFileViewPath.Length;
                    if (previousPathLength <= 0)
                    {
                        lastfName = ViewingFileInfo.ArchiveFileName;
                        if (this.ViewingFileInfo.IsViewingArcihiveFile)
                        {
                            // CloseViewingArchiveFile clears ArchiveFileName, which is why
                            // lastfName was captured from it on the line above.
                            CloseViewingArchiveFile();
                        }
                        ArchiveManager.ClearCurArchiveInfo();
                        await gotoFolderInExplore(ViewingFileInfo.ExploreFileViewPath).ConfigureAwait(false);
                        SetSelectedValue(lastfName);
                        return;
                    }

                    if (previousPathLength > 0)
                    {
                        // Example: the inner path "\a\b\c\" trims to "a\b\c" and splits into three
                        // parts, giving filePath "a\b" and lastfName "c". A single part "a" leaves
                        // filePath "" and lastfName "a".
                        var curFullPath = this.ViewingFileInfo.ArchiveFileViewPath.Trim('\\');
                        var curSubPaths = curFullPath.Split('\\');
                        // Recomputed on the trimmed path so that the length comparison below
                        // ignores leading and trailing backslashes.
                        previousPathLength = curFullPath.Length;
                        backDepth = curSubPaths.Count();
                        if (backDepth > 1)
                        {
                            filePath = curSubPaths[0];
                            for (int i = 1; i < backDepth - 1; i++)
                            {
                                filePath = filePath + "\\" + curSubPaths[i];
                            }
                            lastfName = curSubPaths[backDepth - 1];
                        }
                        else if (backDepth == 1)
                        {
                            lastfName = curSubPaths[backDepth - 1];
                        }
                    }

                    var curFolderPathLength = filePath.Length;
                    // The lengths differ whenever a segment was dropped. Example: an inner path
                    // made only of backslashes trims to empty, both lengths are 0, and the method
                    // does nothing.
                    if (previousPathLength != curFolderPathLength)//Jump to parent folder
                    {
                        // Stored so getFilesInArchiveFolder can reselect the child folder after
                        // its dispatcher pass adds the items. On success it is also selected
                        // directly below.
                        _lastName = lastfName;
                        var bSuccess = await gotoFolderInViewingArchiveFile(filePath).ConfigureAwait(false);
                        if (bSuccess)
                        {
                            SetSelectedValue(lastfName);
                        }
                        return;
                    }
                }
            }
            finally
            {
                SetProcessRingVisbility(false);
            }
        }
        /// <summary>
        /// Disabled while an operation holds the busy flag, which SetProcessRingVisbility(true)
        /// sets.
        /// </summary>
        private bool CanGotoPreviousFolder()
        {
            return !this.IsBusyingNow;
        }


        private RelayCommand<object> _fileAddCmd;
        public RelayCommand<object> FileAddCmd
        {
            get
            {
                if (this._fileAddCmd == null)
                {
                    // The third argument, false, is MvvmLight's keepTargetAlive flag, so the
                    // command refers to its delegates weakly. CanExecute follows IsBusyingNow.
                    this._fileAddCmd = new RelayCommand<object>(obj => this.AddFiles(obj), obj => this.CanAddFiles(obj), false);
                }
                return this._fileAddCmd;
            }
            set
            {
                this._fileAddCmd = value;
            }
        }

        /// <summary>
        /// obj is the view's selected-items list, and OfType drops anything that is not a
        /// FileItemModel. A null or non-list argument leaves fileItems null, which
        /// addNewArchiveFile treats as "compress the whole folder". While an archive is open it
        /// only shows a message.
        /// </summary>
        private void AddFiles(object obj)
        {

            
            List<FileItemModel> fileItems = null;
            var lbox = obj as IList;
            if (lbox != null)
            {
                fileItems = lbox.OfType<FileItemModel>().ToList();
            }



            GAManager.SendEvent("MainWin", "ZipBtn", "Times", 1, true);
            if (!this.ViewingFileInfo.IsViewingArcihiveFile)
            {
                addNewArchiveFile(fileItems);
            }
            else
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_ArchiveInArchive, UtilManager.GetProductName());
            }
        }

        private bool CanAddFiles(object obj)
        {
            return !this.IsBusyingNow;
        }

        /// <summary>
        /// Picks the source entries and a default archive name, then hands both to a modal
        /// ZipWindow. The name defaults to the current folder's name; a single selected item
        /// supplies its own name without extension instead. Example: selecting only "report.zip"
        /// proposes "report" in zip format, while selecting "a.txt" and "b.txt" keeps the folder's
        /// name.
        /// </summary>
        private void addNewArchiveFile(List<FileItemModel> fileItems)
        {
            GAManager.SendEvent("MainWin", "ZipNew", "Times", 1, true);
            string archiveFilename = Path.GetFileName(this.ViewingFileInfo.ExploreFileViewPath);
            Dictionary<string, string> srcFilesDictionary = null;
            bool bArchiveFormatAsZipFile = false;
            if (fileItems != null && fileItems?.Count > 0)
            {
                if (fileItems.Count == 1)
                {
                    var item = fileItems.First();
                    archiveFilename = Path.GetFileNameWithoutExtension(item.FileName);
                    // The comparison ignores case, so any selected ".zip" file switches ZipWindow
                    // to zip format and the target becomes name.zip in the current folder.
                    if (Path.GetExtension(item.FileName).Equals(".Zip", StringComparison.OrdinalIgnoreCase))
                    {
                        bArchiveFormatAsZipFile = true;
                    }
                }
                srcFilesDictionary = this.getSelectedFilesInViewingExploreFolder(this.ViewingFileInfo.ExploreFileViewPath, fileItems);

            }
            else
            {
                srcFilesDictionary = GetAllFilesInViewingExploreFolder(this.ViewingFileInfo.ExploreFileViewPath);
            }


            // An empty folder, a blank folder path, or a selection with no File or Directory items
            // all produce an empty dictionary and stop here with a message.
            if (srcFilesDictionary == null || srcFilesDictionary.Count <= 0)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_FoldEmpty, "", MessageBoxButton.OK);
                return;
            }

     
            // DirUtils.getValidFileNameInFolder supplies the default target path. The zip case
            // overrides it with name.zip, and an explorer context-menu Compress request overrides
            // both with its TargetName.
            string validZipFilepath = DirUtils.getValidFileNameInFolder(this.ViewingFileInfo.ExploreFileViewPath, archiveFilename);
            if (bArchiveFormatAsZipFile)
            {
                validZipFilepath = Path.Combine(this.ViewingFileInfo.ExploreFileViewPath, archiveFilename + ".zip");
            }

            if (App.ExplorerContextMenuParameters != null && 
                App.ExplorerContextMenuParameters.Action == CMAction.Compress)
            {
                validZipFilepath = Path.Combine(this.ViewingFileInfo.ExploreFileViewPath, App.ExplorerContextMenuParameters.TargetName);
            }


            // The dictionary maps names inside the new archive to source paths on disk, with null
            // for directories. ShowDialog blocks until the window closes.
            ZipWindow zipWin = new ZipWindow(bArchiveFormatAsZipFile);
            zipWin.VM.SourceFilesPath = this.ViewingFileInfo.ExploreFileViewPath;
            zipWin.VM.CompressedFilePath = this.ViewingFileInfo.ExploreFileViewPath;
            zipWin.VM.CompressedFileName = validZipFilepath;
            zipWin.VM.srcFilesDictionary = srcFilesDictionary;

            zipWin.Owner = Application.Current.MainWindow;
            zipWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            zipWin.ShowDialog();

        }

        /// <summary>
        /// Appends files the user picks to the open archive. Each file gets a name under the
        /// current inner path; the whole batch is refused if any name already exists. The extractor
        /// is then closed, a worker thread runs the compressor while a modal progress window shows,
        /// and afterwards the view is refreshed and the first added name selected.
        /// </summary>
        private async void addNewFileToExistingArchiveFile()
        {
            if (this.Extractor == null)
            {
                return;
            }
            GAManager.SendEvent("MainWin", "AddBtn", "Times", 1, true);
            // A negative result means the archive's format cannot be written back, so nothing is
            // changed.
            var outFormat = ArchiveUtils.ArchiveInFormatConvertToSupporttedOutFormat(Extractor.Format);
            if (outFormat < 0)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_OptNotSupport);
                return;
            }

            HashSet<string> selectedFileNamesAfterRefresh = new HashSet<string>();
            CommonOpenFileDialog openFileDialog = new CommonOpenFileDialog();
            openFileDialog.Multiselect = true;
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() != CommonFileDialogResult.Ok)
            {
                return;
            }
            // When ArchiveManager.IsSlashAtHeader reports true for this extractor, each in-archive
            // name gets a leading backslash, the same form used by IsFileInArchiveFile and by the
            // extraction paths.
            string sHeader = ArchiveManager.IsSlashAtHeader(Extractor) ? "\\" : "";
            Dictionary<string, string> srcFilesDictionary_append = new Dictionary<string, string>();
            foreach (var fileName in openFileDialog.FileNames)
            {
                string tempName;
                if (this.ViewingFileInfo.ArchiveFileViewPath?.Length > 0)
                {
                    // Example: inner path "docs" and picked file "C:\tmp\a.txt" give "docs\a.txt",
                    // or "\docs\a.txt" with the header slash.
                    tempName = sHeader + Path.Combine(this.ViewingFileInfo.ArchiveFileViewPath, Path.GetFileName(fileName));
                }
                else
                {
                    tempName = sHeader + Path.GetFileName(fileName);
                }
                if (ArchiveUtils.IsFileInArchiveFile(Extractor, tempName))
                {
                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_FileExistInArchive + " " + tempName + ".");
                    return;
                }
                // Keys are names inside the archive and values are source paths on disk, the form
                // CompressFileDictionary receives below.
                srcFilesDictionary_append.Add(tempName, fileName);
                // Only bare file names are kept here, which is what SetSelectedValue compares
                // against FileName after the refresh.
                selectedFileNamesAfterRefresh.Add(Path.GetFileName(fileName));
            }

            if (srcFilesDictionary_append.Count <= 0)
            {
                return;
            }

            // Looked up from ArchiveManager by the archive's full path and passed to
            // CompressFileDictionary together with the new entries.
            string password = ArchiveManager.GetArchivePassword(this.ViewingFileInfo.ArchiveFileFullName);

            GAManager.SendEvent("MainWin", "ZipAppend", "Times", 1, true);

            // The extractor is closed before the compressor writes to the same archive path.
            // Extractor stays null until the refresh at the end creates a new one.
            closeCurrentExtractor();

            modifyprg_win = new ModifyProgressWindow();
            modifyprg_win.modifyPercentText.Text = "0%";
            modifyprg_win.modifyPgb.Width = 255;
            modifyprg_win.Owner = Application.Current.MainWindow;
            modifyprg_win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Runs the compressor on a separate thread so that ShowDialog below can run a nested
            // message loop on the UI thread while the progress callbacks update the window.
            Thread backradThread = new Thread(new ThreadStart(() =>
            {
                SevenZipCompressor modifyCompressor = null;
                try
                {
                    // These handlers are static fields on ArchiveManager. The finally resets them
                    // to null so that a later operation does not report into this window.
                    ArchiveManager._modifyStartHandle = new ArchiveManager.UpdatePercentHandle(this.beginModifyArchive);
                    ArchiveManager._updateModifyPercentHandle = new ArchiveManager.UpdatePercentHandle(this.updateArchiveModifyPercent);
                    ArchiveManager._modifyEndHandle = new ArchiveManager.UpdatePercentHandle(this.endModifyArchive);
                    modifyCompressor = ArchiveManager.CreateCompressor(this.ViewingFileInfo.ArchiveFileFullName, outFormat);
                    modifyCompressor.CompressFileDictionary(srcFilesDictionary_append, this.ViewingFileInfo.ArchiveFileFullName, password);

                }
                catch (Exception e)
                {
                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_FailedToAddFile);
                }
                finally
                {
                    ArchiveManager._modifyStartHandle = null;
                    ArchiveManager._updateModifyPercentHandle = null;
                    ArchiveManager._modifyEndHandle = null;
                    if (modifyCompressor != null)
                    {
                        modifyCompressor = null;
                    }

                    // The window is closed on the dispatcher. It may already be null if
                    // endModifyArchive closed it first.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (modifyprg_win != null)
                        {
                            modifyprg_win.Close();
                            modifyprg_win = null;
                        }
                        return;
                    }));
                }
            }));
            backradThread.Start();
            // If the worker finished and set modifyprg_win to null before this point, ShowDialog
            // is skipped and the method goes straight to the refresh.
            if (modifyprg_win != null)
            {
                modifyprg_win.ShowDialog();
            }

            //Refresh
            var bret = await this.refreshCurrentFileView().ConfigureAwait(false);

            //Select 
            this.SetSelectedValue(selectedFileNamesAfterRefresh.First());

        }

        /// <summary>
        /// Marks the view model busy at once, which disables every command whose CanExecute checks
        /// IsBusyingNow. The ring shows only after ts milliseconds, and only if the view model is
        /// still busy then. Example: a load that ends after 300 ms with the default 1000 never
        /// shows the ring. Passing false clears both the busy flag and the ring immediately.
        /// </summary>
        private void SetProcessRingVisbility(bool isvisible, int ts = 1000)
        {
            if (isvisible)
            {
                this.IsBusyingNow = true;
                Task.Run(async () =>
                {
                    await Task.Delay(ts).ConfigureAwait(false);
                    // The delayed check reads IsBusyingNow as it is at that moment, so a new busy
                    // period that started within the delay also makes the ring appear.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        this.IsRingVisible = this.IsBusyingNow;
                    });
                });


            }
            else
            {
                this.IsBusyingNow = false;
                this.IsRingVisible = false;
            }
        }
        /// <summary>
        /// Most commands' CanExecute returns the negation of this flag, so it acts as the main lock
        /// against starting a second operation.
        /// </summary>
        private bool _isBusyingNow;
        public bool IsBusyingNow
        {
            get
            {
                return _isBusyingNow;
            }
            set
            {
                SetProperty(ref _isBusyingNow, value);
            }
        }

        /// <summary>
        /// Bound to the busy indicator. Only SetProcessRingVisbility changes it: at once when
        /// clearing, after the delay when setting.
        /// </summary>
        private bool _isRingVisible;
        public bool IsRingVisible
        {
            get
            {
                return _isRingVisible;
            }
            set
            {
                SetProperty(ref _isRingVisible, value);
            }
        }


        /// <summary>
        /// Only the first dropped path is considered. If it is an existing archive it is opened
        /// through gotoFile; anything else is ignored. isDragJob stays set while the archive opens
        /// and is cleared on every exit after being set. A failed open offers contact with support
        /// unless the user cancelled the password prompt.
        /// </summary>
        public async Task DropFile(List<string> paths)
        {
            try
            {
                if (paths.Count == 0)
                {
                    return;
                }
                // Set before gotoFile so that openAndViewArchiveFile and TryGotoFile treat this
                // open as a drag.
                this.isDragJob = true;

                int archiveType = -1;
                if (File.Exists(paths[0]) && ArchiveHelps.isArchiveFile(paths[0], out archiveType))
                {
                    GAManager.SendEvent("MainWin", "LaunchArchive", "DragDropOpenArchive", 1, true);
                    var bSuccess = await this.gotoFile(paths[0]).ConfigureAwait(false);
                    if (bSuccess)
                    {
                        this.isDragJob = false;
                        return;
                    }
                    else
                    {
                        if (!ArchiveManager.IsPasswordCancelled)
                        {
                            ZipUtils.askContactSupport("MainWin", paths[0]);
                        }
                        this.isDragJob = false;
                        return;
                    }
                }
                else
                {
                    this.isDragJob = false;
                }
            }
            catch (Exception e)
            {
                this.isDragJob = false;
                return;
            }
        }

        /// <summary>
        /// Variant of the append used for dropped paths. A file is named under the current inner
        /// path. A directory contributes its whole subtree, named relative to its own parent, so it
        /// lands at the archive root under its own name and not under the inner path. Example:
        /// dropping C:\in\pics, which holds a.jpg, adds "pics\a.jpg".
        /// </summary>
        private async Task AddOneFileToExistingArchiveFile(List<string> paths)
        {
            if (this.Extractor == null)
            {
                return;
            }
            HashSet<string> selectedFileNamesAfterRefresh = new HashSet<string>();
            string sHeader = ArchiveManager.IsSlashAtHeader(Extractor) ? "\\" : "";
            Dictionary<string, string> srcFilesDictionary_append = new Dictionary<string, string>();
            var outFormat = ArchiveUtils.ArchiveInFormatConvertToSupporttedOutFormat(Extractor.Format);
            if (outFormat < 0)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_OptNotSupport);
                return;
            }
            foreach (var path in paths)
            {
                if (File.Exists(path))
                {
                    //This is file
                    string tempName;
                    if (this.ViewingFileInfo.ArchiveFileViewPath?.Length > 0)
                    {
                        tempName = sHeader + Path.Combine(this.ViewingFileInfo.ArchiveFileViewPath, Path.GetFileName(path));
                    }
                    else
                    {
                        tempName = sHeader + Path.GetFileName(path);
                    }
                    if (ArchiveUtils.IsFileInArchiveFile(Extractor, tempName))
                    {
                        MessageBox.Show(RaldaLor.Properties.Resources.Msg_FileExistInArchive + " " + tempName + ".");
                        return;
                    }

                    srcFilesDictionary_append.Add(tempName, path);
                    // Here the full in-archive name is recorded, unlike the picker variant, so
                    // SetSelectedValue afterwards compares it against FileName.
                    selectedFileNamesAfterRefresh.Add(tempName);
                }
                else if (Directory.Exists(path))
                {
                    //This is Directory
                    DirectoryInfo d = new DirectoryInfo(path);
                    // Subdirectories are entered with a null source path, and files with their
                    // full path. The dropped directory itself gets no separate key.
                    DirectoryInfo[] dd = d.GetDirectories("*", SearchOption.AllDirectories);
                    foreach (DirectoryInfo tempDI in dd)
                    {
                        var displayName = tempDI.FullName.Replace(d.Parent.FullName + "\\", "");
                        srcFilesDictionary_append.Add(displayName, null);
                        selectedFileNamesAfterRefresh.Add(displayName);
                    }

                    var ff = d.GetFiles("*.*", SearchOption.AllDirectories);
                    foreach (FileInfo tempFI in ff)
                    {
                        var displayName = tempFI.FullName.Replace(d.Parent.FullName + "\\", "");
                        srcFilesDictionary_append.Add(displayName, tempFI.FullName);
                        selectedFileNamesAfterRefresh.Add(displayName);
                    }

                }
            }


            if (srcFilesDictionary_append.Count <= 0)
            {
                return;
            }

            string password = ArchiveManager.GetArchivePassword(this.ViewingFileInfo.ArchiveFileFullName);

            closeCurrentExtractor();

            modifyprg_win = new ModifyProgressWindow();
            modifyprg_win.modifyPercentText.Text = "0%";
            modifyprg_win.modifyPgb.Width = 255;
            modifyprg_win.Owner = Application.Current.MainWindow;
            modifyprg_win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Shown modelessly so that the awaited Task.Run below can proceed. ShowDialog after
            // the await runs only if the window has not been closed yet.
            modifyprg_win.Show();

            await Task.Run(() =>
            {
                SevenZipCompressor modifyCompressor = null;
                try
                {
                    ArchiveManager._modifyStartHandle = new ArchiveManager.UpdatePercentHandle(this.beginModifyArchive);
                    ArchiveManager._updateModifyPercentHandle = new ArchiveManager.UpdatePercentHandle(this.updateArchiveModifyPercent);
                    ArchiveManager._modifyEndHandle = new ArchiveManager.UpdatePercentHandle(this.endModifyArchive);
                    modifyCompressor = ArchiveManager.CreateCompressor(this.ViewingFileInfo.ArchiveFileFullName, outFormat);
                    modifyCompressor.CompressFileDictionary(srcFilesDictionary_append, this.ViewingFileInfo.ArchiveFileFullName, password);

                }
                catch (Exception e)
                {
                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_FailedToAddFile);
                }
                finally
                {
                    ArchiveManager._modifyStartHandle = null;
                    ArchiveManager._updateModifyPercentHandle = null;
                    ArchiveManager._modifyEndHandle = null;
                    if (modifyCompressor != null)
                    {
                        modifyCompressor = null;
                    }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (modifyprg_win != null)
                        {
                            modifyprg_win.Close();
                            modifyprg_win = null;
                        }
                        return;
                    }));
                }
            }).ConfigureAwait(false);

            if (modifyprg_win != null)
            {
                modifyprg_win.ShowDialog();
            }

            //Refresh
            var bret = await this.refreshCurrentFileView().ConfigureAwait(false);

            //Select 
            this.SetSelectedValue(selectedFileNamesAfterRefresh.First());
        }

        private RelayCommand<object> _fileAddCmd2;
        public RelayCommand<object> FileAddCmd2
        {
            get
            {
                if (this._fileAddCmd2 == null)
                {
                    this._fileAddCmd2 = new RelayCommand<object>(obj => this.AddFiles2(obj), obj => this.CanAddFiles2(obj), false);
                }
                return this._fileAddCmd2;
            }
            set
            {
                this._fileAddCmd2 = value;
            }
        }

        /// <summary>
        /// Appending needs an open archive. On disk this only shows a hint.
        /// </summary>
        private void AddFiles2(object obj)
        {

            if (this.ViewingFileInfo.IsViewingArcihiveFile)
            {
                addNewFileToExistingArchiveFile();
            }
            else
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_AddInArchiveCheck, UtilManager.GetProductName());
            }
        }

        private bool CanAddFiles2(object obj)
        {
            return !this.IsBusyingNow;
        }

        private RelayCommand<object> _fileExtractCmd;
        public RelayCommand<object> FileExtractCmd
        {
            get
            {
                if (this._fileExtractCmd == null)
                {
                    this._fileExtractCmd = new RelayCommand<object>(obj => this.ExtractFiles(obj), obj => this.CanExtractFiles(obj), false);
                }
                return this._fileExtractCmd;
            }
            set
            {
                this._fileExtractCmd = value;
            }
        }

        /// <summary>
        /// On disk, exactly one selected item must be an archive file that is not empty.
        /// ArchiveHelps.checkAndShowingUserGuideOrApk may take over special files; otherwise
        /// UnzipWindow extracts everything. Inside an archive, it extracts the selection, or the
        /// whole current inner folder when nothing is selected, and passes the precomputed total
        /// size to UnzipWindow.
        /// </summary>
        private void ExtractFiles(object obj)
        {
            List<FileItemModel> fileItems = null;
            var lbox = obj as IList;
            if (lbox != null)
            {
                fileItems = lbox.OfType<FileItemModel>().ToList();
            }



            GAManager.SendEvent("MainWin", "UnzipBtn", "Times", 1, true);
            if (!this.ViewingFileInfo.IsViewingArcihiveFile)
            {
                // Zero selected items and several selected items both show the same message.
                if (fileItems == null || fileItems.Count != 1)
                {
                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_SelectOneArchive1);
                    return;
                }
                //Select one archive file
                var fileItem = fileItems.First();
                if (fileItem.FileType == FileType.Directory)
                {
                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_SelectOneArchive2);
                    return;
                }
                int archiveType = -1;
                string fullName = fileItem.FullName;
                if (!ArchiveHelps.isArchiveFile(fullName, out archiveType))
                {
                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_SelectOneArchive2);
                    return;
                }
                // A zero-byte archive is rejected with a warning before anything tries to open it.
                if (FileUtils.GetFileSize(fullName) == 0)
                {
                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_ZeroFileSize, UtilManager.GetProductName(), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                //Check if open user guide or apk file
                if (ArchiveHelps.checkAndShowingUserGuideOrApk(fullName))
                {
                    return;
                }

                unzip_win = new UnzipWindow();
                unzip_win.VM.ArchiveFileFullPath = fullName;
                unzip_win.VM.IsExtractAllFiles = true;

                unzip_win.Owner = Application.Current.MainWindow;
                unzip_win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                unzip_win.ShowDialog();
            }
            else
            {

                if (!string.IsNullOrWhiteSpace(this.ViewingFileInfo.ArchiveFileFullName))
                {
                    //Check if open user guide or apk file
                    if (ArchiveHelps.checkAndShowingUserGuideOrApk(this.ViewingFileInfo.ArchiveFileFullName))
                    {
                        return;
                    }

                    List<ExtractFileInfo> filesToExtract = null;
                    ulong sizeFromFilesInSubFolder = 0;
                    if (fileItems != null && fileItems.Count > 0)
                    {
                        // Selected folders are expanded to every file beneath them. The total size
                        // in sizeFromFilesInSubFolder counts only entries whose size is above
                        // zero.
                        filesToExtract = this.getSelectedFilesInViewingArchiveSubFolder(this.ViewingFileInfo.ArchiveFileViewPath, fileItems, out sizeFromFilesInSubFolder);
                    }
                    else
                    {
                        filesToExtract = this.getAllFilesInViewingArchiveSubFolder(this.ViewingFileInfo.ArchiveFileViewPath, out sizeFromFilesInSubFolder);
                    }
                    if (filesToExtract == null || filesToExtract.Count <= 0)
                    {
                        MessageBox.Show(RaldaLor.Properties.Resources.Msg_ExtractSelectFile, "", MessageBoxButton.OK);
                        return;
                    }

                    unzip_win = new UnzipWindow();
                    unzip_win.VM.ArchiveFileFullPath = this.ViewingFileInfo.ArchiveFileFullName;
                    unzip_win.VM.IsDragFileJob = false;
                    unzip_win.VM.FilesToExtractList = filesToExtract;
                    unzip_win.VM.IsExtractAllFiles = false;
                    unzip_win.VM.TotalSizeOfExtractFiles = sizeFromFilesInSubFolder;
                    unzip_win.VM.IsTotalSizeSet = true;
                    unzip_win.Owner = Application.Current.MainWindow;
                    unzip_win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    unzip_win.ShowDialog();
                }
            }
        }

        private bool CanExtractFiles(object obj)
        {
            return !this.IsBusyingNow;
        }

        /// <summary>
        /// Kept as a field so the window created for an extraction can still be reached after
        /// ShowDialog returns, to read its status. Each extraction replaces it.
        /// </summary>
        private UnzipWindow unzip_win;
        /// <summary>
        /// Shared by the method that starts a modification, the worker's finally and the three
        /// progress callbacks. Whichever closes the window first sets the field to null, and the
        /// others check for null.
        /// </summary>
        private ModifyProgressWindow modifyprg_win;

        /// <summary>
        /// Extracts the given archive items into the folder named by the first dictionary value, or
        /// the whole current inner folder when the dictionary is empty; only that first value is
        /// read. With Rect.Empty it awaits ExtractForClipArchiveAsync without showing the window.
        /// Otherwise the window is made transparent, placed over the rectangle and shown modally
        /// while ExtractCmd runs.
        /// </summary>
        public async Task<ArchiveExtractStatus> ExtractFiles(Dictionary<FileItemModel, string> items, Rect rec)
        {
            ArchiveExtractStatus extractStatus = ArchiveExtractStatus.Idle;
            var fileItems = items.Keys.ToList();
            List<ExtractFileInfo> filesToExtract = null;
            ulong sizeFromFilesInSubFolder = 0;
            if (fileItems != null && fileItems.Count > 0)
            {
                filesToExtract = this.getSelectedFilesInViewingArchiveSubFolder(this.ViewingFileInfo.ArchiveFileViewPath, fileItems, out sizeFromFilesInSubFolder);
            }
            else
            {
                filesToExtract = this.getAllFilesInViewingArchiveSubFolder(this.ViewingFileInfo.ArchiveFileViewPath, out sizeFromFilesInSubFolder);
            }

            var parentPath = items.Values.First();

            unzip_win = new UnzipWindow();
            unzip_win.VM.IsDragFileJob = true;
            unzip_win.VM.ArchiveFileFullPath = this.ViewingFileInfo.ArchiveFileFullName;
            unzip_win.VM.ExtractDestDirParent = parentPath;
            unzip_win.VM.FilesToExtractList = filesToExtract;
            unzip_win.VM.IsExtractAllFiles = false;
            unzip_win.VM.IsTotalSizeSet = true;

            if (rec == Rect.Empty)
            {
                await unzip_win.VM.ExtractForClipArchiveAsync().ConfigureAwait(false);
            }
            else
            {
                unzip_win.SetTransParent();
                unzip_win.VM.ExtractCmd.Execute(null);
                // Centres a 50-unit square on the rectangle. Example: a rectangle at (100,200)
                // sized 150x90 puts the window's corner at (150,220).
                unzip_win.Left = rec.Left + (rec.Width - 50) / 2;
                unzip_win.Top = rec.Top + (rec.Height - 50) / 2;
                unzip_win.ShowDialog();
            }
            // The status is read through the window's dispatcher because UnzipWindow and its view
            // model belong to the UI thread.
            await unzip_win.Dispatcher.BeginInvoke(new Action(() =>
            {
                extractStatus = unzip_win.VM.ExtractStatus;
            }));
            return extractStatus;
        }

        /// <summary>
        /// Synchronous counterpart used for drags. With Rect.Empty it only executes ExtractCmd.
        /// Otherwise it shows the transparent window over the drop rectangle. The result is read
        /// back with a blocking Dispatcher.Invoke.
        /// </summary>
        public ArchiveExtractStatus ExtractFilesForDrag(Dictionary<FileItemModel, string> items, Rect rec)
        {
            GAManager.SendEvent("MainWin", "ExtractFilesForDrag", "Extract", 1, true);
            ArchiveExtractStatus extractStatus = ArchiveExtractStatus.Idle;
            var fileItems = items.Keys.ToList();
            List<ExtractFileInfo> filesToExtract = null;
            ulong sizeFromFilesInSubFolder = 0;
            if (fileItems != null && fileItems.Count > 0)
            {
                filesToExtract = this.getSelectedFilesInViewingArchiveSubFolder(this.ViewingFileInfo.ArchiveFileViewPath, fileItems, out sizeFromFilesInSubFolder);
            }
            else
            {
                filesToExtract = this.getAllFilesInViewingArchiveSubFolder(this.ViewingFileInfo.ArchiveFileViewPath, out sizeFromFilesInSubFolder);
            }

            var parentPath = items.Values.First();

            unzip_win = new UnzipWindow();
            unzip_win.VM.IsDragFileJob = true;
            unzip_win.VM.ArchiveFileFullPath = this.ViewingFileInfo.ArchiveFileFullName;
            unzip_win.VM.ExtractDestDirParent = parentPath;
            unzip_win.VM.FilesToExtractList = filesToExtract;
            unzip_win.VM.IsExtractAllFiles = false;
            unzip_win.VM.IsTotalSizeSet = true;

            if (rec == Rect.Empty)
            {
                unzip_win.VM.ExtractCmd.Execute(null);
            }
            else
            {
                unzip_win.SetTransParent();
                unzip_win.VM.ExtractCmd.Execute(null);
                unzip_win.Left = rec.Left + (rec.Width - 50) / 2;
                unzip_win.Top = rec.Top + (rec.Height - 50) / 2;
                unzip_win.ShowDialog();
            }

            // Invoke blocks until the read has run on the window's dispatcher, so the returned
            // status is the one read there.
            unzip_win.Dispatcher.Invoke(new Action(() =>
            {
                extractStatus = unzip_win.VM.ExtractStatus;
            }));
            return extractStatus;
        }

        /// <summary>
        /// Clears the extractor's password only when ArchiveManager reports that a password was
        /// asked for and a non-blank one is cached.
        /// </summary>
        private void ClearPassWord()
        {
            SevenZipExtractor ext = this.Extractor;
            if (ArchiveManager.IsPasswordAsked && !string.IsNullOrWhiteSpace(ArchiveManager.ArchivePassword))
            {
                ext.PasswordClear();
            }
        }

        /// <summary>
        /// Collects every non-directory entry whose trimmed name starts with "folder\", so files in
        /// nested folders are included, and adds up their sizes. Example: folder "a" matches
        /// "a\x.txt" and "\a\b\y.txt" but not "ab\z.txt". An empty folder matches every file. A
        /// null extractor gives an empty list and size 0.
        /// </summary>
        private List<ExtractFileInfo> getAllFilesInViewingArchiveSubFolder(string folder, out ulong FileSizeOfFilesInSubFolder)
        {
            var extFiles = new List<ExtractFileInfo>();
            if (this.Extractor == null)
            {
                FileSizeOfFilesInSubFolder = 0;
                return extFiles;
            }
            string folderPrefix = "";
            if (!string.IsNullOrWhiteSpace(folder))
            {
                folderPrefix = folder + "\\";
            }
            FileSizeOfFilesInSubFolder = 0;
            foreach (var item in this.Extractor.ArchiveFileData)
            {
                if (!item.IsDirectory)
                {
                    // Leading and trailing backslashes are trimmed before the prefix test, while
                    // the stored name is passed on unchanged so extraction can find the entry as
                    // it is stored.
                    if (item.FileName.Trim('\\').StartsWith(folderPrefix))
                    {
                        extFiles.Add(new ExtractFileInfo(item.FileName, item.Size));
                        if (item.Size > 0)
                        {
                            FileSizeOfFilesInSubFolder += item.Size;
                        }
                    }
                }
            }
            return extFiles;
        }

        /// <summary>
        /// Selected files are taken as they are, with the header slash added to their FullName.
        /// Each selected folder expands to all file entries under "inner\name\", found by scanning
        /// every archive entry once per folder. Example: viewing "a" with folder "b" selected
        /// collects entries that start with "a\b\".
        /// </summary>
        private List<ExtractFileInfo> getSelectedFilesInViewingArchiveSubFolder(string folder, List<FileItemModel> selectedItems, out ulong FileSizeOfFilesInSubFolder)
        {
            var extFiles = new List<ExtractFileInfo>();
            if (this.Extractor == null)
            {
                FileSizeOfFilesInSubFolder = 0;
                return extFiles;
            }
            string slash = ArchiveManager.IsSlashAtHeader(Extractor) ? "\\" : "";
            FileSizeOfFilesInSubFolder = 0;
            foreach (var item in selectedItems)
            {
                if (item.FileType == FileType.File)
                {
                    extFiles.Add(new ExtractFileInfo(slash + item.FullName, item.FileSize));
                    if (item.FileSize > 0)
                    {
                        FileSizeOfFilesInSubFolder += item.FileSize;
                    }
                }
                else
                {
                    // At the archive root the prefix is just the folder name plus a backslash;
                    // inside a folder the current inner path comes first.
                    string folderPrefix = "";
                    if (!string.IsNullOrWhiteSpace(folder))
                    {
                        folderPrefix = folder + "\\" + item.FileName + "\\";
                    }
                    else
                    {
                        folderPrefix = item.FileName + "\\";
                    }
                    foreach (var temp in this.Extractor.ArchiveFileData)
                    {
                        if (!temp.IsDirectory)
                        {
                            if (temp.FileName.Trim('\\').StartsWith(folderPrefix))
                            {
                                extFiles.Add(new ExtractFileInfo(temp.FileName, temp.Size));
                                if (temp.Size > 0)
                                {
                                    FileSizeOfFilesInSubFolder += temp.Size;
                                }
                            }
                        }
                    }
                }
            }
            return extFiles;
        }

        /// <summary>
        /// Maps every subfolder (null value) and every file (its full path) below folder,
        /// recursively, to a name relative to folder. Example: "C:\w" containing C:\w\s\f.txt gives
        /// the keys "s" and "s\f.txt". GetDirectories and GetFiles include hidden items, which the
        /// list views filter out.
        /// </summary>
        private Dictionary<string, string> GetAllFilesInViewingExploreFolder(string folder)
        {
            var compressFiles = new Dictionary<string, string>();
            if (string.IsNullOrWhiteSpace(folder))
            {
                return compressFiles;
            }
            var dir = new DirectoryInfo(folder);
            var dirs = dir.GetDirectories("*", SearchOption.AllDirectories);
            foreach (var item in dirs)
            {
                var displayName = item.FullName.Replace(dir.FullName + "\\", "");
                compressFiles.Add(displayName, null);
            }

            var files = dir.GetFiles("*.*", SearchOption.AllDirectories);
            foreach (var item in files)
            {
                var displayName = item.FullName.Replace(dir.FullName + "\\", "");
                compressFiles.Add(displayName, item.FullName);
            }

            return compressFiles;
        }

        /// <summary>
        /// Each selected file is keyed by its bare name. A selected directory contributes its
        /// subfolders and files, keyed relative to the viewed folder so that each key starts with
        /// the directory's name; the directory itself gets no key. Example: folder "C:\w" with
        /// "docs" selected gives "docs\sub" and "docs\sub\a.txt". Items of any other FileType are
        /// left out.
        /// </summary>
        private Dictionary<string, string> getSelectedFilesInViewingExploreFolder(string folder, List<FileItemModel> selectedItems)
        {
            var compressFiles = new Dictionary<string, string>();

            if (string.IsNullOrWhiteSpace(folder))
            {
                return compressFiles;
            }
            foreach (var item in selectedItems)
            {
                string pth = Path.Combine(folder, item.FileName);
                if (item.FileType == FileType.File)
                {
                    // The source path is rebuilt from folder and FileName, not taken from the
                    // item, so it assumes the item belongs to the folder being viewed.
                    compressFiles.Add(item.FileName, pth);
                }
                else if (item.FileType == FileType.Directory)
                {
                    var dir = new DirectoryInfo(pth);
                    var dirs = dir.GetDirectories("*", SearchOption.AllDirectories);
                    foreach (var temp in dirs)
                    {
                        var displayName = temp.FullName.Replace(dir.Parent.FullName + "\\", "");
                        compressFiles.Add(displayName, null);
                    }
                    var files = dir.GetFiles("*.*", SearchOption.AllDirectories);
                    foreach (var temp in files)
                    {
                        var displayName = temp.FullName.Replace(dir.Parent.FullName + "\\", "");
                        compressFiles.Add(displayName, temp.FullName);
                    }
                }
            }
            return compressFiles;
        }

        private RelayCommand<object> _fileDeleteCmd;
        public RelayCommand<object> FileDeleteCmd
        {
            get
            {
                if (this._fileDeleteCmd == null)
                {
                    this._fileDeleteCmd = new RelayCommand<object>(obj => this.DeleteFiles(obj), obj => this.CanDeleteFiles(obj), false);
                }
                return this._fileDeleteCmd;
            }
            set
            {
                this._fileDeleteCmd = value;
            }
        }

        /// <summary>
        /// Needs at least one selected item. It then deletes from disk or rewrites the archive,
        /// depending on whether an archive is being viewed.
        /// </summary>
        private void DeleteFiles(object obj)
        {

            List<FileItemModel> fileItems = null;
            var lbox = obj as IList;
            if (lbox != null)
            {
                fileItems = lbox.OfType<FileItemModel>().ToList();
            }
            if (fileItems == null || fileItems.Count <= 0)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_NeedSelectArchive2);
                return;
            }


            GAManager.SendEvent("MainWin", "DelBtn", "Times", 1, true);
            if (!this.ViewingFileInfo.IsViewingArcihiveFile)
            {
                this.DeleteFilesInExplore(fileItems);
            }
            else
            {
                this.DeleteFilesInArchive(fileItems);
            }
        }

        /// <summary>
        /// Asks once for confirmation, then deletes each item through FileUtils.DeleteFile. Each
        /// failure gets its own message, and the loop continues with the remaining items.
        /// </summary>
        private void DeleteFilesInExplore(List<FileItemModel> fileItems)
        {
            string caption = RaldaLor.Properties.Resources.Msg_DeleteFileCaption;
            string messageBoxText = RaldaLor.Properties.Resources.Msg_DeleteFileText;
            MessageBoxButton button = MessageBoxButton.OKCancel;
            if (MessageBox.Show(messageBoxText, caption, button) != MessageBoxResult.OK)
            {
                return;
            }

            foreach (var item in fileItems)
            {
                string fullName = item.FullName;

                try
                {
                    FileUtils.DeleteFile(fullName, item.FileType);
                }
                catch (Exception e)
                {
                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_FailedToDelFile + " " + fullName + ".");
                }

            }
            // Lists the folder again without awaiting, so this method returns before the list is
            // refilled.
            refreshCurrentFileView();

        }

        /// <summary>
        /// Maps each chosen entry's archive index to null and passes the map to ModifyArchive on a
        /// background thread, behind a modal progress window, then lists the folder again. The
        /// extractor is closed first, and the refresh creates a new one.
        /// </summary>
        private async void DeleteFilesInArchive(List<FileItemModel> fileItems)
        {
            if (this.Extractor == null)
                return;
            var outFormat = ArchiveUtils.ArchiveInFormatConvertToSupporttedOutFormat(Extractor.Format);
            if (outFormat < 0)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_OptNotSupport);
                return;
            }
            string caption = RaldaLor.Properties.Resources.Msg_DeleteFileCaption;
            string messageBoxText = RaldaLor.Properties.Resources.Msg_DeleteFileText;
            MessageBoxButton button = MessageBoxButton.OKCancel;
            if (MessageBox.Show(messageBoxText, caption, button) != MessageBoxResult.OK)
            {
                return;
            }

            // The leading backslash is added only when the archive stores its names that way, so
            // the prefix matches ArchiveFileData names directly.
            string slash = ArchiveManager.IsSlashAtHeader(Extractor) ? "\\" : "";
            Dictionary<int, string> srcFilesDictionary = new Dictionary<int, string>();
            foreach (var item in fileItems)
            {
                if (item.FileType == FileType.Directory)
                {
                    string fullPath;
                    // Example: inner path "x" with selected folder "y" gives "x\y\", or "\x\y\"
                    // with the header slash.
                    if (this.ViewingFileInfo.ArchiveFileViewPath.Length > 0)
                    {
                        fullPath = slash + Path.Combine(this.ViewingFileInfo.ArchiveFileViewPath, item.FileName) + "\\";
                    }
                    else
                    {
                        fullPath = slash + item.FileName + "\\";
                    }

                    foreach (var tempItem2 in this.Extractor.ArchiveFileData)
                    {
                        // A backslash is appended to each entry name before the test. The folder's
                        // own entry "x\y" then matches too, while a sibling such as "x\yz" does
                        // not.
                        if ((tempItem2.FileName + "\\").StartsWith(fullPath))
                        {
                            srcFilesDictionary.Add(tempItem2.Index, null);
                        }
                    }

                    continue;
                }
                // Files use the archive index that getFilesInArchiveFolder stored on the item when
                // the list was built.
                srcFilesDictionary.Add(item.Index, null);
            }
            if (srcFilesDictionary.Count <= 0)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_NoFileDel);
                return;
            }

            string password = ArchiveManager.GetArchivePassword(this.ViewingFileInfo.ArchiveFileFullName);

            // The password is read first and then the extractor is closed, so the compressor alone
            // has the archive open while rewriting it.
            closeCurrentExtractor();

            modifyprg_win = new ModifyProgressWindow();
            modifyprg_win.modifyPercentText.Text = "0%";
            modifyprg_win.modifyPgb.Width = 255;
            modifyprg_win.Owner = Application.Current.MainWindow;
            modifyprg_win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Thread backradThread = new Thread(new ThreadStart(() =>
            {
                SevenZipCompressor modifyCompressor = null;
                try
                {
                    ArchiveManager._modifyStartHandle = new ArchiveManager.UpdatePercentHandle(this.beginModifyArchive);
                    ArchiveManager._updateModifyPercentHandle = new ArchiveManager.UpdatePercentHandle(this.updateArchiveModifyPercent);
                    ArchiveManager._modifyEndHandle = new ArchiveManager.UpdatePercentHandle(this.endModifyArchive);
                    modifyCompressor = ArchiveManager.CreateCompressor(this.ViewingFileInfo.ArchiveFileFullName, outFormat);
                    modifyCompressor.ModifyArchive(this.ViewingFileInfo.ArchiveFileFullName, srcFilesDictionary, password);
                }
                catch (Exception e)
                {
                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_FailedToDelFile);
                }
                finally
                {
                    ArchiveManager._modifyStartHandle = null;
                    ArchiveManager._updateModifyPercentHandle = null;
                    ArchiveManager._modifyEndHandle = null;
                    if (modifyCompressor != null)
                    {
                        modifyCompressor = null;
                    }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (modifyprg_win != null)
                        {
                            modifyprg_win.Close();
                            modifyprg_win = null;
                        }
                        return;
                    }));
                }
            }));
            backradThread.Start();
            if (modifyprg_win != null)
            {
                modifyprg_win.ShowDialog();
            }
            // Awaited after ShowDialog returns, that is, once the rewrite has finished and the
            // window is closed.
            await this.refreshCurrentFileView();
        }

        private bool CanDeleteFiles(object obj)
        {
            return !this.IsBusyingNow;
        }

        private RelayCommand _showPasswordManagerCmd;
        public RelayCommand PasswordManagerCmd
        {
            get
            {
                if (this._showPasswordManagerCmd == null)
                {
                    this._showPasswordManagerCmd = new RelayCommand(() => ShowPasswordManager(), () => this.CanShowPasswordManager, false);
                }
                return this._showPasswordManagerCmd;
            }
            set
            {
                this._showPasswordManagerCmd = value;
            }
        }

        /// <summary>
        /// Opens the password manager modally in EditPassword state and tags "MainWin" as the
        /// caller.
        /// </summary>
        private void ShowPasswordManager()
        {
            GAManager.SendEvent("MainWin", "PasswordManager", "Times", 1, true);
            PasswordMgmtWindow passwordMgmtWin = new PasswordMgmtWindow();
            passwordMgmtWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            passwordMgmtWin.Owner = Application.Current.MainWindow;
            passwordMgmtWin.VM.RequriedPasswordMgmtState = PasswordMgmtWindowState.EditPassword;
            passwordMgmtWin.from = "MainWin";
            passwordMgmtWin.ShowDialog();
        }

        private bool CanShowPasswordManager
        {
            get
            {
                return true;
            }
        }


        private RelayCommand _showCompressImageCmd;
        public RelayCommand CompressImageCmd
        {
            get
            {
                if (this._showCompressImageCmd == null)
                {
                    this._showCompressImageCmd = new RelayCommand(() => ShowCompressImage(), () => this.CanShowCompressImage, false);
                }
                return this._showCompressImageCmd;
            }
            set
            {
                this._showCompressImageCmd = value;
            }
        }
        private void ShowCompressImage()
        {
            GAManager.SendEvent("MainWin", "CompressImageBtn", "Times", 1, true);
            // When IAPUtils.CheckPaidOrTrialUserAndShowIAP returns false, no window opens. The
            // video and PDF tools below use the same gate with their own feature names.
            if (!IAPUtils.CheckPaidOrTrialUserAndShowIAP("CompressImage"))
            {
                return;
            }

            CompressImageWindow compressImageWin = new CompressImageWindow();
            compressImageWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            compressImageWin.Owner = Application.Current.MainWindow;
            compressImageWin.ShowDialog();
        }

        private bool CanShowCompressImage
        {
            get
            {
                return true;
            }
        }

        private RelayCommand _showCompressVideoCmd;
        public RelayCommand CompressVideoCmd
        {
            get
            {
                if (this._showCompressVideoCmd == null)
                {
                    this._showCompressVideoCmd = new RelayCommand(() => ShowCompressVideo(), () => this.CanShowCompressVideo, false);
                }
                return this._showCompressVideoCmd;
            }
            set
            {
                this._showCompressVideoCmd = value;
            }
        }
        private void ShowCompressVideo()
        {
            GAManager.SendEvent("MainWin", "CompressVideoBtn", "Times", 1, true);

            if (!IAPUtils.CheckPaidOrTrialUserAndShowIAP("CompressVideo"))
            {
                return;
            }

            CompressVideoWindow compressVideoWin = new CompressVideoWindow();
            compressVideoWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            compressVideoWin.Owner = Application.Current.MainWindow;
            compressVideoWin.ShowDialog();
        }

        private bool CanShowCompressVideo
        {
            get
            {
                return true;
            }
        }

        private RelayCommand<object> _showCompressPDFCmd;
        public RelayCommand<object> CompressPDFCmd
        {
            get
            {
                if (this._showCompressPDFCmd == null)
                {
                    this._showCompressPDFCmd = new RelayCommand<object>(obj => ShowCompressPDF(obj), obj => this.CanShowCompressPDF(obj), false);
                }
                return this._showCompressPDFCmd;
            }
            set
            {
                this._showCompressPDFCmd = value;
            }
        }
        private void ShowCompressPDF(object obj)
        {
            GAManager.SendEvent("MainWin", "CompressPDFBtn", "Times", 1, true);
            if (!IAPUtils.CheckPaidOrTrialUserAndShowIAP("CompressPDF"))
            {
                return;
            }

            // The command parameter is passed unchanged to CompressPDFWindow.
            CompressPDFWindow compressPDFWindow = new CompressPDFWindow(obj);
            compressPDFWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            compressPDFWindow.Owner = Application.Current.MainWindow;
            compressPDFWindow.ShowDialog();
        }

        private bool CanShowCompressPDF(object obj)
        {
            return true;
        }


        private AsyncRelayCommand _showPdfEditCmd;
        public AsyncRelayCommand PdfEditCmd
        {
            get
            {
                if (this._showPdfEditCmd == null)
                {
                    this._showPdfEditCmd = new AsyncRelayCommand(() => ShowPdfEdit(), () => this.CanShowShowPdfEdit);
                }
                return this._showPdfEditCmd;
            }
            set
            {
                this._showPdfEditCmd = value;
            }
        }
        /// <summary>
        /// Passes the paid-or-trial gate, then asks Windows.System.Launcher to open a custom URI
        /// scheme handled by another application. ConfigManager records the flag only when the
        /// launch reports success.
        /// </summary>
        private async Task ShowPdfEdit()
        {
            GAManager.SendEvent("MainWin", "EditPDFBtn", "Times", 1, true);
            if (!IAPUtils.CheckPaidOrTrialUserAndShowIAP("EditPDF"))
            {
                return;
            }

            bool bLaunchSucc = await Windows.System.Launcher.LaunchUriAsync(new Uri(@"breezipopenpdf://showwelcome"));
            if (bLaunchSucc)
            {
                ConfigManager.SetIsOpenPdfReaderFlag(true); //Indicate that already lanuch PDFReader once
            }
        }

        private bool CanShowShowPdfEdit
        {
            get
            {
                return true;
            }
        }
        private RelayCommand<object> _linkChangedCmd;
        public RelayCommand<object> LinkChangedCmd
        {
            get
            {
                if (this._linkChangedCmd == null)
                {
                    this._linkChangedCmd = new RelayCommand<object>(obj => this.LinkChanged(obj), obj => this.CanLinkChanged(obj), false);
                }
                return this._linkChangedCmd;
            }
            set
            {
                this._linkChangedCmd = value;
            }
        }

        private void LinkChanged(object obj)
        {
            try
            {
                TryLinkChanged(obj);
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Closes the navigation popup, then routes by the entry's FileType. Desktop and MyPC go to
        /// their special views, the five library folders to gotoFolderInSpecialFolder, and drives
        /// and all other entries, such as ancestor folders and Desktop subfolders, to
        /// gotoFolderInExplore with the entry's FullName. None of these calls is awaited, so this
        /// returns before the list is refilled.
        /// </summary>
        private void TryLinkChanged(object obj)
        {
            this.IsPopupOpen = false;
            LinkItemModel item = null;
            if (obj is LinkItemModel)
            {
                item = (LinkItemModel)obj;
            }
            if (item == null)
            {

                return;
            }

            // The FileType set when TryUpdateLinkItems built the entry decides which navigation
            // path is used.
            if (item.FileType == FileType.SpecialFolderDesktop)
            {
                GAManager.SendEvent("MainWin", "QuickNavigate", "SpecialFolderDesktop", 1, true);
                gotoFolderInDesktop();
            }
            else if (item.FileType == FileType.SpecialFolderMyComputer)
            {
                GAManager.SendEvent("MainWin", "QuickNavigate", "SpecialFolderMyComputer", 1, true);
                gotoFolderInMyComputer();
            }
            else if (item.FileType == FileType.Drives)
            {
                GAManager.SendEvent("MainWin", "QuickNavigate", "Drives", 1, true);
                gotoFolderInExplore(item.FullName);
            }
            else if (item.FileType == FileType.SpecialFolderMyDownloads ||
            item.FileType == FileType.SpecialFolderMyDocuments ||
            item.FileType == FileType.SpecialFolderMyMusic ||
            item.FileType == FileType.SpecialFolderMyPictures ||
            item.FileType == FileType.SpecialFolderMyVideos)
            {
                GAManager.SendEvent("MainWin", "QuickNavigate", item.FileType.ToString(), 1, true);
                gotoFolderInSpecialFolder(item.FileType);
            }
            else
            {
                GAManager.SendEvent("MainWin", "QuickNavigate", "Directory", 1, true);
                gotoFolderInExplore(item.FullName);
            }

        }

        private bool CanLinkChanged(object obj)
        {
            return !this.IsBusyingNow;
        }

        private RelayCommand<object> _fvKeyUpCmd;
        public RelayCommand<object> FVKeyUpCmd
        {
            get
            {
                if (this._fvKeyUpCmd == null)
                {
                    this._fvKeyUpCmd = new RelayCommand<object>(obj => this.FVKeyUp(obj), obj => this.CanFVKeyUp(obj), false);
                }
                return this._fvKeyUpCmd;
            }
            set
            {
                this._fvKeyUpCmd = value;
            }
        }

        /// <summary>
        /// Type-to-select. A new key, or an IndexCur of -1, selects the first item whose name
        /// starts with that character. Pressing the same key again selects the next such item after
        /// the current selection; when none follows, it resets IndexCur and recurses to wrap to the
        /// first. Example: for Apple, Bob, Avocado, pressing A three times selects Apple, then
        /// Avocado, then Apple.
        /// </summary>
        private void FVKeyUp(object obj)
        {
            KeyEventArgs e = obj as KeyEventArgs;
            if (e != null)
            {
                var list = this.FileList;
                if (list == null)
                {
                    return;
                }
                var keyChar = this.GetKeyCode(e.Key);
                // When no item matches, KeyCur becomes Return and IndexCur 0, so the next press of
                // any key goes through this first branch again.
                if (this.KeyCur != e.Key || this.IndexCur == -1)
                {
                    var item = list.FirstOrDefault(c => c.FileName.ToUpper()[0] == keyChar);
                    if (item == null)
                    {
                        this.KeyCur = Key.Return;
                        this.IndexCur = 0;
                        return;
                    }

                    this.IndexCur = list.IndexOf(item);
                    this.KeyCur = e.Key;
                }
                else
                {
                    // IndexOf is called for each candidate, so a long list is searched repeatedly;
                    // the condition keeps only matches after the selected item's position.
                    var item = list.FirstOrDefault(t => t.FileName.ToUpper()[0] == keyChar && list.IndexOf(t) > list.IndexOf(this.SelectedFileItem));
                    if (item == null)
                    {
                        this.IndexCur = -1;
                        this.FVKeyUp(obj);
                        return;
                    }

                    this.IndexCur = list.IndexOf(item);
                }
                this.SelectedFileItem = list[this.IndexCur];
            }
        }

        private bool CanFVKeyUp(object obj)
        {
            KeyEventArgs e = obj as KeyEventArgs;
            // Accepts keys from D0 through Z in the Key enum, which covers the digits and the
            // letters. Other keys, and arguments that are not KeyEventArgs, make CanExecute return
            // false.
            return e == null || e.Key < Key.D0 || e.Key > Key.Z ? false : true;
        }

        /// <summary>
        /// Example: Key.D7 gives '7' and Key.C gives 'C'. This relies on D0 to D9 and A to Z each
        /// being consecutive in the Key enum.
        /// </summary>
        private char GetKeyCode(Key key)
        {
            return key < Key.A          // If key is less that 'A'
                ? (char)('0'      // then covert it into number
                    + (key - Key.D0))
                : (char)('A'      // otherwise into 'A'..'Z'
                    + (key - Key.A));
        }


        private RelayCommand<object> _curDirKeyDownCmd;
        public RelayCommand<object> CurDirKeyDownCmd
        {
            get
            {
                if (this._curDirKeyDownCmd == null)
                {
                    this._curDirKeyDownCmd = new RelayCommand<object>(obj => this.CurDirKeyDown(obj), obj => this.CanCurDirKeyDown(obj), false);
                }
                return this._curDirKeyDownCmd;
            }
            set
            {
                this._curDirKeyDownCmd = value;
            }
        }

        /// <summary>
        /// obj is the path typed into the address box. gotoFile opens a folder or an archive; a
        /// false result shows the not-accessible message.
        /// </summary>
        private async void CurDirKeyDown(object obj)
        {
            string curFilePath = null;
            if (obj is string)
            {
                curFilePath = (string)obj;
            }

            if (curFilePath == null)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_FoldNotExist);
                return;
            }
            GAManager.SendEvent("MainWin", "TextChangeViewDir", "Times", 1, true);

            var res = await this.gotoFile(curFilePath).ConfigureAwait(false);
            if (!res)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_FoldNotAccess);
            }

        }

        private bool CanCurDirKeyDown(object obj)
        {
            return true;
        }

        private RelayCommand _contactSupportCmd;
        public RelayCommand ContactSupportCmd
        {
            get
            {
                if (this._contactSupportCmd == null)
                {
                    this._contactSupportCmd = new RelayCommand(() => ContactSupport(), () => this.CanContactSupport, false);
                }
                return this._contactSupportCmd;
            }
            set
            {
                this._contactSupportCmd = value;
            }
        }

        /// <summary>
        /// Opens the feedback window in "Contact" mode after recording the button event.
        /// </summary>
        private void ContactSupport()
        {
            GAManager.SendEvent("MainWin", "SupportBtn", "Times", 1, true);
            ZipUtils.showFeedbackWindows(null, true, "Contact");
        }

        private bool CanContactSupport
        {
            get
            {
                return true;
            }
        }


        private RelayCommand _showSettingsCmd;
        public RelayCommand ShowSettingsCmd
        {
            get
            {
                if (this._showSettingsCmd == null)
                {
                    this._showSettingsCmd = new RelayCommand(() => ShowSettings(), () => this.CanShowSettings, false);
                }
                return this._showSettingsCmd;
            }
            set
            {
                this._showSettingsCmd = value;
            }
        }

        private void ShowSettings()
        {
            var setwin = new RaldaLor.SettingsWindow();
            if (setwin != null)
            {
                setwin.Owner = Application.Current.MainWindow;
                setwin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                setwin.ShowDialog();
            }
        }

        private bool CanShowSettings
        {
            get
            {
                return true;
            }
        }

        private RelayCommand _showIAPCmd;
        public RelayCommand ShowIAPCmd
        {
            get
            {
                if (this._showIAPCmd == null)
                {
                    this._showIAPCmd = new RelayCommand(() => ShowIAP(), () => this.CanShowIAP, false);
                }
                return this._showIAPCmd;
            }
            set
            {
                this._showIAPCmd = value;
            }
        }

        private RelayCommand _showCleanerCmd;
        public RelayCommand ShowCleanerCmd
        {
            get
            {
                if (this._showCleanerCmd == null)
                {
                    // No CanExecute delegate is given, so this command is always enabled, even
                    // while busy.
                    this._showCleanerCmd = new RelayCommand(() => ShowCleaner(), false);
                }
                return this._showCleanerCmd;
            }
            set
            {
                this._showCleanerCmd = value;
            }
        }

        private void ShowCleaner()
        {

            AppManager.ShowCleaner("CleanerBtn");

        }

        /// <summary>
        /// Users who are not paid see the purchase window tagged "MainWinIAPBtn"; paid users see
        /// the paid-status window instead.
        /// </summary>
        private void ShowIAP()
        {
            if (!StoreManager.Instance.IsPaidUser())
            {
                RaldaLor.Utils.IAPUtils.ShowPurchaseWindows("MainWinIAPBtn");
                return;
            }
            RaldaLor.Utils.IAPUtils.ShowPaidWindows();
        }

        private bool CanShowIAP
        {
            get
            {
                return true;
            }
        }

        private RelayCommand _filePreviewIAPCmd;
        public RelayCommand FilePreviewIAPCmd
        {
            get
            {
                if (this._filePreviewIAPCmd == null)
                {
                    this._filePreviewIAPCmd = new RelayCommand(() => FilePreviewIAP(), () => this.CanFilePreviewIAP, false);
                }
                return this._filePreviewIAPCmd;
            }
            set
            {
                this._filePreviewIAPCmd = value;
            }
        }

        /// <summary>
        /// If StoreManager counts the user as paid after ShowTrialEndPurchaseWindows returns, the
        /// preview cover is collapsed immediately.
        /// </summary>
        private void FilePreviewIAP()
        {
            if (!StoreManager.Instance.IsPaidUser())
            {
                IAPUtils.ShowTrialEndPurchaseWindows("MainWinFilePreview");
                if (StoreManager.Instance.IsPaidUser())
                {
                    this.FilePreviewCoverVisibility = Visibility.Collapsed;
                }
            }
        }

        private bool CanFilePreviewIAP
        {
            get
            {
                return true;
            }
        }

        private RelayCommand _showAboutCmd;
        public RelayCommand ShowAboutCmd
        {
            get
            {
                if (this._showAboutCmd == null)
                {
                    this._showAboutCmd = new RelayCommand(() => ShowAbout(), () => this.CanShowAbout, false);
                }
                return this._showAboutCmd;
            }
            set
            {
                this._showAboutCmd = value;
            }
        }

        private void ShowAbout()
        {
            var aboutWin = new RaldaLor.Views.AboutWindow();
            if (aboutWin != null)
            {
                aboutWin.Owner = Application.Current.MainWindow;
                aboutWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                aboutWin.ShowDialog();
            }
        }

        private bool CanShowAbout
        {
            get
            {
                return true;
            }
        }


        private RelayCommand<object> _fvMouseDoubleClickCmd;
        public RelayCommand<object> fvMouseDoubleClickCmd
        {
            get
            {
                if (this._fvMouseDoubleClickCmd == null)
                {
                    // The async lambda runs as async void inside the command. FVMouseDoubleClick
                    // catches everything, so no exception escapes to the command.
                    this._fvMouseDoubleClickCmd = new RelayCommand<object>(async obj => await this.FVMouseDoubleClick(obj), obj => this.CanFVMouseDoubleClick(obj), false);
                }
                return this._fvMouseDoubleClickCmd;
            }
            set
            {
                this._fvMouseDoubleClickCmd = value;
            }
        }
        private bool CanFVMouseDoubleClick(object obj)
        {
            // The is check already rejects null, so the first condition adds nothing beyond it.
            return obj != null && obj is FileItemModel && !this.IsBusyingNow;
        }

        private bool CanCopyFileToClipBoardClick(object obj)
        {
            return obj != null && obj is FileItemModel && !this.IsBusyingNow;
        }

        private async Task FVMouseDoubleClick(object obj)
        {

            try
            {
                await TryFVMouseDoubleClick(obj).ConfigureAwait(false);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Copies the selected archive entries to the clipboard as files. It computes each expected
        /// path under a temp folder named through DirUtils.getValidArchiveExtractFolder and
        /// extracts with Rect.Empty, so no window appears. On success it puts a FileDrop object
        /// with a PreferredDropEffect stream on the clipboard. The selection comes from the main
        /// window's fileView, not from obj.
        /// </summary>
        private async Task CopyFileToClipBoard(object obj)
        {
            try
            {
                if (obj is FileItemModel)
                {
                    SetProcessRingVisbility(true, 1500);
                    GAManager.SendEvent("MainWin", "CopyFileToClipBoard", "Extract", 1, true);
                    MainWindow mainWin = System.Windows.Application.Current.MainWindow as MainWindow;

                    string archiveTempDir = DirUtils.GetTemporaryDirectoryRaldaLor();
                    Dictionary<FileItemModel, string> fileItemDestPath = new Dictionary<FileItemModel, string>();
                    
                    List<string> files = new List<string>();
                    // Reads SelectedItems from the main window directly, so every selected item is
                    // copied, not only the one passed as the command parameter.
                    foreach(var select in mainWin.fileView.SelectedItems)
                    {
                        var item = select as FileItemModel;
                        // Computed inside the loop with the same inputs for each item. The item's
                        // SourcePath, without its leading backslashes, is joined under the
                        // resulting folder.
                        string destFolderName = DirUtils.getValidArchiveExtractFolder(archiveTempDir, ViewingFileInfo.ArchiveFileFullName);
                        string destFile = Path.Combine(archiveTempDir, destFolderName, item.SourcePath.TrimStart("\\".ToCharArray()));                      
                        files.Add(destFile);
                        fileItemDestPath.Add(item, archiveTempDir);
                    }

                    // Every dictionary value is the same temp root, and ExtractFiles uses the
                    // first one as the destination parent.
                    var extractStatus = await this.ExtractFiles(fileItemDestPath, Rect.Empty);
                    SetProcessRingVisbility(false);
                    if (extractStatus == ArchiveExtractStatus.FinishedSucc)
                    {
                        var data = new DataObject(DataFormats.FileDrop, files.ToArray());

                        // PreferredDropEffect is stored as a four-byte stream. The value is
                        // written as the bytes shown and the stream is sized for exactly those
                        // four bytes.
                        MemoryStream dropEffect = new MemoryStream(4);
                        byte[] dropEffectBytes = new byte[] { 0x05, 0, 0, 0 };
                        dropEffect.Write(dropEffectBytes, 0, dropEffectBytes.Length);
                        data.SetData("PreferredDropEffect", dropEffect);

                        // Passing false for copy means the data is not kept on the clipboard after
                        // the application exits.
                        System.Windows.Clipboard.SetDataObject(data, false);

                    }
                }
            }
            catch (Exception e)
            {
               

            }

        }

        /// <summary>
        /// Opens the item that was double-clicked. On disk, folders, MyPC and drives navigate after
        /// clearing the list. A file that ArchiveHelps recognises as an archive opens inside the
        /// app unless it is empty or handled as a special file; any other file goes to
        /// EmbededOpenFileUtils or the system default handler. Inside an archive, folders navigate
        /// within it, and files are extracted to the temp folder and opened. The finally hides the
        /// busy ring.
        /// </summary>
        private async Task TryFVMouseDoubleClick(object obj)
        {
            try
            {
                SetProcessRingVisbility(true);
                var fileItem = obj as FileItemModel;
                if (fileItem != null)
                {
                    // In disk mode the folder types navigate and files are opened. The check after
                    // this chain returns only for files, so the folder cases simply fall through
                    // to the finally.
                    if (!this.ViewingFileInfo.IsViewingArcihiveFile)
                    {
                        if (fileItem.FileType == FileType.Directory)
                        {
                            this._fileList.Clear();
                            string fullPath = Path.Combine(this.ViewingFileInfo.ExploreFileViewPath, fileItem.FileName);
                            await gotoFolderInExplore(fullPath).ConfigureAwait(false);
                        }
                        else if (fileItem.FileType == FileType.SpecialFolderMyComputer)
                        {
                            this._fileList.Clear();
                            gotoFolderInMyComputer();
                        }    
                        else if(fileItem.FileType == FileType.Drives)
                        {
                            this._fileList.Clear();                           
                            await gotoFolderInExplore(fileItem.FullName).ConfigureAwait(false);                        
                        }else if (fileItem.FileType == FileType.File)
                        {
                            var fullPath = fileItem.FullName;
                            int archiveType = -1;
                            if (File.Exists(fullPath))
                            {
                                if (ArchiveHelps.isArchiveFile(fullPath, out archiveType))
                                {
                                    if (FileUtils.GetFileSize(fullPath) == 0)
                                    {
                                        MessageBox.Show(RaldaLor.Properties.Resources.Msg_ZeroFileSize, UtilManager.GetProductName(), MessageBoxButton.OK, MessageBoxImage.Warning);
                                        return;
                                    }
                                    //Check if open user guide or apk file
                                    if (ArchiveHelps.checkAndShowingUserGuideOrApk(fullPath))
                                    {
                                        return;
                                    }
                                    var bSuccess = await openAndViewArchiveFile(fullPath, "").ConfigureAwait(false);                  
                                    if (!bSuccess)
                                    {
                                        MessageBox.Show(RaldaLor.Properties.Resources.Msg_ArchiveCorrupted);
                                    }
                                }
                                else
                                {
                                    ZipUtils.GASendExploreFileDoubleClickExtEvent(fullPath);
                                    // A return of 0 means CheckAndOpenFile left the file to the
                                    // system, so FileUtils.OpenFile opens it with the default
                                    // handler.
                                    if (EmbededOpenFileUtils.CheckAndOpenFile(fullPath, "DoubleClickCallFSFile") == 0)
                                    {
                                        FileUtils.OpenFile(fullPath);
                                    }                                    
                                }
                            }

                        }
                        if (fileItem.FileType == FileType.File)
                        {
                            return;
                        }

                    }
                    else
                    {
                        if (fileItem.FileType == FileType.Directory)
                        {
                            this._fileList.Clear();
                            string fullPath = Path.Combine(this.ViewingFileInfo.ArchiveFileViewPath, fileItem.FileName);
                            this.gotoFolderInViewingArchiveFile(fullPath);
                        }
                        else
                        {

                            bool bExtractAll = false;

                            // Files flagged by ArchiveHelps.IsFileNeedExtractAll consult the
                            // OpenExeInArchiveWay setting. With 2, the user chooses in
                            // OpenExeSettingWindow; 0, from the setting or the window, means
                            // extract the whole archive, and any other value extracts just the
                            // file.
                            if (ArchiveHelps.IsFileNeedExtractAll(fileItem.FileName))
                            {
                                if (ConfigManager.GetOpenExeInArchiveWay() == 2)
                                {
                                    OpenExeSettingWindow openExeSettingWindow = new OpenExeSettingWindow();
                                    if (openExeSettingWindow != null)
                                    {
                                        openExeSettingWindow.Owner = Application.Current.MainWindow;
                                        openExeSettingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                        openExeSettingWindow.ShowDialog();
                                        bExtractAll = openExeSettingWindow.OpenExeInArchiveWay == 0 ? true : false;
                                    }
                                }
                                else
                                {
                                    bExtractAll = ConfigManager.GetOpenExeInArchiveWay() == 0 ? true : false;
                                }
                            }

                            // Two recoveries follow. FailedWithThreadAccess gets one retry with a
                            // new extractor. FailedAfterAutoFillPassword, from either attempt,
                            // gets one more. The result of that last attempt is not checked.
                            var ret = this.tryOpenFileInViewingArchive(fileItem, bExtractAll);
                            if (ret == ArchiveOperateionResult.FailedWithThreadAccess)
                            {
                                var newExtractor = GetNewExtractorOfCurrentArchiveFile();
                                if (newExtractor != null)
                                {
                                    this.Extractor = newExtractor;
                                    ret = this.tryOpenFileInViewingArchive(fileItem, bExtractAll);
                                }

                            }

                            // tryOpenFileInViewingArchive has already cleared the cached password
                            // before returning this result, so the retry uses the new extractor
                            // without it.
                            if (ret == ArchiveOperateionResult.FailedAfterAutoFillPassword)
                            {
                                var newExtractor = GetNewExtractorOfCurrentArchiveFile();
                                if (newExtractor != null)
                                {
                                    this.Extractor = newExtractor;
                                    this.tryOpenFileInViewingArchive(fileItem, bExtractAll);
                                }
                                return;
                            }
                        }


                    }
                }
            }
            finally
            {
                SetProcessRingVisbility(false);
            }
        }


        /// <summary>
        /// Opens a selected file the way a double-click does on disk, but ignores items that are
        /// not files and records an open-button event for archives. The busy ring is cleared in the
        /// finally on every exit.
        /// </summary>
        private async void OpenArchive(object obj)
        {

            try
            {
                if (obj == null)
                {
                    return;
                }

                SetProcessRingVisbility(true);

                var fileItem = obj as FileItemModel;
                if (fileItem != null)
                {
                    if (fileItem.FileType == FileType.File)
                    {
                        string fullName = fileItem.FullName;
                        int archiveType = -1;
                        if (File.Exists(fullName))
                        {

                            if (ArchiveHelps.isArchiveFile(fullName, out archiveType))
                            {
                                GAManager.SendEvent("MainWin", "OpenButton", "Times", 1, true);
                                if (FileUtils.GetFileSize(fullName) == 0)
                                {
                                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_ZeroFileSize, UtilManager.GetProductName(), MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return;
                                }
                                //Check if open user guide or apk file
                                if (ArchiveHelps.checkAndShowingUserGuideOrApk(fullName))
                                {
                                    return;
                                }

                                var bSuccess = await this.openAndViewArchiveFile(fullName, "").ConfigureAwait(false);                           
                                if (!bSuccess)
                                {
                                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_ArchiveCorrupted);
                                }
                            }
                            else
                            {
                                ZipUtils.GASendExploreFileDoubleClickExtEvent(fullName);
                                if (EmbededOpenFileUtils.CheckAndOpenFile(fullName, "DoubleClickCallFSFile") == 0)
                                {
                                    FileUtils.OpenFile(fullName);
                                }                               
                            }
                        }
                    }
                }
  
            }
            catch
            {
                return;
            }
            finally
            {
                SetProcessRingVisbility(false);
            }
        }

        private RelayCommand<object> _openFileCmd;
        public RelayCommand<object> OpenFileCmd
        {
            get
            {
                if (this._openFileCmd == null)
                {
                    // Uses the same handler and CanExecute as the double-click command, so opening
                    // from a menu behaves exactly like a double-click.
                    this._openFileCmd = new RelayCommand<object>(async obj => await this.FVMouseDoubleClick(obj), obj => this.CanFVMouseDoubleClick(obj), false);
                }
                return this._openFileCmd;
            }
            set
            {
                this._openFileCmd = value;
            }
        }

        private RelayCommand<object> _copyFileCmd;
        public RelayCommand<object> CopyFileCmd
        {
            get
            {
                if (this._copyFileCmd == null)
                {
                    this._copyFileCmd = new RelayCommand<object>(async obj => await this.CopyFileToClipBoard(obj), obj => this.CanCopyFileToClipBoardClick(obj), false);
                }
                return this._copyFileCmd;
            }
            set
            {
                this._copyFileCmd = value;
            }
        }

        private RelayCommand _openFileWithDialogCmd;
        public RelayCommand OpenFileWithDialogCmd
        {
            get
            {
                if (this._openFileWithDialogCmd == null)
                {
                    this._openFileWithDialogCmd = new RelayCommand(() => this.OpenSelectedFile(), () => this.CanOpenFileButton(), false);
                }
                return this._openFileWithDialogCmd;
            }
            set
            {
                this._openFileWithDialogCmd = value;
            }
        }

        private bool CanOpenFileButton()
        {
            return !this.IsBusyingNow;
        }

        /// <summary>
        /// Lets the user pick a file through a dialog filtered to archives. A cancelled dialog
        /// leaves filePath empty, File.Exists then fails and nothing else happens. A picked file
        /// that ArchiveHelps does not treat as an archive shows the select-a-file message.
        /// </summary>
        private async void OpenSelectedFile()
        {
            try
            {
                string filePath = string.Empty;
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Filter = ArchiveHelps.GetARchiveFilters();
                // The busy ring is turned on only after a real file was chosen; the finally clears
                // it either way.
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    filePath = openFileDialog.FileName;
                }
                int archiveType = -1;
                if (File.Exists(filePath))
                {
                    this.SetProcessRingVisbility(true);
                    if (ArchiveHelps.isArchiveFile(filePath, out archiveType))
                    {
                        GAManager.SendEvent("MainWin", "OpenButton", "Times", 1, true);
                        if (FileUtils.GetFileSize(filePath) == 0)
                        {
                            MessageBox.Show(RaldaLor.Properties.Resources.Msg_ZeroFileSize, UtilManager.GetProductName(), MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }
                        //Check if open user guide or apk file
                        if (ArchiveHelps.checkAndShowingUserGuideOrApk(filePath))
                        {
                            return;
                        }
                        var bSuccess = await this.openAndViewArchiveFile(filePath, "").ConfigureAwait(false);              
                        if (!bSuccess)
                        {
                            MessageBox.Show(RaldaLor.Properties.Resources.Msg_ArchiveCorrupted);
                        }
                    }
                    else
                    {
                        MessageBox.Show(RaldaLor.Properties.Resources.Msg_ExtractSelectFile);

                    }
                }
            }
            catch
            {
                return;
            }
            finally
            {
                this.SetProcessRingVisbility(false);
            }
        }

        private RelayCommand<object> _openPathInExplorerCmd;
        public RelayCommand<object> OpenPathInExplorerCmd
        {
            get
            {
                if (this._openPathInExplorerCmd == null)
                {
                    this._openPathInExplorerCmd = new RelayCommand<object>(obj => this.OpenPathInExplorer(obj), obj => this.CanOpenPathInExplorer(obj), false);
                }
                return this._openPathInExplorerCmd;
            }
            set
            {
                this._openPathInExplorerCmd = value;
            }
        }

        private bool CanOpenPathInExplorer(object obj)
        {
            return obj != null && obj is FileItemModel;
        }

        /// <summary>
        /// Only File, Directory and Drives items carry a path on disk to reveal. MyPC and the other
        /// special entries are ignored.
        /// </summary>
        private void OpenPathInExplorer(object obj)
        {

            FileItemModel fileItem = obj as FileItemModel;
            if (fileItem != null)
            {
                if (fileItem.FileType == FileType.File || fileItem.FileType == FileType.Directory || fileItem.FileType == FileType.Drives)
                {
                    FileUtils.SelectFileInExplore(fileItem.FullName);
                }
            }
        }

        /// <summary>
        /// Wraps TryGotoFile with the busy state and turns any exception into false. The finally
        /// clears the busy state before the result reaches the caller.
        /// </summary>
        public async Task<bool> gotoFile(string file)
        {
            try
            {
                SetProcessRingVisbility(true);
                return await TryGotoFile(file).ConfigureAwait(false);
            }
            catch (Exception e)
            {
            }
            finally
            {
                SetProcessRingVisbility(false);
            }
            return false;
        }

        /// <summary>
        /// A directory always navigates and returns true. An archive file returns true when it
        /// opens, and also when it is empty or handled as a special file; in those two cases a call
        /// that is not a drag shows the containing folder with the file selected. Files that are
        /// not archives and missing paths return false.
        /// </summary>
        public async Task<bool> TryGotoFile(string file)
        {

            if (Directory.Exists(file))
            {
                await this.gotoFolderInExplore(file).ConfigureAwait(false);
                return true;
            }

            if (File.Exists(file))
            {

                int archiveType = -1;
                if (ArchiveHelps.isArchiveFile(file, out archiveType))
                {
                    if (FileUtils.GetFileSize(file) == 0)
                    {
                        MessageBox.Show(RaldaLor.Properties.Resources.Msg_ZeroFileSize, UtilManager.GetProductName(), MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        // In a drag the file is not shown in the list, but true is still returned,
                        // so DropFile does not offer contact with support.
                        if (!this.isDragJob)
                        {
                            await ViewFileInApp(file).ConfigureAwait(false);
                        }
                        return true;
                    }

                    //Check if open user guide or apk file
                    if (ArchiveHelps.checkAndShowingUserGuideOrApk(file))
                    {
                        if (!this.isDragJob)
                        {
                            await ViewFileInApp(file).ConfigureAwait(false);
                        }
                        return true;
                    }
                    bool bSuccess = await this.openAndViewArchiveFile(file, "").ConfigureAwait(false);
                    if (bSuccess)
                    {
                        return true;
                    }

                }

            }
            return false;
        }

        /// <summary>
        /// Switches to plain folder mode, lists the file's directory and selects the file by name.
        /// Returns false only when the file does not exist.
        /// </summary>
        public async Task<bool> ViewFileInApp(string file)
        {
            if (!File.Exists(file))
            {
                return false;
            }
            string expath = Path.GetDirectoryName(file);
            string fileName = Path.GetFileName(file);
            this.ViewingFileInfo.ExploreFileViewPath = expath;
            this.ViewingFileInfo.IsViewingArcihiveFile = false;
            this.ViewingFileInfo.ArchiveFileName = "";
            this.ViewingFileInfo.ArchiveFileViewPath = "";
            await gotoFolderInExplore(this.ViewingFileInfo.ExploreFileViewPath).ConfigureAwait(false);
            SetSelectedValue(fileName);
            return true;
        }

        /// <summary>
        /// Makes up to three attempts. Each waits 200 ms before trying and 800 ms after a failure,
        /// so three failures block the calling thread for about three seconds plus the attempts
        /// themselves. Returns null when every attempt fails.
        /// </summary>
        private SevenZipExtractor GetNewExtractorOfCurrentArchiveFile()
        {
            SevenZipExtractor newExtractor = null;
            for (int j = 3; j > 0; j--)
            {
                Thread.Sleep(200);
                newExtractor = ArchiveManager.GetFileExtractor(ViewingFileInfo.ArchiveFileFullName);
                if (newExtractor != null)
                {
                    break;
                }
                Thread.Sleep(800);
            }
            return newExtractor;
        }

        /// <summary>
        /// Queues the refresh on the dispatcher at Background priority and then blocks in a nested
        /// DispatcherFrame until it finishes, which gives the asynchronous loop a synchronous bool
        /// result. The loop swaps in a new extractor and lists the folder again for as long as
        /// listing returns FailedAfterAutoFillPassword. It stops on success, in drag mode, on a
        /// null extractor, or on any other failure.
        /// </summary>
        private bool refreshCurExtractor()
        {
            var frame = new DispatcherFrame() { Continue = true };
            bool bret = false;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(async () =>
            {
                try
                {
                    while (true)
                    {
                        SevenZipExtractor newExtractor = GetNewExtractorOfCurrentArchiveFile();
                        if (newExtractor == null)
                        {
                            bret = false;
                            break;
                        }
                        // The setter disposes the previous extractor, so the new one stays in
                        // place even when listing with it fails.
                        this.Extractor = newExtractor;

                        if (this.IsDragJobDoing == true)
                        {
                            bret = true;
                            break;
                        }

                        // The await yields inside the dispatcher work item. The outer frame keeps
                        // pumping messages, so the listing's own dispatcher calls can still run.
                        var nRet = await this.getFilesInArchiveFolder(this.ViewingFileInfo.ArchiveFileViewPath);
                        if (nRet == ArchiveOperateionResult.Success)
                        {
                            bret = true;
                            break;
                        }
                        else if (nRet == ArchiveOperateionResult.FailedAfterAutoFillPassword)
                        {
                            continue;
                        }
                        else
                        {
                            bret = false;
                            break;
                        }
                    }
                }
                finally
                {
                    // Ending the frame in finally lets PushFrame return even when the refresh
                    // throws, which would otherwise leave the caller blocked.
                    frame.Continue = false;
                }
            }));
            Dispatcher.PushFrame(frame);
            return bret;
        }

        /// <summary>
        /// On disk it lists the folder again, clears ArchiveManager's current-archive info and
        /// returns true. Inside an archive it returns refreshCurExtractor's result, which also
        /// creates the new extractor needed after an edit.
        /// </summary>
        public async Task<bool> refreshCurrentFileView()
        {
            if (!this.ViewingFileInfo.IsViewingArcihiveFile)
            {
                await this.getFilesInExploreFolder(this.ViewingFileInfo.ExploreFileViewPath).ConfigureAwait(false);
                ArchiveManager.ClearCurArchiveInfo();
            }
            else
            {
                return refreshCurExtractor();
            }
            return true;
        }

        /// <summary>
        /// Resets only the view state and the comments. The extractor stays open until something
        /// replaces it or closes it.
        /// </summary>
        private void CloseViewingArchiveFile()
        {
            this.ViewingFileInfo.IsViewingArcihiveFile = false;
            this.ViewingFileInfo.ArchiveFileName = "";
            this.ViewingFileInfo.ArchiveFileViewPath = "";
            this.ClearArchiveComments();
        }



        /// <summary>
        /// Creates the extractor on a pool thread, then switches the view state to the archive and
        /// lists archiveFolder. Returns false only when no extractor could be created, or, in a
        /// drag, when the archive is empty or cannot be read. When listing fails it falls back to
        /// the containing folder with the archive selected, but still returns true.
        /// </summary>
        public async Task<bool> openAndViewArchiveFile(string archiveFile, string archiveFolder)
        {
            string exploreFolder = Path.GetDirectoryName(archiveFile);
            string fileName = Path.GetFileName(archiveFile);

            if (this.isDragJob)
            {
                // In a drag, the cached password is cleared before the new extractor is created.
                ArchiveManager.ArchivePassword = "";
            }

            SevenZipExtractor newExtractor = null;
            bool bret = false;
            await Task.Run(() =>
            {
                newExtractor = ArchiveManager.GetFileExtractor(archiveFile);
            }).ConfigureAwait(false);
            if (newExtractor != null)
            {
                if (this.isDragJob == true)
                {
                    try
                    {
                        // Any exception while reading ArchiveFileData also rejects the archive,
                        // before it replaces the current view.
                        if (newExtractor.ArchiveFileData.Count == 0)
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }


                // Assigning the new extractor disposes the previous archive's extractor, even if
                // the listing below fails.
                this.Extractor = newExtractor;
                this.ViewingFileInfo.IsViewingArcihiveFile = true;
                this.ViewingFileInfo.ExploreFileViewPath = exploreFolder;
                this.ViewingFileInfo.ArchiveFileName = fileName;
                this.ViewingFileInfo.ArchiveFileViewPath = archiveFolder;

                var bSucc = await this.gotoFolderInViewingArchiveFile(this.ViewingFileInfo.ArchiveFileViewPath).ConfigureAwait(false);
                if (bSucc)
                {
                    this.getCommentsInViewingArchiveFile();
                }
                else
                {
                    // Leaves archive mode by hand instead of calling CloseViewingArchiveFile, so
                    // the comments are not cleared here; gotoFolderInExplore below clears them.
                    this.ViewingFileInfo.IsViewingArcihiveFile = false;
                    this.ViewingFileInfo.ArchiveFileName = "";
                    this.ViewingFileInfo.ArchiveFileViewPath = "";

                    await this.gotoFolderInExplore(this.ViewingFileInfo.ExploreFileViewPath).ConfigureAwait(false);
                    this.SetSelectedValue(fileName);
                }
                bret = true;
            }
            return bret;
        }

        /// <summary>
        /// Leaves Extractor null. Until refreshCurrentFileView or another open sets a new one, the
        /// listing, extraction and preview methods return early.
        /// </summary>
        private void closeCurrentExtractor()
        {
            SevenZipExtractor ext = this.Extractor;
            if (ext != null)
            {
                ext.Dispose();
                this.Extractor = null;
            }
        }

        /// <summary>
        /// Rebuilds the navigation entries on the dispatcher, leaves archive mode, records the
        /// folder as a plain Directory view and lists it. A missing folder only shows a message and
        /// changes no state.
        /// </summary>
        private async Task gotoFolderInExplore(string folder)
        {
            if (Directory.Exists(folder))
            {
                // Invoke blocks until the entries are rebuilt on the UI thread, because this
                // method may continue on a pool thread after an earlier ConfigureAwait(false).
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    UpdateLinkItems(folder);
                }));

                this.CloseViewingArchiveFile();
                this.ViewingFileInfo.ExploreFileViewPath = folder;
                this.ViewingFileInfo.CurViewingExploreFolderType = FileType.Directory;
                await getFilesInExploreFolder(folder).ConfigureAwait(false);

            }
            else
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_FoldNotExist);
            }
        }

        /// <summary>
        /// Lists first and updates ViewingFileInfo afterwards. The Desktop list starts with a MyPC
        /// entry added by getFilesInSpecialFolder.
        /// </summary>
        private async Task gotoFolderInDesktop()
        {
            await getFilesInSpecialFolder(FileType.SpecialFolderDesktop).ConfigureAwait(false);
            this.ViewingFileInfo.CurViewingExploreFolderType = FileType.SpecialFolderDesktop;
            this.CloseViewingArchiveFile();
            this.ViewingFileInfo.ExploreFileViewPath = DirUtils.GetPathOfSpecialFolder(FileType.SpecialFolderDesktop);
        }

        /// <summary>
        /// MyPC has no path of its own, so ExploreFileViewPath becomes empty. TryGotoPreviousFolder
        /// then uses the MyPC type to move to the Desktop.
        /// </summary>
        private async void gotoFolderInMyComputer()
        {
            await getFilesInSpecialFolder(FileType.SpecialFolderMyComputer).ConfigureAwait(false);
            this.ViewingFileInfo.CurViewingExploreFolderType = FileType.SpecialFolderMyComputer;
            this.CloseViewingArchiveFile();
            this.ViewingFileInfo.ExploreFileViewPath = "";
        }

        /// <summary>
        /// Used for the five library folders. Their type is stored so that TryGotoPreviousFolder
        /// climbs to the parent folder on disk.
        /// </summary>
        private async Task gotoFolderInSpecialFolder(FileType fileType)
        {
            await getFilesInSpecialFolder(fileType).ConfigureAwait(false);        
            this.ViewingFileInfo.CurViewingExploreFolderType = fileType;
            this.CloseViewingArchiveFile();
            this.ViewingFileInfo.ExploreFileViewPath = DirUtils.GetPathOfSpecialFolder(fileType);
        }

        /// <summary>
        /// Sets the folder being viewed inside the archive and fills the list. When a cached
        /// password fails, one retry is made with a new extractor, which stays in place even when
        /// that retry fails, because the setter has disposed the previous one.
        /// </summary>
        private async Task<bool> gotoFolderInViewingArchiveFile(string file)
        {
            if (this.Extractor != null)
            {
                // The inner path is stored before listing, so it stays changed even when listing
                // fails and false is returned.
                this.ViewingFileInfo.ArchiveFileViewPath = file;
                var nRet = await getFilesInArchiveFolder(this.ViewingFileInfo.ArchiveFileViewPath).ConfigureAwait(false);
                if (nRet == ArchiveOperateionResult.Success)
                {
                    return true;
                }
                else if (nRet == ArchiveOperateionResult.FailedAfterAutoFillPassword)
                {

                    var newExtractor = GetNewExtractorOfCurrentArchiveFile();
                    if (newExtractor != null)
                    {
                        this.Extractor = newExtractor;

                        var nRet2 = await getFilesInArchiveFolder(this.ViewingFileInfo.ArchiveFileViewPath).ConfigureAwait(false);
                        if (nRet2 == ArchiveOperateionResult.Success)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Fills FileList without any await inside, so the work runs synchronously on the calling
        /// thread. MyPC gets the ready drives. The Desktop and the library folders get their
        /// visible subfolders and then their files, one level deep, and the Desktop also gets a
        /// MyPC entry first. Access errors show a message and keep whatever was already added.
        /// </summary>
        private async Task getFilesInSpecialFolder(FileType fileType)
        {
            if (fileType == FileType.File)
            {
                return;
            }

            var list = _fileList;
            if (list == null)
            {
                this._fileList = new FileItemModelCollection();
                list = this._fileList;
            }

            try
            {
                // The list is cleared before the type checks, so a blank or missing special folder
                // leaves an empty list with no message.
                list?.Clear();

                if (fileType == FileType.SpecialFolderMyComputer)
                {
                    if(FileItemDrives != null)
                    {
                        foreach (var item in FileItemDrives)
                        {
                            list?.Add(item);
                        }
                    }
                }
                else if (fileType == FileType.SpecialFolderDesktop ||
                    fileType == FileType.SpecialFolderMyDocuments ||
                    fileType == FileType.SpecialFolderMyDownloads ||
                    fileType == FileType.SpecialFolderMyMusic ||
                    fileType == FileType.SpecialFolderMyPictures ||
                    fileType == FileType.SpecialFolderMyVideos)
                {
                    if (fileType == FileType.SpecialFolderDesktop)
                    {
                        // Added before the Desktop folder is read, so MyPC stays even if reading
                        // the folder fails.
                        list?.Add(FileItemMyComputer);
                    }
                    string specialFolder = DirUtils.GetPathOfSpecialFolder(fileType);
                    if (string.IsNullOrWhiteSpace(specialFolder))
                    {
                        return;
                    }
                    DirectoryInfo d = new DirectoryInfo(specialFolder);
                    if (!d.Exists)
                    {
                        return;
                    }
                    var dd = d.GetDirectories();
                    foreach (DirectoryInfo di in dd)
                    {
                        // Hidden folders and files are skipped; GetAllFilesInViewingExploreFolder
                        // does not skip them when compressing.
                        if ((di.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            DirectoryInfo du = di.Parent;
                            list?.Add(new FileItemModel(du.FullName, di.Name, 0, di.LastWriteTime, FileType.Directory, false, -1, ""));
                        }
                    }
                    var ff = d.GetFiles();
                    foreach (FileInfo fi in ff)
                    {
                        if ((fi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            list?.Add(new FileItemModel(fi.DirectoryName, fi.Name, (ulong)fi.Length, fi.LastWriteTime, FileType.File, false, -1, ""));
                        }

                    }
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_FoldNotAccess, "", MessageBoxButton.OK);
            }

        }

        /// <summary>
        /// Swallows any exception from the listing, so callers see a normal completion.
        /// </summary>
        private async Task getFilesInExploreFolder(string dirPath)
        {

            try
            {
                await TryGetFilesInExploreFolder(dirPath).ConfigureAwait(false);
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Clears the list on the dispatcher, builds the visible subfolders and then the files on a
        /// pool thread, and adds them back on the dispatcher, so directories come before files. A
        /// blank path returns without clearing. A missing folder shows a message and keeps the old
        /// items.
        /// </summary>
        private async Task TryGetFilesInExploreFolder(string dirPath)
        {

            var list = _fileList;
            if (list == null)
            {
                this._fileList = new FileItemModelCollection();
                list = this._fileList;
            }
            // The list cannot be null here after the line above, so in practice only a blank path
            // returns early.
            if (string.IsNullOrWhiteSpace(dirPath) || list == null)
            {

                return;
            }

            if (!Directory.Exists(dirPath))
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_FoldNotExistChooseAnother, "", MessageBoxButton.OK);
                return;
            }

            // Invoke blocks until the list is cleared, so the items added below never mix with the
            // old ones.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                list?.Clear();
            }));

            try
            {
                List<FileItemModel> tempList = await Task.Run(()=>
                {
                    DirectoryInfo d = new DirectoryInfo(dirPath);
                    List<FileItemModel> curList = new List<FileItemModel>();
                    var dd = d.GetDirectories();
                    foreach (DirectoryInfo di in dd)
                    {
                        if ((di.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            DirectoryInfo du = di.Parent;
                            curList?.Add(new FileItemModel(du.FullName, di.Name, 0, di.LastWriteTime, FileType.Directory, false, -1, ""));
                        }
                    }
                    var ff = d.GetFiles();
                    foreach (FileInfo fi in ff)
                    {
                        if ((fi.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden)
                        {
                            curList?.Add(new FileItemModel(fi.DirectoryName, fi.Name, (ulong)fi.Length, fi.LastWriteTime, FileType.File, false, -1, ""));
                        }
                    }
                    return curList;
                }).ConfigureAwait(false);

                // The dispatcher operation is awaited, so this method completes only after every
                // item has been added.
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach(var t in tempList)
                    {
                        list.Add(t);
                    }
                })) ;

               
            }
            catch (Exception e)
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_FoldNotAccess, "", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Lists one level of the archive below dirPath from ArchiveFileData. A direct file entry
        /// becomes a File item carrying its archive index and stored name. For a deeper entry or a
        /// directory entry, the first segment below dirPath becomes a Directory item, with
        /// duplicates removed by a HashSet. Any exception, which is where wrong or cancelled
        /// passwords surface, is mapped to an ArchiveOperateionResult from ArchiveManager's
        /// password flags.
        /// </summary>
        private async Task<ArchiveOperateionResult> getFilesInArchiveFolder(string dirPath)
        {
            var list = _fileList;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (list == null)
                {
                    this._fileList = new FileItemModelCollection();
                    list = this._fileList;
                }
            }));
            Console.Write("List Compressed File View: " + dirPath);
            int depth = 0;
            // Filled and read inside the Task.Run below, after the entry loop, so only the pool
            // thread touches it.
            HashSet<string> dirsInCurDepth = new HashSet<string>();
            string folderPrefix = "";
            // Checked after the list has been created but before it is cleared, so a missing
            // extractor leaves the previous items on screen.
            if (this.Extractor == null)
            {
                return ArchiveOperateionResult.FailedWithOtherError;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                list?.Clear();
            }));
            

            // depth is the number of path segments in dirPath, and folderPrefix is the prefix an entry
            // must start with. Example: "a\b" gives depth 2 and prefix "a\b\". The entry
            // "a\b\c.txt" splits into 3 parts, so delta = 3 − 2 − 1 = 0 and it is listed as file
            // "c". The entry "a\b\d\e.txt" has delta 1 and adds directory "d".
            if (dirPath?.Length > 0)
            {
                depth = dirPath.Split('\\').Count();
                folderPrefix = dirPath + "\\";
            }

            try
            {
                List<FileItemModel> tempList = await Task.Run(()=>
                {
                    List<FileItemModel> curList = new List<FileItemModel>();
                    foreach (ArchiveFileInfo fileInfo in this.Extractor.ArchiveFileData)
                    {
                        // Leading and trailing backslashes are trimmed so that names with and
                        // without a leading slash split the same way.
                        var entryName = fileInfo.FileName.Trim('\\');
                        var segments = entryName.Split('\\');
                        //may be equal to 0 if dir
                        int delta = segments.Count() - depth - 1;
                        if (delta >= 0)
                        {
                            // An empty prefix matches every entry, so at the root, with depth 0,
                            // every top-level name is listed.
                            if (entryName.StartsWith(folderPrefix))
                            {
                                if (delta == 0)
                                {
                                    if (!fileInfo.IsDirectory)
                                    {
                                        curList.Add(new FileItemModel(dirPath, segments[depth], fileInfo.Size, fileInfo.LastWriteTime, FileType.File, true, fileInfo.Index, fileInfo.FileName));
                                    }
                                    else
                                    {
                                        // A directory entry exactly at this level is added as a
                                        // folder name. The HashSet merges it with the same name
                                        // implied by the files beneath it.
                                        dirsInCurDepth.Add(segments[depth]);
                                    }
                                }
                                else if (delta > 0)
                                {
                                    dirsInCurDepth.Add(segments[depth]);
                                }
                            }
                        }

                    }

                    foreach (var item in dirsInCurDepth)
                    {
                        // Folder items get DateTime.Now as their time and a path made of dirPath,
                        // a backslash and the name. At the root this gives a leading backslash, as
                        // in "\docs".
                        curList?.Add(new FileItemModel(dirPath, item, 0, DateTime.Now, FileType.Directory, true, -1, dirPath + "\\" + item));
                    }
                    return curList;
                }).ConfigureAwait(false);

                // Because the delegate is async, the awaited dispatcher operation ends at its
                // first Task.Delay, which comes right after the first item (0 % 30000 is 0). The
                // remaining items, with a pause every 30000, and the reselection of _lastName
                // finish after this method has returned Success.
                await Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                {
                    for (int i = 0; i < tempList.Count; i++)
                    {
                        list.Add(tempList[i]);
                        if (i % 30000 == 0)
                        {
                            await Task.Delay(10);
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(_lastName))
                    {
                        this.SetSelectedValue(_lastName);
                    }
                })) ;

                
            }
            catch (Exception e)
            {
                // Checked in order: a cancelled prompt gives UserCancelInputPassword. A failing
                // cached password that was filled in automatically is cleared and gives
                // FailedAfterAutoFillPassword, which callers retry with a new extractor. A failing
                // typed password offers support and is cleared. Anything else offers support and
                // gives FailedWithOtherError.
                GAManager.SendEvent("ArchiveException", "Total", "GetFiles", 1, true);
                if (ArchiveManager.IsPasswordAsked)
                {
                    GAManager.SendEvent("ArchiveException", "PasswordAsked", "GetFiles", 1, true);
                    if (ArchiveManager.IsPasswordCancelled)
                    {
                        GAManager.SendEvent("ArchiveException", "UserCancelPassword", "GetFiles", 1, true);
                        return ArchiveOperateionResult.UserCancelInputPassword;
                    }
                    if (ArchiveManager.IsCachedPasswordAutoFilled)
                    {
                        GAManager.SendEvent("ArchiveException", "CachedPasswordAutoFilled", "GetFiles", 1, true);
                        ArchiveManager.ClearArchivePassword();
                        return ArchiveOperateionResult.FailedAfterAutoFillPassword;
                    }
                    if (!string.IsNullOrWhiteSpace(ArchiveManager.ArchivePassword))
                    {
                        GAManager.SendEvent("ArchiveException", "UserInputPassword", "GetFiles", 1, true);
                        ZipUtils.askContactSupport("MainWin", ViewingFileInfo.ArchiveFileFullName, true, true);
                        ArchiveManager.ClearArchivePassword();
                        return ArchiveOperateionResult.FailedAfterUserInputPassword;
                    }
                }
                GAManager.SendEvent("ArchiveException", "OtherExcpetion", "GetFiles", 1, true);
                ZipUtils.askContactSupport("MainWin", ViewingFileInfo.ArchiveFileFullName);
                return ArchiveOperateionResult.FailedWithOtherError;
            }
            return ArchiveOperateionResult.Success;
        }

        /// <summary>
        /// Copies a non-empty archive property named "Comment", compared ignoring case, into
        /// Comments. If there is none, Comments keeps its current value.
        /// </summary>
        private void getCommentsInViewingArchiveFile()
        {
            if (this.Extractor != null)
            {
                if (this.Extractor.ArchiveProperties != null && this.Extractor.ArchiveProperties.Count > 0)
                {
                    foreach (var prop in this.Extractor.ArchiveProperties)
                    {
                        if (prop.Name.Equals("Comment", StringComparison.OrdinalIgnoreCase))
                        {
                            if (prop.Value != null && prop.Value.ToString().Length > 0)
                            {
                                Comments = prop.Value.ToString();
                            }
                        }
                    }
                }
            }
        }

        private void ClearArchiveComments()
        {
            Comments = "";
        }

        /// <summary>
        /// Extracts one entry, or the whole archive, to ArchiveManager's temp folder and opens it.
        /// An entry extracted on its own is marked read-only. CheckAndOpenFile returning 0 opens
        /// the file with the system handler, and 2 only enables the rate prompt. Failures delete
        /// any partly extracted file and are classified like listing failures.
        /// </summary>
        private ArchiveOperateionResult tryOpenFileInViewingArchive(FileItemModel fileItem, bool bExtractAll = false)
        {
            string fname = "";
            try
            {
                SetProcessRingVisbility(true, 1000);
                GAManager.SendEvent("MainWin", "DoubleClickExtractFile", "Extract", 1, true);
                ZipUtils.GASendArchiveFileDoubleClickExtEvent(fileItem.FileName);
                this.CouldShowRate = false;
                this.extractFileInViewingArchive(fileItem, out fname, bExtractAll);
                // A blank or missing fname, for example when the archive is not being viewed or
                // the temp folder is missing, shows the not-accessible message instead of opening.
                if (!string.IsNullOrWhiteSpace(fname) && File.Exists(fname))
                {
                    if (!bExtractAll)
                    {
                        //Set file as read only in case of file will be viewed as save mode 
                        File.SetAttributes(fname, FileAttributes.ReadOnly);
                    }

                    // CouldShowRate stays false for any result other than 0 or 2.
                    int result = EmbededOpenFileUtils.CheckAndOpenFile(fname, "DoubleClickCallArchiveFile");
                    if (result == 0)
                    {
                        //System process handle double click event, so we directly open it
                        CouldShowRate = true;
                        FileUtils.OpenFile(fname);
                    }
                    else if (result == 2)
                    {
                        CouldShowRate = true;
                    }

                }
                else
                {
                    MessageBox.Show(RaldaLor.Properties.Resources.Msg_FileNotAcess);
                }

                // Also reached after the not-accessible message, so callers get Success even when
                // extraction produced no file.
                return ArchiveOperateionResult.Success;


            }
            catch (Exception e)
            {
                // This HResult is the only failure mapped to FailedWithThreadAccess. It returns
                // before the event is sent and before cleanup, so a partly extracted file is kept.
                if (e.HResult == -2147467262) //{"Invalid access to memory location. (Exception from HRESULT: 0x80004003 (E_POINTER))"}
                {
                    return ArchiveOperateionResult.FailedWithThreadAccess;
                }

                GAManager.SendEvent("ArchiveException", "Total", "DoubleClick", 1, true);
                if (!string.IsNullOrWhiteSpace(fname) && File.Exists(fname))
                {
                    FileUtils.DeleteFile(fname, FileType.File);
                }
                if (ArchiveManager.IsPasswordAsked)
                {

                    GAManager.SendEvent("ArchiveException", "PasswordAsked", "DoubleClick", 1, true);
                    if (ArchiveManager.IsPasswordCancelled)
                    {
                        GAManager.SendEvent("ArchiveException", "UserCancelPassword", "DoubleClick", 1, true);
                        return ArchiveOperateionResult.UserCancelInputPassword;
                    }
                    if (ArchiveManager.IsCachedPasswordAutoFilled)
                    {
                        GAManager.SendEvent("ArchiveException", "CachedPasswordAutoFilled", "GetFiles", 1, true);
                        ArchiveManager.ClearArchivePassword();
                        return ArchiveOperateionResult.FailedAfterAutoFillPassword;
                    }
                    if (!string.IsNullOrWhiteSpace(ArchiveManager.ArchivePassword))
                    {
                        GAManager.SendEvent("ArchiveException", "UserInputPassword", "DoubleClick", 1, true);
                        ZipUtils.askContactSupport("MainWin", ViewingFileInfo.ArchiveFileFullName, true, true);
                        ArchiveManager.ClearArchivePassword();
                        // Unlike the listing path, a typed-password failure here also clears the
                        // password on the extractor itself.
                        this.Extractor.PasswordClear();
                        return ArchiveOperateionResult.FailedAfterUserInputPassword;
                    }
                }
                GAManager.SendEvent("ArchiveException", "OtherExcpetion", "DoubleClick", 1, true);
                ZipUtils.askContactSupport("MainWin", ViewingFileInfo.ArchiveFileFullName);
                return ArchiveOperateionResult.FailedWithOtherError;
            }
            finally
            {
                SetProcessRingVisbility(false);
            }
        }

        /// <summary>
        /// Bound to the loading state of the preview. updateSelectedFilePreview sets it after its
        /// early checks and clears it in its finally.
        /// </summary>
        private bool _isGetingPreviewImage;
        public bool IsGetingPreviewImage
        {
            get
            {
                return _isGetingPreviewImage;
            }
            set
            {
                SetProperty(ref _isGetingPreviewImage, value);
            }
        }

        /// <summary>
        /// Decodes the image with Magick.NET on a pool thread, checking the token between steps,
        /// converts it to a GDI bitmap handle and wraps that in a WPF BitmapSource. The outer
        /// finally disposes the Bitmap and the MagickImage. Cancellation is rethrown; any other
        /// failure returns null.
        /// </summary>
        private async Task<BitmapSource> GetFileImage(string fullName, CancellationToken cancellationToken)
        {
            MagickImage mimage = null;
            System.Drawing.Bitmap bm = null;
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                await Task.Run(() =>
                {
                    // Sets Magick.NET's memory limit as a percentage of total memory. The setting
                    // applies to the whole process and is applied again on every call.
                    ResourceLimits.LimitMemory(new Percentage(89));
                    cancellationToken.ThrowIfCancellationRequested();
                    mimage = new MagickImage(fullName);
                    cancellationToken.ThrowIfCancellationRequested();
                    bm = mimage.ToBitmap();
                    cancellationToken.ThrowIfCancellationRequested();
                    hBitmap = bm.GetHbitmap();
                    cancellationToken.ThrowIfCancellationRequested();

                }, cancellationToken);

         

                BitmapSource bms = null;
                try
                {
                    // Copy the bitmap to the format compatible with WPF image
                    bms = Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
                catch (Win32Exception e)
                {
                    // A Win32Exception from the conversion gives a null preview instead of an
                    // error.
                    bms = null;
                }
                finally
                {
                    // The HBITMAP is deleted once CreateBitmapSourceFromHBitmap has had its chance
                    // to copy it, whether or not that succeeded.
                    NativeMethods.DeleteObject(hBitmap);
                }
                return bms;
            }
            catch (OperationCanceledException e)
            {
                throw e;
            }
            catch (Exception e)
            {
            }
            finally
            {
                bm?.Dispose();
                mimage?.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Extracts the entry to the temp folder and decodes it with GetFileImage. When a file
        /// exists afterwards it returns Success with the image, which may be null. When no file
        /// appeared it returns FailedWithOtherError, and the catch returns the password-related
        /// results.
        /// </summary>
        private async Task<(BitmapSource, ArchiveOperateionResult)> tryGetFileImageInViewingArchive(FileItemModel fileItem, CancellationToken cancellationToken)
        {
            string fname = "";
            try
            {
                GAManager.SendEvent("MainWin", "ImagePreview", "Extract", 1, true);
             
                this.extractFileInViewingArchive(fileItem, out fname, false);
                if (!string.IsNullOrWhiteSpace(fname) && File.Exists(fname))
                {
                    var bms = await GetFileImage(fname, cancellationToken).ConfigureAwait(false);
                    return (bms, ArchiveOperateionResult.Success);
                }
            }
            catch (OperationCanceledException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Here the same HResult maps to FailedAfterAutoFillPassword, the result on which
                // updateSelectedFilePreview retries with a new extractor.
                if (e.HResult == -2147467262) //{"Invalid access to memory location. (Exception from HRESULT: 0x80004003 (E_POINTER))"}
                {
                    return (null, ArchiveOperateionResult.FailedAfterAutoFillPassword);
                }

                GAManager.SendEvent("ArchiveException", "Total", "Preview", 1, true);
                if (!string.IsNullOrWhiteSpace(fname) && File.Exists(fname))
                {
                    FileUtils.DeleteFile(fname, FileType.File);
                }
                if (ArchiveManager.IsPasswordAsked)
                {

                    GAManager.SendEvent("ArchiveException", "PasswordAsked", "Preview", 1, true);
                    if (ArchiveManager.IsPasswordCancelled)
                    {
                        GAManager.SendEvent("ArchiveException", "UserCancelPassword", "Preview", 1, true);
                        return (null, ArchiveOperateionResult.UserCancelInputPassword);
                    }
                    if (ArchiveManager.IsCachedPasswordAutoFilled)
                    {
                        GAManager.SendEvent("ArchiveException", "CachedPasswordAutoFilled", "GetFiles", 1, true);
                        ArchiveManager.ClearArchivePassword();
                        return (null, ArchiveOperateionResult.FailedAfterAutoFillPassword);
                    }
                    if (!string.IsNullOrWhiteSpace(ArchiveManager.ArchivePassword))
                    {
                        GAManager.SendEvent("ArchiveException", "UserInputPassword", "Preview", 1, true);
                        ZipUtils.askContactSupport("MainWin", ViewingFileInfo.ArchiveFileFullName, true, true);
                        ArchiveManager.ClearArchivePassword();
                        this.Extractor.PasswordClear();
                        return (null, ArchiveOperateionResult.FailedAfterUserInputPassword);
                    }
                }
                GAManager.SendEvent("ArchiveException", "OtherExcpetion", "Preview", 1, true);
            }
            return (null, ArchiveOperateionResult.FailedWithOtherError);
        }

        /// <summary>
        /// Sets fname to the entry's path under ArchiveManager.TemporaryDirectory and extracts only
        /// when no file is there yet, so opening the same entry again reuses the earlier copy.
        /// bExtractAll first resets the temp folder and then extracts everything. fname stays blank
        /// when the archive is not being viewed, the item or extractor is missing, or the temp
        /// folder is missing, and is blanked when the combined path leaves the temp folder.
        /// </summary>
        private void extractFileInViewingArchive(FileItemModel fileItem, out string fname, bool bExtractAll = false)
        {
            fname = "";
            if (!this.ViewingFileInfo.IsViewingArcihiveFile || fileItem == null || string.IsNullOrWhiteSpace(fileItem.FullName) || this.Extractor == null)
            {
                return;
            }
            // Resetting the temp folder before computing fname means the File.Exists check below
            // sees an empty folder, so extract-all always runs in this mode.
            if (bExtractAll)
            {
                ArchiveManager.ResetTemporaryDirectory();
            }
            string tempDir = ArchiveManager.TemporaryDirectory;
            if (string.IsNullOrWhiteSpace(tempDir) || !Directory.Exists(tempDir))
            {
                return;
            }
            // Example: temp folder "T:\tmp" and entry "a\b.png" give "T:\tmp\a\b.png". An entry
            // named "..\x" resolves to "T:\x" and is rejected.
            fname = Path.Combine(tempDir, fileItem.FullName);
            if (!IsPathInsideFolder(fname, tempDir))
            {
                fname = "";
                return;
            }
            // A single entry is extracted by its in-archive name, with the header slash added when
            // the archive stores names that way.
            if (!File.Exists(fname))
            {
                if (bExtractAll)
                {
                    this.Extractor.ExtractArchive(tempDir);
                }
                else
                {
                    string slash = ArchiveManager.IsSlashAtHeader(Extractor) ? "\\" : "";
                    string fullPathInArchive = slash + fileItem.FullName;
                    string[] strArr = { fullPathInArchive };
                    this.Extractor.ExtractFiles(tempDir, strArr);
                }
            }
        }

        /// <summary>
        /// Normalises both paths with Path.GetFullPath and adds one separator to the folder, so a
        /// sibling that shares the prefix fails. Example: folder "C:\t" accepts "C:\t\a.txt" but
        /// rejects "C:\tmp\a.txt" and "C:\t" itself. The comparison ignores case.
        /// </summary>
        private static bool IsPathInsideFolder(string path, string folder)
        {
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Batch form of extractFileInViewingArchive. It collects the entries not yet present in
        /// the temp folder, skips any whose target leaves it, and extracts them in one ExtractFiles
        /// call; fname ends as the last accepted target. On failure it deletes the planned targets
        /// and rethrows. The finally always replaces Extractor with a new one, which may be null.
        /// </summary>
        private void extractFileToTemp(List<ExtractFileInfo> fileItems, out string fname, bool bExtractAll = false)
        {
            List<string> listFiles = new List<string>();
            fname = "";
            try
            {
                var fileItem = fileItems.FirstOrDefault();
                if (!this.ViewingFileInfo.IsViewingArcihiveFile || fileItem == null || string.IsNullOrWhiteSpace(fileItem.FileName) || this.Extractor == null)
                {
                    return;
                }

                if (bExtractAll)
                {
                    ArchiveManager.ResetTemporaryDirectory();
                }
                string tempDir = ArchiveManager.TemporaryDirectory;
                if (string.IsNullOrWhiteSpace(tempDir) || !Directory.Exists(tempDir))
                {
                    return;
                }
                List<string> needExtractFiles = new List<string>();
                foreach (var t_item in fileItems)
                {
                    // Here each target is built from t_item.FileName, while
                    // extractFileInViewingArchive uses FullName.
                    string target = Path.Combine(tempDir, t_item.FileName);
                    if (!IsPathInsideFolder(target, tempDir))
                    {
                        continue;
                    }
                    fname = target;
                    if (!File.Exists(fname))
                    {
                        if (bExtractAll)
                        {
                            this.Extractor.ExtractArchive(tempDir);
                        }
                        else
                        {
                            string slash = ArchiveManager.IsSlashAtHeader(Extractor) ? "\\" : "";
                            string fullPathInArchive = slash + t_item.FileName;
                            needExtractFiles.Add(fullPathInArchive);
                        }
                        listFiles.Add(fname);
                    }
                }
                // Called even when nothing was collected, in which case it receives an empty
                // array.
                this.Extractor.ExtractFiles(tempDir, needExtractFiles.ToArray());
            }
            catch (Exception e)
            {
                foreach (var t_file in listFiles)
                {
                    if (!string.IsNullOrWhiteSpace(t_file) && File.Exists(t_file))
                    {
                        FileUtils.DeleteFile(t_file, FileType.File);
                    }
                }
                throw e;
            }
            finally
            {
                // Runs on success and on failure. The old extractor is disposed and may be
                // replaced with null if no new one can be created within
                // GetNewExtractorOfCurrentArchiveFile's three attempts.
                this.Extractor = GetNewExtractorOfCurrentArchiveFile();
            }
        }

        /// <summary>
        /// Called from the compressor thread through ArchiveManager._modifyStartHandle. Each of the
        /// three callbacks uses a blocking Invoke to reach the window on the UI thread and does
        /// nothing once the window is gone.
        /// </summary>
        private void beginModifyArchive(int percent)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.modifyprg_win != null)
                {
                    this.modifyprg_win.modifyPercentText.Text = percent.ToString() + "%";
                }
            }));
        }

        private void updateArchiveModifyPercent(int percent)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.modifyprg_win != null)
                {
                    this.modifyprg_win.modifyPercentText.Text = percent.ToString() + "%";
                }
            }));
        }

        /// <summary>
        /// Closing the window ends the ShowDialog call in the method that started the modification,
        /// letting it move on to the refresh. Setting the field to null tells the worker's finally
        /// that nothing is left to close.
        /// </summary>
        private void endModifyArchive(int percent)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.modifyprg_win != null)
                {
                    this.modifyprg_win.modifyPercentText.Text = percent.ToString() + "%";
                    this.modifyprg_win.Close();
                    this.modifyprg_win = null;
                }
            }));
        }
    }
}
