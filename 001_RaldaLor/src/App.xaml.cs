/*
 * Starts the application: it sets up culture, ends the process whenever a debugger is seen (at
 * launch and on a six-second timer), loads app data and ad configuration, then uses the first
 * command-line argument to pick a window or action. A "breezipowcm:" argument is parsed into
 * ExplorerContextMenuParameters and dispatched by its action, and any other argument is taken as a
 * file to open. Once a window is shown, a background task waits for the main window and then shows
 * the startup purchase or ad prompt, unless the silence option is set.
 */
using RaldaLor.Models;
using RaldaLor.Utils;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace RaldaLor
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Holds the parsed context-menu request; it stays null unless a "breezipowcm:?" argument
        /// parsed to a non-null value.
        /// </summary>
        public static WindowsContextMenuParameters ExplorerContextMenuParameters { get; set; }

        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // 先初始化区別化版
            CultureInfoUtils.Initialize();      // 切记！必须先初始化区分版！！！

            // 定时检测调试器
            DetectTimer();
            // The call above covers launch; this timer repeats the same check every 6 seconds on
            // the UI thread for as long as the app runs.
            DispatcherTimer dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 6);
            dispatcherTimer.Start();

            // 初始化程序数据
            AppManager.Startup();

            // 获取IAP
            IAPUtils.GetIAPProductsAsync();

            // AD, Get Configuration
            if (ConfigManager.NeedToGetConfig() || File.Exists(UtilManager.GetConfigFilePath()) == false)
            {
                // Refreshes only when ConfigManager asks for it or no config file exists on disk;
                // the call is not awaited.
                AdManager.GetAdConfigAsync();
            }

            // read Ad configuration on startup 
            AdManager.GetAdConfig();

            // 检查和显示由EOS ID指定的广告
            if (AdManager.CheckAndShowEOS() == true)
            {
                // Returning here skips every window, the startup prompt and the archive-state
                // update below.
                return; // 非默认状态时，显示广告页面之后退出
            }

            if (e.Args.Length > 0)
            {
                string arg0 = e.Args[0];
                // 收到WNS消息打开程序的
                if (arg0.Contains("ToastActivated"))
                {
                    GAManager.SendEvent("App", "Launch.WNSNotification", "Count", 1);
                }
                else if (arg0.StartsWith("breezipowcm:?"))
                {
                    // Only the "breezipowcm:" prefix is cut, so for "breezipowcm:?x" the parser
                    // receives "?x"; a null result ends the process.
                    ExplorerContextMenuParameters = WindowsContextMenuParameters.ParseParameters(arg0.Substring("breezipowcm:".Length));
                    if (ExplorerContextMenuParameters == null)
                    {
                        Environment.Exit(0);
                        return;
                    }

                    string path = ExplorerContextMenuParameters.PathList.First();
                    try
                    {
                        GAManager.SendEvent("ContextMenuAction", ExplorerContextMenuParameters.Action.ToString(), "Count", 1);

                        // Any exception inside the switch ends the process through the catch
                        // below, and an unrecognised action exits too.
                        switch (ExplorerContextMenuParameters.Action)
                        {
                            case CMAction.OpenWith:
                                {
                                    // The path is stored before MainWindow is constructed, so it
                                    // is already set when the window is created.
                                    ConfigManager.initFileName = path;

                                    var mainWindow = new MainWindow();
                                    mainWindow.Show();
                                    User32.SetWindowToForegroundWithAttachThreadInput(mainWindow);
                                    break;
                                }
                            case CMAction.ExtractFiles:
                                {
                                    _ = Directory.GetParent(path).FullName;
                                    var mainWindow = new MainWindow();
                                    mainWindow.Show();
                                    User32.SetWindowToForegroundWithAttachThreadInput(mainWindow);
                                    break;
                                }
                            case CMAction.ExtractHere:
                                {
                                    CommandUtils.ExtractToHere();
                                    break;
                                }
                            case CMAction.Compress:
                                {
                                    var mainWindow = new MainWindow();
                                    mainWindow.Show();
                                    User32.SetWindowToForegroundWithAttachThreadInput(mainWindow);
                                    break;
                                }
                            default:
                                {
                                    Environment.Exit(0);
                                    break;
                                }
                        }
                    }
                    catch
                    {
                        Environment.Exit(0);
                    }
                }
                else
                {
                    // Any other first argument is treated as a file path and handled like
                    // OpenWith, but without forcing the window to the foreground.
                    ConfigManager.initFileName = e.Args[0];
                    Window mainWindow = new MainWindow();
                    mainWindow.Show();
                }
            }
            else
            {
                Window mainWindow = new MainWindow();
                mainWindow.Show();
            }

            // 显示IAP或Ad或WinStore提醒
            if (ConfigManager.IsSilenceOption() == false)
            {
                // Not awaited, so OnStartup carries on while the task waits.
                StartUpIAPorAdAsync();
            }

            // Queued at Background priority, so the update runs only after the dispatcher's
            // higher-priority work has been processed.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                ArchiveObserverUtil.Instance.UpdateState();
            }));
        }

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = false)]
        internal static extern bool IsDebuggerPresent();

        private static void DispatcherTimer_Tick(object sender, EventArgs e) => DetectTimer();

        private static void DetectTimer()
        {
            // Either the native kernel32 flag or the managed Debugger.IsAttached is enough to end
            // the process at once with exit code 0.
            if (App.IsDebuggerPresent() || Debugger.IsAttached)

            {
                Environment.Exit(0);
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }

        #region Ad And IAP
        private async Task StartUpIAPorAdAsync()
        {

            await Task.Run(() =>
            {
                try
                {
                    // 等待主窗口存在后，Ad才可以正常使用
                    int count = 5;// 最多等待1秒
                    // The wait loop runs inside Dispatcher.Invoke, so it sleeps on the UI thread:
                    // five 200 ms sleeps, with count going from 5 to 0, allow at most 1000 ms, and
                    // the prompt below is shown whether or not a main window appeared.
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        while (App.Current.MainWindow == null)
                        {
                            Thread.Sleep(200);
                            if (--count <= 0)
                            {
                                return;
                            }
                        }
                        return;
                    }));

                    Thread.Sleep(1000);// 等待1秒


                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        AdManager.CheckAndShowIAPorAd_Startup();
                    }));
                }
                catch (Exception)
                {
                }
            }).ConfigureAwait(false);
        }
        #endregion Ad And IAP

    }
}
