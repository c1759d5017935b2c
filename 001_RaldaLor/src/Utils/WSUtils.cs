/*
 * Stores the main window's size as an invariant-culture "width,height" string and its state as 0
 * or 2 through ConfigManager, and reads them back. A separate layout string is stored under a
 * fixed key. Loading expects the MainWindow to exist, and errors are swallowed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace RaldaLor.Utils
{
    /// <summary>
    /// Saves and restores the main window's size, state and layout (kept by ConfigManager)
    /// </summary>
    public static class WSUtils
    {
        private const string LayOutKey = "MainWindowLayOut";

        private static Window GetMainWindow()
        {
            // Finds the first open MainWindow; with none, or with no Application, both load and
            // save do nothing.
            return Application.Current?.Windows.OfType<MainWindow>().FirstOrDefault();
        }

        /// <summary>
        /// Restores the size ("width,height"); state 2 is maximized, anything else normal
        /// </summary>
        public static void LoadWindowInfo()
        {
            try
            {
                var window = GetMainWindow();
                if (window == null)
                {
                    return;
                }

                var size = ConfigManager.GetWindowSize();
                if (!string.IsNullOrEmpty(size))
                {
                    // Parsed with the invariant culture to match SaveWindowInfo. A value without a
                    // comma throws on values[1] and is caught, so the window state is then left
                    // unchanged too.
                    var values = size.Split(',');
                    double width = double.Parse(values[0], CultureInfo.InvariantCulture);
                    double height = double.Parse(values[1], CultureInfo.InvariantCulture);
                    if (width > 0 && height > 0)
                    {
                        // The size is capped to the virtual screen; for example, 3000 on a
                        // 2560-wide desktop becomes 2560, while 1200 stays 1200.
                        window.Width = Math.Min(width, SystemParameters.VirtualScreenWidth);
                        window.Height = Math.Min(height, SystemParameters.VirtualScreenHeight);
                    }
                }

                window.WindowState = ConfigManager.GetWindowState() == 2 ? WindowState.Maximized : WindowState.Normal;
            }
            catch { }
        }

        public static void SaveWindowInfo()
        {
            try
            {
                var window = GetMainWindow();
                if (window == null)
                {
                    return;
                }

                // When the window is maximized or minimized, RestoreBounds keeps the normal size,
                // so a restore does not store the maximized dimensions.
                var bounds = window.WindowState == WindowState.Normal ? new Rect(0, 0, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;
                ConfigManager.SetWindowSize(bounds.Width.ToString(CultureInfo.InvariantCulture) + "," + bounds.Height.ToString(CultureInfo.InvariantCulture));
                // A minimized window is saved as 0 and restored as normal.
                ConfigManager.SetWindowState(window.WindowState == WindowState.Maximized ? 2 : 0);
            }
            catch { }
        }

        public static string GetLayOutInfo()
        {
            return ConfigManager.GetLayOutStatus(LayOutKey);
        }

        public static void SaveLayOutInfo(string info)
        {
            try
            {
                ConfigManager.SetLayOutStatus(info, LayOutKey);
            }
            catch { }
        }
    }
}
