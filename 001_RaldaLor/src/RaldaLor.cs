/*
 * Collects user feedback and posts it as a multipart form, forwards analytics events, handles
 * clicks on toast notifications, keeps a push notification channel registered with a server, and
 * shows a rating prompt. FeedbackWindow chooses the form fields and an optional log attachment,
 * then writes them on a background thread through RequestHelper. NotificationManager creates a WNS
 * channel, compares its URI with the stored one, and posts only when the two differ; it repeats
 * this on a 15-day timer. MyNotificationActivator parses toast arguments on the WPF dispatcher to
 * open or shut down the app. The windows report to GAManager, which sends events only while
 * ConfigManager.isGAEnabledMem is set.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using GalaSoft.MvvmLight.Views;
using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.TrackerParameters;
using GoogleAnalyticsTracker.Simple;
using Microsoft.QueryStringDotNET;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Syncfusion.Licensing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using RaldaLor.Properties;
using Windows.Networking.PushNotifications;
using System.Runtime.InteropServices;
using Windows.Storage;

namespace RaldaLor
{
    class DataAgent
    {
        public DataAgent()
        {
            
        }
    }

    /// <summary>
    /// FeedbackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FeedbackWindow : Window
    {
        /// <summary>
        /// Path set by the caller before Send is clicked. If it names an existing file, it is
        /// handed to Log.GetLogFile and takes priority over flist.
        /// </summary>
        public string strSrcFile = "";
        /// <summary>
        /// Sent as the "tags" form part. When it is null or empty, that part is left out of the
        /// body entirely.
        /// </summary>
        public string source = "";
        /// <summary>
        /// Used as the attachment source only when strSrcFile is not an existing file.
        /// AddAttachmentCB also reads it to label the attached names.
        /// </summary>
        public List<string> flist = new List<string>();

        public FeedbackWindow()
        {
            InitializeComponent();
            // Fires once each time the window is constructed, whether or not it is ever shown.
            GAManager.SendEvent("FeedbackWin", "Show", "Times", 1);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {

            GAManager.SendEvent("FeedbackWin", "SendBtn", "Click", 1);
            // Priority starts at "1", becomes "2" when the attach box is checked, and is replaced
            // by "3" for a paid user at the end. For example, a paid user with the box checked
            // sends "3".
            string strPrio = "1";

            string email = txtEmail.Text.Trim();
            // An empty email is allowed; only a non-empty one is validated. Returning here happens
            // before any control is locked, so the form stays editable.
            if (email.Length > 0 && !UtilManager.IsEmailValid(email))
            {
                MessageBox.Show(RaldaLor.Properties.Resources.Msg_InvalidMailText, RaldaLor.Properties.Resources.Msg_InvalidMailCaption, MessageBoxButton.OK);
                return;
            }

            Log.writelog("App start, GetOriginVersion: " + ConfigManager.GetOriginVersion() + ", CurrentVerson: " + UtilManager.GetAppVersion());

            // These defaults stand when nothing is found to attach. In that case
            // shoudSendAttachment stays false, so the default file name is never sent.
            bool shoudSendAttachment = false;
            string attchFileName = "default.zip";
            string attachFile = "";
            if (chkAttach.IsChecked == true)
            {
                GAManager.SendEvent("FeedbackWin", "SendAttach", "Click", 1);
                string fn = "";
                // strSrcFile is checked first. flist is used only when strSrcFile does not point
                // to an existing file.
                if (strSrcFile.Length >= 0 && File.Exists(strSrcFile))
                {
                    fn = Log.GetLogFile(strSrcFile);
                }
                else if(flist?.Count > 0)
                {
                    fn = Log.GetLogFiles(flist);
                }
                // When no log archive was produced, strSrcFile itself is attached, so attachFile
                // may be "" here; the attachment is then skipped.
                if (fn != null && fn.Length > 0 && File.Exists(fn))
                {
                    attachFile = fn;
                }else
                {
                    attachFile = strSrcFile;
                }
                // When attachFile is empty or the file is missing, File.Exists returns false and
                // no attachment part is written. The priority below is still raised to "2".
                attchFileName = Path.GetFileName(attachFile);
                shoudSendAttachment = File.Exists(attachFile);
                strPrio = "2";
            }
            else
            {
                // With the box unchecked, the general log from Log.GetLogFile(null) is still
                // attached when that file exists, and the priority stays "1".
                string fn = Log.GetLogFile(null);
                if (fn != null && fn.Length > 0 && File.Exists(fn))
                {
                    attachFile = fn;
                    attchFileName = Path.GetFileName(attachFile);
                    shoudSendAttachment = true;
                }
            }

            // Checked after the attachment branch so that a paid user's "3" overrides either
            // earlier value.
            if (StoreManager.Instance.IsPaidUser())
            {
                strPrio = "3";
            }

            string strSubject = "[User Feedback] " + UtilManager.GetProductName() + " (" + UtilManager.GetAppVersion() + ")";
            string strDescription = txtContent.Text;
            // A blank email is replaced by a fixed no-reply address; a non-empty one is sent as
            // typed, without trimming.
            string strEmail_r = txtEmail.Text.Trim().Length > 0 ? txtEmail.Text : "noreply@feedback.example";
            // Inputs are locked before the thread starts so a second click cannot start a parallel
            // upload; they are re-enabled only when the send fails, so the user can try again.
            txtEmail.IsEnabled = false;
            txtContent.IsEnabled = false;
            btnSend.IsEnabled = false;
            chkAttach.IsEnabled = false;
            sendPgb.IsActive = true;

            // The tick count in hex makes the boundary vary between sends. The same string goes to
            // CreateRequest and to every WriteBoundaryBytes call, and all of these uses must
            // agree.
            string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
            // The request object is created on the UI thread; its stream and response are used
            // only on the worker thread started below.
            HttpWebRequest wr = RequestHelper.CreateRequest("feedback", boundary);
            new Thread((ThreadStart)(() =>
            {
                // Becomes true only after GetResponse returns without throwing, which decides
                // between the success and failure paths in finally.
                bool sent = false;
                try
                {
                    using (Stream rs_r = wr.GetRequestStream())
                    {
                        // Every part follows the same order: boundary line, Content-Disposition
                        // header, value, CRLF. The closing boundary (true) must be written after
                        // the last part.
                        RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                        RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "email");
                        RequestHelper.WriteString(rs_r, strEmail_r);
                        RequestHelper.WriteCRLF(rs_r);

                        RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                        RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "subject");
                        RequestHelper.WriteString(rs_r, strSubject);
                        RequestHelper.WriteCRLF(rs_r);

                        RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                        RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "description");
                        RequestHelper.WriteString(rs_r, strDescription);
                        RequestHelper.WriteCRLF(rs_r);

                        RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                        RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "status");
                        // "status" and, below, "source" are fixed values that do not depend on
                        // anything the user entered.
                        RequestHelper.WriteString(rs_r, "2");
                        RequestHelper.WriteCRLF(rs_r);

                        if (!String.IsNullOrEmpty(source))
                        {
                            RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                            RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "tags");
                            RequestHelper.WriteString(rs_r, source);
                            RequestHelper.WriteCRLF(rs_r);
                        }


                        RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                        RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "priority");
                        RequestHelper.WriteString(rs_r, strPrio);
                        RequestHelper.WriteCRLF(rs_r);

                        RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                        RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "source");
                        RequestHelper.WriteString(rs_r, "1");
                        RequestHelper.WriteCRLF(rs_r);

                        RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                        RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "app_id");
                        RequestHelper.WriteString(rs_r, UtilManager.GetProductID());
                        RequestHelper.WriteCRLF(rs_r);

                        // The attachment is the last part before the closing boundary, so it
                        // follows every text field.
                        if (shoudSendAttachment)
                        {
                            // When the box is checked, this event fires a second time after the
                            // one above. It also fires for a log attached while the box is
                            // unchecked.
                            GAManager.SendEvent("FeedbackWin", "SendAttach", "Click", 1);
                            RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                            RequestHelper.WriteContentDispositionFileHeader(rs_r, "attachment", attchFileName, "text/plain");

                            // The whole file is read into one buffer sized to its length and
                            // written as the part body. It is declared as text/plain whatever the
                            // file actually is.
                            FileStream fs_r = new FileStream(attachFile, FileMode.Open, FileAccess.Read);
                            byte[] bytearray_r = new byte[fs_r.Length];
                            fs_r.Read(bytearray_r, 0, bytearray_r.Length);

                            fs_r.Close();
                            rs_r.Write(bytearray_r, 0, bytearray_r.Length);
                            RequestHelper.WriteCRLF(rs_r);

                        }

                        RequestHelper.WriteBoundaryBytes(rs_r, boundary, true);
                        rs_r.Close();

                        try
                        {
                            // HttpWebRequest throws WebException for error status codes, so
                            // reaching the next lines means the server returned a success status.
                            HttpWebResponse wresp_r = (HttpWebResponse)wr.GetResponse();

                            Console.WriteLine("Status Code: {1} {0}", wresp_r.StatusCode, (int)wresp_r.StatusCode);
                            sent = true;
                        }
                        catch (WebException)
                        {
                            Console.Write("Error WebException.");
                        }
                        catch (Exception)
                        {
                            Console.WriteLine("ERROR Exception.");
                        }
                    }

                }
                catch (Exception)
                {
                    // Catches failures that happen before the response, such as opening the
                    // request stream or reading the attachment; sent stays false.
                    Console.WriteLine("Exception.");
                }
                finally
                {
                    // The finally block runs whether the post succeeded or threw; the success
                    // message and the close follow only a post that got a response. The
                    // Dispatcher calls are needed because this runs off the UI thread.
                    Dispatcher.Invoke(new Action(() => { sendPgb.IsActive = false; }));
                    if (sent)
                    {
                        MessageBox.Show(RaldaLor.Properties.Resources.Msg_SendSuccText, RaldaLor.Properties.Resources.Msg_SendSuccCaption, MessageBoxButton.OK);
                        Dispatcher.Invoke(new Action(() => { this.Close(); }));
                    }
                    else
                    {
                        MessageBox.Show(RaldaLor.Properties.Resources.Msg_SendFailText, "", MessageBoxButton.OK);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            txtEmail.IsEnabled = true;
                            txtContent.IsEnabled = true;
                            btnSend.IsEnabled = true;
                            chkAttach.IsEnabled = true;
                        }));
                    }
                }
            })).Start();
        }

        /// <summary>
        /// Joins the file names in flist with commas and shows them in fnameLab. For example,
        /// {"C:\a\x.log", "C:\b\y.txt"} becomes "x.log,y.txt" once the trailing comma is trimmed.
        /// </summary>
        public void AddAttachmentCB()
        {
            string fname = "";
            if(flist?.Count > 0)
            {
                foreach (string f in flist)
                {
                    string fn = Path.GetFileName(f);
                    if (fn.Length > 0)
                    {
                        fname += fn + ",";
                    }
                    else
                    {
                        // A path with no file-name part, such as one ending in a separator, resets
                        // everything gathered so far to an empty string.
                        fname = fn;
                    }
                }
            }
            
            // An empty result leaves the label unchanged.
            if (!String.IsNullOrEmpty(fname))
            {
                fnameLab.Content = fname.TrimEnd(new char[] { ',' });
            }
        }

        /// <summary>
        /// Send stays disabled until the content has at least one non-whitespace character. The
        /// button is re-enabled here on every edit unless the text box itself is disabled.
        /// </summary>
        private void txtContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtContent.Text.Trim().Length > 0)
            {
                btnSend.IsEnabled = true;
            }
            else
            {
                btnSend.IsEnabled = false;
            }

        }
    }

    internal class GAManager
    {
        private static SimpleTracker eventTracker;

        /// <summary>
        /// A static constructor runs once per process, so every call in this class shares the one
        /// tracker built here.
        /// </summary>
        static GAManager()
        {
            if (eventTracker == null)
            {
                eventTracker = new SimpleTracker("UA-XXXXXXXXX-X", new SimpleTrackerEnvironment("", "", ""));
            }

        }

        /// <summary>
        /// Does nothing unless ConfigManager.isGAEnabledMem is set. When it is, the event goes to
        /// the classic tracker and, unless bSendGA4 is false, to GA4Manager as well.
        /// </summary>
        public static void SendEvent(string strCategory, string strAction, string strLabel, long value = 1, bool bSendGA4 = true)
        {
            if (ConfigManager.isGAEnabledMem)
            {
                SendEventA(strCategory, strAction, strLabel, value);
                if (bSendGA4)
                {
                    Utils.GA4Manager.SendEvent(strCategory, strAction, strLabel, value);
                }
            }
        }

        /// <summary>
        /// Runs on the thread pool and returns immediately. The task is not awaited, so callers
        /// never see failures from tracking.
        /// </summary>
        public static void SendEventA(string strCategory, string strAction, string strLabel, long value)
        {
            Task.Factory.StartNew(() =>
            {
                // The same UUID is used as both the client id and the first custom dimension.
                var eventParams = new EventTracking()
                {
                    Category = strCategory,
                    Action = strAction,
                    Label = strLabel,
                    Value = value,
                    CustomDimension1 = UtilManager.GetUUID(),
                    ClientId = UtilManager.GetUUID(),
                    ApplicationName = UtilManager.GetProductName(),
                    ApplicationId = "",
                    ApplicationVersion = UtilManager.GetAppVersion(),
                    ApplicationInstallerId = ""
                };
                eventTracker.TrackAsync(eventParams);
            });
        }
    }



    /// <summary>
    /// ModifyProgressWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyProgressWindow : Window
    {
        public ModifyProgressWindow()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// COM creates this activator by its Guid when a toast is clicked. Anything registered under
    /// this value stops activating the class if the Guid changes.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(NotificationActivator.INotificationActivationCallback))]
    [Guid("ea3ce605-8f24-420c-887b-fc1fb88f3c3a")]
    [ComVisible(true)]
    public class MyNotificationActivator : NotificationActivator
    {
        /// <summary>
        /// Called on a COM thread, so all of the work is sent to the WPF dispatcher before any
        /// window is touched. Empty arguments mean a click on a toast with no launch data, which
        /// simply brings up a window.
        /// </summary>
        public override void OnActivated(string invokedArgs, NotificationUserInput userInput, string appUserModelId)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (invokedArgs.Length == 0)
                {
                    OpenWindowIfNeeded();
                    return;
                }

                // Arguments are parsed as a query string. For example,
                // "title=withbtn&action=viewdetails" calls OpenWindowIfNeeded twice; the second
                // call only activates the window the first one opened.
                QueryString args = QueryString.Parse(invokedArgs);
                if (args.Contains("title") && args["title"] == "withbtn")
                {
                    OpenWindowIfNeeded();
                }
                // Perform tasks depending on the button clicked
                if (args.Contains("action"))
                {
                    switch (args["action"])
                    {
                        case "viewdetails":
                            string arg = args["contentId"];
                            OpenWindowIfNeeded();
                            break;
                        case "remindlater":
                            // Shuts down only when no window is open. That happens when the
                            // process was started just to handle this activation; otherwise the
                            // app keeps running.
                            if(Application.Current.Windows.Count == 0)
                            {
                                Application.Current.Shutdown();
                            }
                            break;
                    }
                }
                
            });
        }

        /// <summary>
        /// Creates MainWindow only when no window exists. It then activates and restores whichever
        /// window is first in Application.Current.Windows.
        /// </summary>
        private void OpenWindowIfNeeded()
        {
            if (Application.Current.Windows.Count == 0)
            {
                new MainWindow().Show();
            }
            Application.Current.Windows[0].Activate();
            Application.Current.Windows[0].WindowState = WindowState.Normal;
        }
    }

    class NotificationManager
    {
        /// <summary>
        /// The last channel URI known to be reported. It is reloaded from ConfigManager at the
        /// start of every channel attempt.
        /// </summary>
        private static string uri;
        private static PushNotificationChannel channel;
        private static System.Windows.Threading.DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Makes one attempt now and then one on each timer tick. The static field keeps the timer
        /// referenced, and its ticks run on the dispatcher that created it.
        /// </summary>
        public static void ScheduleWNSChannelTask()
        {
            CreateChannelAsync();

            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            // Days, hours, minutes, seconds: the interval is 15 days.
            dispatcherTimer.Interval = new TimeSpan(15, 0, 0, 0);
            dispatcherTimer.Start();

        }

        private static void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            CreateChannelAsync();
        }

        /// <summary>
        /// async void, so callers cannot await it, and anything thrown before the worker thread
        /// starts is swallowed by the empty catch. The activator is registered again on every call.
        /// </summary>
        private async static void CreateChannelAsync()
        {
            try
            {
                DesktopNotificationManagerCompat.RegisterActivator<MyNotificationActivator>();
                uri = ConfigManager.GetWNSChannelUri();
                channel = await PushNotificationChannelManager.CreatePushNotificationChannelForApplicationAsync();
                channel.PushNotificationReceived += Channel_PushNotificationReceived;

                // The channel URI is posted only when it differs from the stored one. If WNS
                // returns the same URI as last time, nothing is sent.
                if (!channel.Uri.Equals(uri))
                {
                    uri = channel.Uri;
                    // These values are read on the calling thread and captured for the worker,
                    // which only writes them into the form.
                    string strUUID = UtilManager.GetUUID();
                    string strAppID = UtilManager.GetProductID();
                    string strAppName = UtilManager.GetProductName();
                    string strAppVer = UtilManager.GetAppVersion();
                    string strMarket = UtilManager.GetRegion();
                    string strLocale = UtilManager.GetLang();
                    string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");
                    HttpWebRequest wr = RequestHelper.CreateRequest("wnstoken", boundary);
                    new Thread((ThreadStart)(() =>
                    {
                        try
                        {
                            using (Stream rs_r = wr.GetRequestStream())
                            {
                                RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                                RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "uuid");
                                RequestHelper.WriteString(rs_r, strUUID);
                                RequestHelper.WriteCRLF(rs_r);

                                RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                                RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "app_id");
                                RequestHelper.WriteString(rs_r, strAppID);
                                RequestHelper.WriteCRLF(rs_r);

                                RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                                RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "app_name");
                                RequestHelper.WriteString(rs_r, strAppName);
                                RequestHelper.WriteCRLF(rs_r);

                                RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                                RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "app_version");
                                RequestHelper.WriteString(rs_r, strAppVer);
                                RequestHelper.WriteCRLF(rs_r);

                                RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                                RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "market");
                                RequestHelper.WriteString(rs_r, strMarket);
                                RequestHelper.WriteCRLF(rs_r);

                                RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                                RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "locale");
                                RequestHelper.WriteString(rs_r, strLocale);
                                RequestHelper.WriteCRLF(rs_r);

                                RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                                RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "token");
                                // uri already holds the new channel URI, assigned just above.
                                RequestHelper.WriteString(rs_r, uri);
                                RequestHelper.WriteCRLF(rs_r);

                                RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                                RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "first_version");
                                RequestHelper.WriteString(rs_r, ConfigManager.GetOriginVersion());
                                RequestHelper.WriteCRLF(rs_r);

                                RequestHelper.WriteBoundaryBytes(rs_r, boundary, false);
                                RequestHelper.WriteContentDispositionFormDataHeader(rs_r, "first_date");
                                RequestHelper.WriteString(rs_r, ConfigManager.GetFirstInstallDate());
                                RequestHelper.WriteCRLF(rs_r);

                                RequestHelper.WriteBoundaryBytes(rs_r, boundary, true);
                                rs_r.Close();

                                try
                                {
                                    HttpWebResponse wresp_r = (HttpWebResponse)wr.GetResponse();
                                    Console.WriteLine("Status Code: {1} {0}", wresp_r.StatusCode, (int)wresp_r.StatusCode);
                                    // The new URI is stored only after a successful response.
                                    // After a failure, the next attempt reloads the old value,
                                    // finds it different again, and posts again.
                                    ConfigManager.SetWNSChannelUri(uri);
                                    GAManager.SendEvent("WNSNotification", "SendChannel", "Count", 1);

                                }
                                catch (WebException)
                                {
                                    Console.Write("Error WebException.");
                                }
                                catch (Exception)
                                {
                                    Console.WriteLine("ERROR Exception.");
                                }
                            }

                        }
                        catch (Exception)
                        {
                            Console.WriteLine("Exception.");
                        }
                        finally
                        {
                            Console.WriteLine("Finish.");
                        }

                    })).Start();
                }
            }
            catch (Exception)
            {
            }


        }



        private static void Channel_PushNotificationReceived(PushNotificationChannel sender, PushNotificationReceivedEventArgs args)
        {
            var notificationType = args.NotificationType;
        }
    }

    /// <summary>
    /// RateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RateWindow : Window
    {
        public RateWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs as soon as the window loads, before the user picks either button, so it happens
            // on both the rate and close paths.
            ConfigManager.FinishRating();
            GAManager.SendEvent("RateWin", "Show", "Times", 1);
        }

        private async void rateBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("RateWin", "RateBtn", "Times", 1);
            // The window closes only after the rating dialog task completes.
            await UtilManager.ShowRatingReviewDialog();
            this.Close();
        }

        private void closBtn_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("RateWin", "CloseBtn", "Times", 1);
            // Closing without rating opens the feedback window through ZipUtils with "Rate" as its
            // last argument, then closes this window.
            RaldaLor.Utils.ZipUtils.showFeedbackWindows2(null, true, "Rate");
            this.Close();
        }
    }
}
