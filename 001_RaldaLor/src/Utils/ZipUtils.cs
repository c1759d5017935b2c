/*
 * Helpers around archive extraction. They send lowercased file extensions to GAManager as usage
 * events, show the feedback and rating dialogs through the WPF dispatcher, and ask whether to
 * contact support after a failed extraction. They also turn a SevenZipExtractor check into an
 * ExtractCheckResult. askContactSupport waits for the user's answer in a message box. On OK it
 * hands off to showFeedbackWindows, which only queues its dialog. Several paths read
 * ConfigManager's silence option and then hide or close the first open UnzipWindow.
 */
using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using Ionic.Zlib;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RaldaLor.Properties;
using SevenZip;
using Newtonsoft.Json.Linq;

namespace RaldaLor.Utils
{
    /// <summary>
    /// Zip utilities
    /// </summary>
    class ZipUtils
    {
        /// <summary>
        /// 发送解压文件扩展名跟踪数据
        /// </summary>
        /// <param name="fileName"></param>
        public static void GASendExtEvent(string fileName)
        {
            // A null or empty name returns at once, so no FileInfo is ever built from an empty
            // path.
            if (fileName == null || fileName.Length <= 0)
            {
                return;
            }
            FileInfo fi = new FileInfo(fileName);
            // Extension keeps the leading dot, so "Report.ZIP" gives ".zip". A name with no dot
            // gives an empty string, and no event is sent for it.
            String ext = fi.Extension.ToLower();
            if (ext.Length > 0)
            {
                // Counted for every extraction whose file has an extension, whether or not it is
                // the first.
                GAManager.SendEvent("ExtCollect", ext, "Times", 1, true);

                //first start app and extract file
                if (!ConfigManager.IsSetUsedFirst())
                {
                    // The event is sent before the flag is set, so it fires once, on the first
                    // extraction after the flag was cleared. Later calls skip it because
                    // IsSetUsedFirst then returns true.
                    GAManager.SendEvent("FirstUsedExt", ext, "Times", 1, true);
                    ConfigManager.SetUsedFirst();
                }
            }
        }

        /// <summary>
        /// Same extension check as GASendExtEvent, but under its own category for double clicks on
        /// a file inside an archive, and with no first-use tracking.
        /// </summary>
        public static void GASendArchiveFileDoubleClickExtEvent(string fileName)
        {
            if (fileName == null || fileName.Length <= 0)
            {
                return;
            }
            FileInfo fi = new FileInfo(fileName);
            String ext = fi.Extension.ToLower();
            if (ext.Length > 0)
            {
                GAManager.SendEvent("ExtCollectArchiveFileDC", ext, "Times", 1, true);
            }
        }

        /// <summary>
        /// Same pattern again, with a separate category for double clicks on files in the explorer
        /// view.
        /// </summary>
        public static void GASendExploreFileDoubleClickExtEvent(string fileName)
        {
            if (fileName == null || fileName.Length <= 0)
            {
                return;
            }
            FileInfo fi = new FileInfo(fileName);
            String ext = fi.Extension.ToLower();
            if (ext.Length > 0)
            {
                GAManager.SendEvent("ExtCollectExploreFileDC", ext, "Times", 1, true);
            }
        }

        /// <summary>
        /// Same pattern, counting extensions whose extraction succeeded.
        /// </summary>
        public static void GASendSuccExtEvent(string fileName)
        {
            if (fileName == null || fileName.Length <= 0)
            {
                return;
            }
            FileInfo fi = new FileInfo(fileName);
            String ext = fi.Extension.ToLower();
            if (ext.Length > 0)
            {
                GAManager.SendEvent("SuccExtCollect", ext, "Times", 1, true);
            }
        }

        /// <summary>
        /// call back
        /// </summary>
        public delegate void OnFeedBack(string file, bool hasMainWindow);

        /// <summary>
        /// Static callback slot that starts out null, so anyone invoking it has to check for null
        /// first.
        /// </summary>
        static public OnFeedBack FeedBack = null;

        //---------------- Utilites functions ------------------//
        #region Utils

        public static void showFeedbackWindows(string file, bool hasMainWindow, string source = "")
        {
            // Whether a file can be attached is decided on the calling thread, before any work is
            // queued to the dispatcher.
            bool attachFile = false;
            String filename = "";
            if (file != null && file.Length > 0 && System.IO.File.Exists(file))
            {
                FileInfo fileInfo = new FileInfo(file);
                // The limit is 15 * 1024 * 1024 = 15,728,640 bytes. A larger file, or a path that
                // does not exist, opens the dialog without the attachment panel.
                if (fileInfo.Length < 15 * 1024 * 1024)
                {
                    attachFile = true;
                    filename = fileInfo.Name;
                }
            }
            {
                // BeginInvoke returns at once, so the caller carries on before the dialog even
                // appears.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FeedbackWindow window = new FeedbackWindow();
                    window.source = source;
                    if (attachFile && filename.Length > 0)
                    {
                        window.attachFPanel.Visibility = Visibility.Visible;
                        // A 45-pixel row shows the attachment panel, and the else branch collapses
                        // it to 0.
                        window.attachFRow.Height = new GridLength(45, GridUnitType.Pixel);
                        // In both branches the attach box starts unchecked, so the user must opt
                        // in before the file is sent.
                        window.chkAttach.IsChecked = false;
                        window.fnameLab.Content = filename;
                        window.strSrcFile = file;
                    }
                    else
                    {
                        window.attachFPanel.Visibility = Visibility.Hidden;
                        window.attachFRow.Height = new GridLength(0, GridUnitType.Pixel);
                        window.chkAttach.IsChecked = false;
                        window.fnameLab.Content = "";
                        window.strSrcFile = "";
                    }
                    // The dialog gets an owner only when asked to and when a visible main window
                    // exists. Otherwise it is centered on the screen.
                    if (hasMainWindow && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
                    {
                        window.Owner = Application.Current.MainWindow;
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                    else
                    {
                        window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    // ShowDialog blocks until the dialog closes, so the activation and the silence
                    // check below run only after it is dismissed.
                    window.ShowDialog();
                    window.Activate();

                    //close unzip window for silence
                    if (ConfigManager.IsSilenceOption())
                    {
                        // Only the first UnzipWindow in the application's window list is closed.
                        UnzipWindow win = Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault();
                        win?.Close();
                    }
                }));
            }
        }

        /// <summary>
        /// Same dialog as showFeedbackWindows, but uses the synchronous Invoke, so the caller waits
        /// until the dialog is closed. This variant never touches the UnzipWindow.
        /// </summary>
        public static void showFeedbackWindows2(string file, bool hasMainWindow, string source = "")
        {
            bool attachFile = false;
            String filename = "";
            if (file != null && file.Length > 0 && System.IO.File.Exists(file))
            {
                FileInfo fileInfo = new FileInfo(file);
                if (fileInfo.Length < 15 * 1024 * 1024)
                {
                    attachFile = true;
                    filename = fileInfo.Name;
                }
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                FeedbackWindow window = new FeedbackWindow();
                window.source = source;
                if (attachFile && filename.Length > 0)
                {
                    window.attachFPanel.Visibility = Visibility.Visible;
                    window.attachFRow.Height = new GridLength(45, GridUnitType.Pixel);
                    window.chkAttach.IsChecked = false;
                    window.fnameLab.Content = filename;
                    window.strSrcFile = file;
                }
                else
                {
                    window.attachFPanel.Visibility = Visibility.Hidden;
                    window.attachFRow.Height = new GridLength(0, GridUnitType.Pixel);
                    window.chkAttach.IsChecked = false;
                    window.fnameLab.Content = "";
                    window.strSrcFile = "";
                }
                if (hasMainWindow && Application.Current.MainWindow != null && Application.Current.MainWindow.IsVisible)
                {
                    window.Owner = (MainWindow)Application.Current.MainWindow;
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                window.ShowDialog();
                window.Activate();

            }));
        }

        public static void showRatingWindowsIfNeed(string message)
        {
            // ConfigManager.checkRating decides whether a prompt is due. The message is only a
            // gate: it must be non-empty, and its text never reaches the window.
            if (ConfigManager.checkRating())
            {
                if (message != null && message.Length > 0)
                {
                    // Queued asynchronously, so this method returns before the rating window
                    // appears.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        RateWindow window = new RateWindow();
                        if (window != null)
                        {
                            window.Owner = (MainWindow)Application.Current.MainWindow;
                            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            window.ShowDialog();
                            window.Activate();
                        }

                    }));
                }
            }
        }

        /// <summary>
        /// Unlike the queued version, this creates the window directly on the calling thread, which
        /// must therefore be able to own WPF windows. It returns true only after the dialog has
        /// been closed.
        /// </summary>
        public static bool showRatingWindowsIfNeed2(string message)
        {
            if (ConfigManager.checkRating())
            {
                if (message != null && message.Length > 0)
                {
                    RateWindow window = new RateWindow();
                    if (window != null)
                    {
                        window.Owner = (MainWindow)Application.Current.MainWindow;
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        window.ShowDialog();
                        window.Activate();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Needs no message. It marshals to the UI thread with the synchronous Invoke, so the
        /// caller waits while the rating dialog is open.
        /// </summary>
        public static bool showRatingWindowsIfNeed3()
        {
            if (ConfigManager.checkRating())
            {
                Application.Current.Dispatcher.Invoke((new Func<bool>(() =>
                {
                    RateWindow window = new RateWindow();
                    if (window != null)
                    {
                        window.Owner = Application.Current.MainWindow;
                        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        window.ShowDialog();
                        window.Activate();
                    }

                    //close unzip window for silence
                    if (ConfigManager.IsSilenceOption())
                    {
                        UnzipWindow win = Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault();
                        win?.Close();
                    }

                    return true;

                })));
            }
            return false;
        }

        [STAThread]
        public static void askContactSupport(string from, string file, bool hasMainWindow = true, bool isPassworeAsked = false)
        {
            // The failure is counted under the caller-supplied category before the user is asked
            // anything.
            GAManager.SendEvent(from, "ExtFailWarn", "Times", 1, true);
            // When a password was asked for, the wrong-password text is shown instead of the
            // generic failure text.
            string msg = isPassworeAsked ? Resources.Msg_ExtractWrongPasswordlContactSupportText : Resources.Msg_ExtractFailContactSupportText;
            string caption = Resources.Msg_ExtractFailContactSupportCaption;
            {
                Window main = null;
                MessageBoxResult result = MessageBoxResult.None;
                // The synchronous Invoke blocks until the user answers, so result is set by the
                // time it is tested below. The main window becomes the box's owner when one
                // exists.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        main = Application.Current.MainWindow;
                        if (main != null)
                        {
                            result = MessageBox.Show(main, msg, caption, MessageBoxButton.OKCancel, MessageBoxImage.Error);
                        }
                        else
                        {
                            result = MessageBox.Show(msg, caption, MessageBoxButton.OKCancel, MessageBoxImage.Error);
                        }
                    }
                ));
                //ok, click, show feedback window
                if (result == MessageBoxResult.OK)
                {
                    GAManager.SendEvent(from, "ExtFailSupport1", "Times", 1, true);
                    // The source tag tells the feedback dialog whether the failure came from a
                    // password or from a damaged archive.
                    showFeedbackWindows(file, hasMainWindow, isPassworeAsked ? "Password" : "Corrupted");

                    //if silence option, hide the unzip window
                    if (ConfigManager.IsSilenceOption())
                    {
                        UnzipWindow win = Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault();
                        if (win != null)
                        {
                            win.ShowInTaskbar = false;
                            win.Visibility = Visibility.Hidden;
                        }
                    }
                }
                else //close the unzip windows for silence
                {
                    // Cancel, or closing the box, skips the feedback dialog, and under silence the
                    // UnzipWindow is closed right away.
                    if (ConfigManager.IsSilenceOption())
                    {
                        UnzipWindow win = Application.Current.Windows.OfType<UnzipWindow>().FirstOrDefault();
                        win?.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the calling thread with an empty caption. It returns true only for OK; Cancel or
        /// closing the box gives false.
        /// </summary>
        public static bool askExtractTryPassword()
        {
            string msg = Resources.Msg_TryPasswordText;
            MessageBoxButton btn = MessageBoxButton.OKCancel;
            MessageBoxResult result = MessageBox.Show(msg, "", btn);
            if (result == MessageBoxResult.OK)
            {
                return true;
            }
            return false;
        }

        public static ExtractCheckResult extractorCheck(SevenZipExtractor extractor, bool sendGA)
        {
            // Stays Ok when Check succeeds. It also stays Ok when Check fails with an errType
            // other than 1 or 2.
            ExtractCheckResult ret = ExtractCheckResult.Ok;
            int errType = 0;
            int errCode = 0;

            // Check fills errType and errCode through the ref arguments.
            if (!extractor.Check(ref errType, ref errCode))
            {
                Log.writelog("extractorCheck file failed, file name: " + extractor.FileName
                    + ", ErrorType = " + errType.ToString() + ", ErrorCode = " + errCode.ToString());
                if (sendGA)
                {
                    string fmt = extractor.Format.ToString();
                    // For a Zip archive with errType 1 and errCode 0x40004, the key is
                    // "UnzipWin.CheckWP.Zip.1.262148".
                    string key = "UnzipWin.CheckWP." + fmt + "." + errType.ToString() + "." + errCode.ToString();
                    GAManager.SendEvent("ErrorCollect", key, "Times", 1, true);
                }
                if (errType == 1)
                {
                    ret = ExtractCheckResult.OtherError1;
                    // The low 16 bits go to sev and the high 16 bits to errv. For errCode 0x40004,
                    // sev is 4 and errv is 4, so a Zip archive maps to PasswordError1_1 through
                    // its errv bit 4.
                    int sev = errCode & 0xffff, errv = (errCode >> 16) & 0xffff;
                    // Only sev 4 can lead to a password result; any other sev leaves OtherError1.
                    if (sev == 4)
                    {
                        if (extractor.Format == InArchiveFormat.Zip && (errv & 4) == 4)
                        {
                            ret = ExtractCheckResult.PasswordError1_1;
                        }
                        // For Rar the test is reversed: an errv with bit 1 clear, such as 0 or 4,
                        // counts as a password error.
                        if (extractor.Format == InArchiveFormat.Rar && (errv & 1) == 0)
                        {
                            ret = ExtractCheckResult.PasswordError1_1;
                        }
                        // For 7z archives, errv bit 2 set or errv exactly 4 gives
                        // PasswordError1_2. Formats other than these three stay at OtherError1.
                        if (extractor.Format == InArchiveFormat.SevenZip && ((errv & 2) == 2 || (errv == 4)))
                        {
                            ret = ExtractCheckResult.PasswordError1_2;
                        }
                    }
                }
                else if (errType == 2)
                {
                    ret = ExtractCheckResult.OtherError2;
                    // With errType 2, errCode is read as an OperationResult. Only HeadersError is
                    // treated as a password problem; every other value stays OtherError2.
                    OperationResult opr = (OperationResult)errCode;
                    switch (opr)
                    {
                        case OperationResult.HeadersError:
                            {
                                ret = ExtractCheckResult.PasswordError2; break;
                            }
                    }
                }
            }
            return ret;
        }
        #endregion
    }
}
