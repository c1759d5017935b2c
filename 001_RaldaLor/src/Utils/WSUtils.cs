using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace RaldaLor.Utils
{
    /// <summary>
    /// 主窗口大小、状态及布局的保存与恢复（存于 ConfigManager）
    /// </summary>
    public static class WSUtils
    {
        private const string LayOutKey = "MainWindowLayOut";

        private static Window GetMainWindow()
        {
            return Application.Current?.Windows.OfType<MainWindow>().FirstOrDefault();
        }

        /// <summary>
        /// 恢复尺寸（"宽,高"）；状态 2 为最大化，其余为正常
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
                    var values = size.Split(',');
                    double width = double.Parse(values[0], CultureInfo.InvariantCulture);
                    double height = double.Parse(values[1], CultureInfo.InvariantCulture);
                    if (width > 0 && height > 0)
                    {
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

                var bounds = window.WindowState == WindowState.Normal ? new Rect(0, 0, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;
                ConfigManager.SetWindowSize(bounds.Width.ToString(CultureInfo.InvariantCulture) + "," + bounds.Height.ToString(CultureInfo.InvariantCulture));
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
