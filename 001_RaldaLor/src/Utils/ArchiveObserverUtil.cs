/*
 * Keeps a companion ArchiveObserver.exe process and its startup task in line with a single
 * IsEnabled flag. Setting IsEnabled calls UpdateState, which waits 700 ms and drops any earlier
 * pending update, so only the last change in a burst is applied. UpdateStateCore then finds the
 * companion's window by caption. When enabled, it launches the exe if no window is found and
 * enables the startup task. When disabled, it sends the window a JSON "exit" message over
 * WM_COPYDATA and disables the startup task. RefreshAsync re-reads the startup task and schedules
 * a correction when the window's presence disagrees with it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using Windows.ApplicationModel.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Store;
using Windows.ApplicationModel.DataTransfer;
using Newtonsoft.Json;
using System.IO;
using System.Diagnostics;

namespace RaldaLor.Utils
{
    public class ArchiveObserverUtil : INotifyPropertyChanged
    {
        /// <summary>
        /// Static helper for the startup task named by StartupTaskId; the constructor, CanEnable
        /// and UpdateStateCore all read their state from it.
        /// </summary>
        static StartupTaskHelper startupTaskHelper = new StartupTaskHelper(StartupTaskId);

        /// <summary>
        /// Message shape serialized to JSON for the companion window; this class sets only From and
        /// Type, never Msg.
        /// </summary>
        class MessageData
        {
            public string From { set; get; }
            public string Type { set; get; }
            public string Msg { set; get; }
        }

        /// <summary>
        /// FindWindow is called with a null class name, so the companion's window is matched by
        /// this title alone.
        /// </summary>
        private const string ArchiveObserverMessengerWindowCaption = "ArchiveObserver_A97BB268-9C84-4937-970C-5879FCCBE19D";
        private const string StartupTaskId = "ArchiveObserverStartupTask";

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// With WM_COPYDATA the call blocks until the receiving window has handled the message.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);
        private const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Sequential layout to match the native struct; lpData is marshalled as a null-terminated
        /// ANSI string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct COPYDATASTRUCT
        {
            public IntPtr dwData;   // any value
            public int cbData;      // the length of the lpData
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;   // the data to send
        }

        /// <summary>
        /// stateLocker guards stateCts, which always holds the token source of the newest pending
        /// UpdateState call.
        /// </summary>
        private static object stateLocker = new object();
        private static CancellationTokenSource stateCts;

        /// <summary>
        /// Created lazily by Instance under double-checked locking on locker, so only one instance
        /// exists.
        /// </summary>
        private static ArchiveObserverUtil instance;
        private static object locker = new object();

        public static ArchiveObserverUtil Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            instance = new ArchiveObserverUtil();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Seeds the field directly from the startup task, so building the singleton does not start
        /// an update cycle.
        /// </summary>
        private ArchiveObserverUtil()
        {
            this.isEnabled = startupTaskHelper.IsStartupTaskEnabled;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool isEnabled;

        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }
            set
            {
                // The field changes before UpdateState runs, and UpdateStateCore reads it 700 ms
                // later; the startup task's reported state can then overwrite it.
                if (this.isEnabled != value)
                {
                    this.isEnabled = value;
                    this.UpdateState();
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanEnable"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabled"));
                }
            }
        }

        public bool CanEnable
        {
            get
            {
                return startupTaskHelper.IsStartupTaskCanEnable;
            }
        }

        #region State
        /// <summary>
        /// Debounces state changes. Example: IsEnabled set to true at 0 ms and back to false at 300
        /// ms; the second call cancels the first Delay, whose TaskCanceledException is swallowed by
        /// the empty catch, and only the second call runs UpdateStateCore, at about 1000 ms, with
        /// IsEnabled false.
        /// </summary>
        public async void UpdateState()
        {
            CancellationTokenSource tokenSource;
            lock (stateLocker)
            {
                stateCts?.Cancel();

                tokenSource = new CancellationTokenSource();
                stateCts = tokenSource;
            }

            try
            {
                await Task.Delay(700, tokenSource.Token);
                // Covers the case where cancellation is requested just as the delay completes.
                if (tokenSource.IsCancellationRequested)
                {
                    return;
                }

                UpdateStateCore();
            }
            catch
            {
            }
        }

        private async void UpdateStateCore()
        {
            // The window lookup shows whether the companion is already running, which decides
            // whether to launch it or to tell it to exit.
            var windowHandle = FindWindow(null, ArchiveObserverMessengerWindowCaption);

            if (this.IsEnabled)
            {
                if (windowHandle == IntPtr.Zero)
                {
                    // The exe is looked up in an ArchiveObserver folder inside the parent of the
                    // application's base directory.
                    string dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;
                    string watcherExePath = System.IO.Path.Combine(dir, "ArchiveObserver", "ArchiveObserver.exe");
                    // If the exe is missing, nothing is launched, but the startup task is still
                    // enabled below.
                    if (File.Exists(watcherExePath))
                    {
                        ProcessStartInfo pStartInfo = new ProcessStartInfo(watcherExePath);
                        Process.Start(pStartInfo);
                    }
                }
                await startupTaskHelper.EnableAsync();
                // Assigned to the field, not the property, so no new UpdateState cycle starts; the
                // helper's reported state wins over the requested value.
                this.isEnabled = startupTaskHelper.IsStartupTaskEnabled;
            }
            else
            {
                if (windowHandle != IntPtr.Zero)
                {
                    // "0" is sent as the sender id when the main window handle cannot be read; the
                    // catch absorbs any failure doing so.
                    string id = "0";
                    try
                    {
                        var value = new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
                        id = string.Format("{0}", (long)value);
                    }
                    catch
                    {
                    }
                    // Produces, for example, {"From":"123456","Type":"exit","Msg":null}, with the
                    // main window handle written as a decimal number.
                    var message = JsonConvert.SerializeObject(new MessageData() { From=id, Type = "exit" }, Formatting.None);
                    SendCopyDataMessage(windowHandle, message);
                }
                await startupTaskHelper.DisableAsync();
                this.isEnabled = startupTaskHelper.IsStartupTaskEnabled;
            }

            // Raised after the async startup task call, because isEnabled may differ from what the
            // setter announced.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanEnable"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabled"));
        }

        /// <summary>
        /// The window is looked up before refreshing. Example: the startup task reports enabled but
        /// no window exists, so UpdateState schedules a launch; if it is disabled while the window
        /// exists, an exit message is scheduled.
        /// </summary>
        public async Task RefreshAsync()
        {
            var windowHandle = FindWindow(null, ArchiveObserverMessengerWindowCaption);

            await startupTaskHelper.RefreshAsync();
            this.isEnabled = startupTaskHelper.IsStartupTaskEnabled;

            if (this.isEnabled != (windowHandle != IntPtr.Zero))
            {
                UpdateState();
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CanEnable"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEnabled"));
        }
        #endregion

        #region CopyData
        /// <summary>
        /// Does nothing for a zero handle. Otherwise it sends the string synchronously to that
        /// window as WM_COPYDATA.
        /// </summary>
        private static void SendCopyDataMessage(IntPtr hwnd, string message)
        {
            if (hwnd == IntPtr.Zero)
            {
                return;
            }

            var cds = new COPYDATASTRUCT();
            // The count is the message's character count plus one, for the "\0" appended on the
            // next line.
            cds.cbData = message.Length + 1;
            cds.lpData = message + "\0";
            SendMessage(hwnd, WM_COPYDATA, IntPtr.Zero, ref cds);
        }
        #endregion
    }
}
