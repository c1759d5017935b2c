/*
 * A custom-chrome window that fires an analytics event when created. The title bar drags the
 * window and toggles maximized on a double click; the min, max and close buttons act directly. The
 * three ad buttons only report clicks to `GAManager`.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace RaldaLor
{
    /// <summary>
    /// Interaction logic for AdWindow.xaml
    /// </summary>
    public partial class AdWindow : Window
    {
        public AdWindow()
        {
            InitializeComponent();
            GAManager.SendEvent("AdWin2", "Show", "Times", 1);
        }
        //窗口移动
        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        //窗口最大化
        int titleBarClickCount = 0;
        /// <summary>
        /// Each press increments the counter and starts its own 300 ms timer, whose tick resets the
        /// counter to 0. A second press before that tick makes the count even and toggles the
        /// state. Presses at 0 and 200 ms toggle; presses at 0 and 400 ms do not, because the first
        /// timer has already zeroed the count.
        /// </summary>
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            titleBarClickCount++;
            //启动定时器，准备计数个数
            DispatcherTimer doubleClickTimer = new DispatcherTimer();
            doubleClickTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);//双击按钮的时间间隔
            doubleClickTimer.Tick += (s, e1) =>
            {
                //300毫秒内没有双击按钮则将定时器关掉，将计数设为0
                doubleClickTimer.IsEnabled = false;
                titleBarClickCount = 0;
            };
            doubleClickTimer.IsEnabled = true;

            if (titleBarClickCount % 2 == 0)//如果300毫秒内双击按钮
            {
                //判断当前窗口状态
                doubleClickTimer.IsEnabled = false;
                titleBarClickCount = 0;
                WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            }
        }
        //最小化与关闭
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles the same way as a title bar double click.
        /// </summary>
        private void MaxBtn_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The ad buttons only record a click event; no navigation happens here.
        /// </summary>
        private void Button_Ad01_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("AdWin2", "ClickBtn.ad01", "Times", 1);
        }

        private void Button_Ad02_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("AdWin2", "ClickBtn.ad02", "Times", 1);
        }

        private void Button_Ad03_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("AdWin2", "ClickBtn.ad03", "Times", 1);
        }
    }
}
