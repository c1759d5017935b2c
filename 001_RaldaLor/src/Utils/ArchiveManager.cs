/*
 * Holds process-wide state for one archive at a time and builds SevenZipSharp extractors and
 * compressors around it. GetFileExtractor switches the current archive, which resets password
 * state and fetches a fresh temporary directory, then opens it with the password entered earlier
 * if one was asked for. When the library needs a password, extr_GetArchivePassword runs on the UI
 * thread, offers a cached password once per archive and otherwise shows a password dialog, saving
 * or removing the cache entry. Progress from extraction and compression is passed on to the public
 * static delegates, which callers set before starting work.
 */
using RaldaLor.Models;
using RaldaLor.ViewModels;
using RaldaLor.Views;
using SevenZip;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;

namespace RaldaLor.Utils
{
    /// <summary>
    /// All members are static, so every caller shares one current archive, one password and one set
    /// of progress callbacks.
    /// </summary>
    internal class ArchiveManager
    {
        private static string _archiveFile;
        private static string _archivePassword;
        private static bool _isPasswordAsked;
        private static bool _isPasswordCancelled;
        private static bool _isCachedPasswordAutoFilled;
        /// <summary>
        /// Survives ClearArchivePassword so a cached password is offered only once per archive; it
        /// is reset only when GetFileExtractor switches archives or ClearCurArchiveInfo runs.
        /// </summary>
        private static bool _hasTriedCachedPassword;
        private static string _temporaryDirectory;

        //static update
        private static  ArchiveCachedPasswordViewModel ArchiveCachedPasswordVM;
        public static UpdatePercentHandle _updatePercentHandle        = null; //解压
        public static UpdatePercentHandle _modifyStartHandle          = null; //压缩。开始
        public static UpdatePercentHandle _updateModifyPercentHandle  = null; //压缩。更新进度
        public static UpdatePercentHandle _modifyEndHandle            = null; //压缩。结束

        /// <summary>
        /// Called at the start of every password request, before any cached password or dialog is
        /// tried.
        /// </summary>
        public static UserHaveInputPasswordSucc _inputPassword        = null; //输入密码成功

        public delegate void UpdatePercentHandle(int percent);
        public delegate void UserHaveInputPasswordSucc();

        /// <summary>
        /// Resolves the cached-password view model from the SimpleIoc container, so it must be
        /// registered there before ArchiveManager is first used.
        /// </summary>
        static ArchiveManager()
        {
            ArchiveCachedPasswordVM = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ArchiveCachedPasswordViewModel>();
        }

        public static string ArchiveFile
        {
            get
            {
                return _archiveFile;
            }
            // A new temporary directory is fetched only when the value is non-blank and differs
            // from the previous one; setting it to blank keeps the old path, but
            // TemporaryDirectory then returns blank anyway.
            set
            {
                string previousArchiveFile = _archiveFile;
                _archiveFile = value;
                if (!string.IsNullOrWhiteSpace(_archiveFile) && !_archiveFile.Equals(previousArchiveFile))
                {
                    _temporaryDirectory = DirUtils.GetTemporaryDirectoryRaldaLor();
                }
            }
        }

        public static string ArchivePassword
        {
            get
            {
                return _archivePassword;
            }
            set
            {
                _archivePassword = value;
            }
        }

        public static bool IsPasswordAsked
        {
            get
            {
                return _isPasswordAsked;
            }
            set
            {
                _isPasswordAsked = value;
            }
        }

        public static bool IsPasswordCancelled
        {
            get
            {
                return _isPasswordCancelled;
            }
            set
            {
                _isPasswordCancelled = value;
            }
        }

        public static bool IsCachedPasswordAutoFilled
        {
            get
            {
                return _isCachedPasswordAutoFilled;
            }

            set
            {
                _isCachedPasswordAutoFilled = value;
            }
        }

        public static bool HasTriedCachedPassword
        {
            get
            {
                return _hasTriedCachedPassword;
            }

            set
            {
                _hasTriedCachedPassword = value;
            }
        }

        /// <summary>
        /// Returns blank when no archive is set; otherwise fetches a new directory if none is held
        /// or the held one no longer exists, for example after it was deleted between extractions.
        /// </summary>
        public static string TemporaryDirectory
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ArchiveFile))
                {
                    return "";
                }

                if (string.IsNullOrWhiteSpace(_temporaryDirectory) ||
                    !Directory.Exists(_temporaryDirectory))
                {
                    _temporaryDirectory = DirUtils.GetTemporaryDirectoryRaldaLor();
                }
                return _temporaryDirectory;
            }
        }

        /// <summary>
        /// Only drops the held path, so the next TemporaryDirectory read fetches a new one; nothing
        /// on disk is touched here.
        /// </summary>
        public static void ResetTemporaryDirectory()
        {
            _temporaryDirectory = null;
        }

        /// <summary>
        /// Returns an extractor with progress handlers attached, or null for a blank path or when
        /// creation fails; on failure the password state and current archive are cleared so the
        /// next call starts fresh.
        /// </summary>
        public static SevenZipExtractor GetFileExtractor(string archiveFile)
        {
            if (!string.IsNullOrWhiteSpace(archiveFile))
            {
                SevenZipExtractor extractor = null;
                try
                {
                    // Switching to a different archive drops the previous archive's password and
                    // lets the cached password be tried again for the new one.
                    if (!archiveFile.Equals(ArchiveManager.ArchiveFile))
                    {
                        ClearArchivePassword();
                        HasTriedCachedPassword = false;
                        ArchiveManager.ArchiveFile = archiveFile;                    
                    }

                    // Passes the password entered earlier for this same archive straight to the
                    // constructor.
                    if (IsPasswordAsked && !string.IsNullOrWhiteSpace(ArchivePassword))
                    {
                        extractor = CreateExtractor(archiveFile, ArchivePassword);
                    }
                    else
                    {
                        extractor = CreateExtractor(archiveFile);
                    }

                    // Exceptions from creating or checking the extractor are swallowed, so only a
                    // null extractor counts as failure below.
                    CheckValidExtractor(extractor);
                } 
                catch
                {

                }

                if (extractor != null)
                {
                    extractor.Extracting += new EventHandler<ProgressEventArgs> (extr_Extracting);
                    extractor.FileExtractionStarted += new EventHandler<FileInfoEventArgs>(extr_FileExtractionStarted);
                    extractor.FileExists += new EventHandler<FileOverwriteEventArgs>(extr_FileExists);
                    extractor.ExtractionFinished += new EventHandler<EventArgs>(extr_ExtractionFinished);
                    return extractor;

                }
                // Reached when the file is missing, is not recognised as an archive, or the
                // constructor threw.
                ClearArchivePassword();
                ArchiveManager.ArchiveFile = "";
            }

            return null;
        }

        /// <summary>
        /// Counts an extractor as valid only when it lists at least one entry; an exception while
        /// reading the entries also gives false.
        /// </summary>
        private static bool CheckValidExtractor(SevenZipExtractor extractor)
        {
            try
            {
                if (extractor == null || extractor.ArchiveFileData == null || extractor.ArchiveFileData.Count <= 0)
                {
                    return false;
                }
                return true;
            }
            catch
            {

            }
            return false;
        }


        /// <summary>
        /// Returns null unless the file exists and is recognised as an archive; the compressor
        /// appends to it at fast level and reports progress through the modify delegates.
        /// </summary>
        public static SevenZipCompressor CreateCompressor(String file, OutArchiveFormat format)
        {
            int formatIndex = -1;
            if (!File.Exists(file) || !ArchiveHelps.isArchiveFile(file,out formatIndex))
            {
                return null;
            }

            var Compressor = new SevenZipCompressor();

            Compressor.Compressing += new EventHandler<ProgressEventArgs>(cmp_Compressing);
            Compressor.FileCompressionStarted += new EventHandler<FileNameEventArgs>(cmp_FileCompressionStarted);
            Compressor.FileCompressionFinished += new EventHandler<EventArgs>(cmp_FileCompressionFinished);
            Compressor.FilesFound += new EventHandler<IntEventArgs>(cmp_FilesFound);
            Compressor.CompressionFinished += new EventHandler<EventArgs>(cmp_CompressionFinished);
            Compressor.ArchiveFormat = format;

            Compressor.CompressionLevel = CompressionLevel.Fast;
            Compressor.CompressionMode = CompressionMode.Append;
            return Compressor;
        }


        /// <summary>
        /// Gives back the stored password only when it was asked for, is non-blank and belongs to
        /// this same path; otherwise blank. Example: after a prompt for a.zip, asking for b.zip
        /// returns blank.
        /// </summary>
        public static string GetArchivePassword(string archiveFile)
        {
            if (string.IsNullOrWhiteSpace(archiveFile))
            {
                return "";
            }
            if(IsPasswordAsked
               && !string.IsNullOrWhiteSpace(ArchivePassword)
               && archiveFile.Equals(ArchiveFile))
            {
                return ArchivePassword;
            }

            return "";
        }

        /// <summary>
        /// Resets the password state except HasTriedCachedPassword, so a repeat prompt for the same
        /// archive does not auto-fill the cached password again.
        /// </summary>
        public static void ClearArchivePassword()
        {
            ArchivePassword = "";
            IsPasswordAsked = false;
            IsPasswordCancelled = false;
            IsCachedPasswordAutoFilled = false;
        }

        /// <summary>
        /// Full reset when leaving an archive: clears the path, allows the cached password to be
        /// tried again and clears password state; the held temporary directory value is kept.
        /// </summary>
        public static void ClearCurArchiveInfo()
        {
            ArchiveFile = "";
            HasTriedCachedPassword = false;
            ClearArchivePassword();
        }

        /// <summary>
        /// Reports whether the first listed entry name begins with a backslash; an empty listing, a
        /// null extractor and read errors all give false.
        /// </summary>
        public static bool IsSlashAtHeader(SevenZipExtractor extractor)
        {
            try
            {

                if (extractor == null || extractor.ArchiveFileData == null || extractor.ArchiveFileData.Count <= 0)
                {
                    return false;
                }

                var archiveFileInfo = extractor.ArchiveFileData[0];
                if (archiveFileInfo.FileName.StartsWith("\\", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

            }
            catch
            {

            }
            return false;
        }

        /// <summary>
        /// Only .dmg files get an explicit input format; every other file keeps the initial cast
        /// value handed to the constructor.
        /// </summary>
        private static SevenZipExtractor CreateExtractor(String file)
        {
            int formatIndex = -1;
            if (File.Exists(file) && ArchiveHelps.isArchiveFile(file,out formatIndex))
            {
                var inFormat = (InArchiveFormat)(-1);

                if (Path.GetExtension(file).Equals(".dmg", StringComparison.OrdinalIgnoreCase))
                {
                    inFormat = InArchiveFormat.Dmg;
                }


                var extractor = new SevenZipExtractor(file, inFormat);
                extractor.GetArchivePassword += new EventHandler<GetArchivePasswordEventArgs>(extr_GetArchivePassword);
                return extractor;
            }

            return null;
        }

        /// <summary>
        /// Same as the single-argument overload but hands a known password to the library; the
        /// password handler is still attached for any later request.
        /// </summary>
        private static SevenZipExtractor CreateExtractor(String file, string password)
        {
            int formatIndex = -1;
            if (File.Exists(file) && ArchiveHelps.isArchiveFile(file,out formatIndex))
            {
                var inFormat = (InArchiveFormat)(-1);

                if (Path.GetExtension(file).Equals(".dmg", StringComparison.OrdinalIgnoreCase))
                {
                    inFormat = InArchiveFormat.Dmg;
                }

                var extractor = new SevenZipExtractor(file, password, inFormat);
                extractor.GetArchivePassword += new EventHandler<GetArchivePasswordEventArgs>(extr_GetArchivePassword);
                return extractor;

            }

            return null;
        }

        /// <summary>
        /// Answers the library's password request: it first notifies _inputPassword and clears the
        /// password state, then does the rest synchronously on the UI thread through
        /// Dispatcher.Invoke, which the dialog needs and which fills e before this handler returns.
        /// </summary>
        private static void extr_GetArchivePassword(object sender, GetArchivePasswordEventArgs e)
        {
            try
            { 
                  _inputPassword?.Invoke(); 
            }
            catch
            {

            }
            
            ClearArchivePassword();

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Set again after ClearArchivePassword so GetArchivePassword and GetFileExtractor
                // reuse any non-blank password this request ends with.
                IsPasswordAsked = true;

                FilePasswordModel filePasswordModel = null;
                try
                {
                    filePasswordModel = ArchiveCachedPasswordVM?.GetArchivePassword(ArchiveFile);
                }
                catch
                {

                }

                // A cached password is tried at most once per archive: the first request with a
                // cached entry fills it in silently; if it is wrong and the library asks again,
                // HasTriedCachedPassword is already true and the dialog appears.
                if (filePasswordModel != null
                    && !string.IsNullOrWhiteSpace(filePasswordModel.Password)
                    && !ArchiveManager.HasTriedCachedPassword)
                {
                    ArchiveManager.HasTriedCachedPassword = true;
                    ArchiveManager.IsCachedPasswordAutoFilled = true;
                    ArchiveManager.ArchivePassword = filePasswordModel.Password;
                    e.Password = filePasswordModel.Password;
                    e.Cancel = false;

                    //google
                    GAManager.SendEvent("PasswordMgmt", "CachedPassword", "AutoFill", 1);

                    return;
                }

                // Records whether an earlier password attempt for this archive came before this
                // prompt.
                if (ArchiveManager.HasTriedCachedPassword)
                {
                    GAManager.SendEvent("PasswordMgmt", "CachedPassword", "ReAsk", 1);
                }
                else
                {
                    GAManager.SendEvent("PasswordMgmt", "CachedPassword", "NoCachedPassword", 1);
                }

                ArchiveManager.HasTriedCachedPassword = true;
                ArchiveManager.IsCachedPasswordAutoFilled = false;

                var window = new UnzipPasswordWindow();

                // Centres on the main window only when it is visible, otherwise on the screen.
                if (Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible == true)
                {
                    window.Owner = Application.Current.MainWindow;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                              
                // An empty entry is handled like cancelling: the request is cancelled and
                // IsPasswordCancelled is set.
                if (window.ShowDialog() == true && !window.Password.Equals(""))
                {
                    var passwordNew = window.Password;
                    ArchiveManager.ArchivePassword = passwordNew;
                    e.Password = passwordNew;
                    e.Cancel = false;
                    
                    try
                    {
                        // IsChecked is nullable: true saves or updates the cache entry, false
                        // removes it, and null leaves the cache unchanged.
                        if (window.checkBoxRememberPassword.IsChecked == true
                            && !string.IsNullOrWhiteSpace(passwordNew))
                        {
                            ArchiveCachedPasswordVM?.SaveOrUpdateArchivePassword(ArchiveManager.ArchiveFile, passwordNew);
                            GAManager.SendEvent("PasswordMgmt", "UnZipRememberPassword", "Checked", 1);
                        }
                        else if (window.checkBoxRememberPassword.IsChecked == false)
                        {
                            ArchiveCachedPasswordVM?.RemoveArchivePassword(ArchiveManager.ArchiveFile);
                            GAManager.SendEvent("PasswordMgmt", "UnZipRememberPassword", "UnChecked", 1);
                        }
                    }
                    catch
                    {
                        
                    }
                   
                }
                else
                {
                    // Cancelling leaves IsPasswordAsked true with a blank password, so no password
                    // is reused on the next GetFileExtractor call.
                    ArchiveManager.IsPasswordCancelled = true;
                    e.Cancel = true;
                }
            }));
        }

        private static void extr_ExtractionFinished(object sender, EventArgs e) { }
        private static void extr_FileExists(object sender, FileOverwriteEventArgs e) { }
        private static void extr_FileExtractionStarted(object sender, FileInfoEventArgs e) { }

        /// <summary>
        /// Passes the library's percent to _updatePercentHandle; exceptions from the handler are
        /// logged, not rethrown.
        /// </summary>
        private static void extr_Extracting(object sender, ProgressEventArgs e)
        {
            try
            {
                if (e != null && _updatePercentHandle != null)
                {
                    _updatePercentHandle(e.PercentDone);
                }
            }
            catch (Exception ex)
            {
                Log.writelog("Extracting Exception: " + ex.ToString());
            }
        }

        #region Static Update

        /// <summary>
        /// Caps a reported 100 at 95 before calling _modifyStartHandle, so the start delegate never
        /// receives 100; the end delegate gets 100 from cmp_CompressionFinished.
        /// </summary>
        private static void cmp_FileCompressionStarted(object sender, FileNameEventArgs e)
        {
            try
            {
                int per = e.PercentDone;
                if (per == 100)
                {
                    per = 95;
                }

                if (_modifyStartHandle != null)
                {
                    _modifyStartHandle(per);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Passes the compression percent unchanged to _updateModifyPercentHandle; handler
        /// exceptions are swallowed.
        /// </summary>
        private static void cmp_Compressing(object sender, ProgressEventArgs e)
        {
            try
            {
                int per = e.PercentDone;

                if (_updateModifyPercentHandle != null)
                {
                    _updateModifyPercentHandle(per);
                }
            }
            catch
            {

            }
        }

        private static void cmp_FileCompressionFinished(object sender, EventArgs e)
        {
        }

        private static void cmp_FilesFound(object sender, IntEventArgs e)
        {
        }

        /// <summary>
        /// Reports 100 to _modifyEndHandle, if set, when the library signals the end of
        /// compression.
        /// </summary>
        private static void cmp_CompressionFinished(object sender, EventArgs e)
        {
            if (_modifyEndHandle != null)
            {
                _modifyEndHandle(100);
            }
        }


        #endregion
    }
}
