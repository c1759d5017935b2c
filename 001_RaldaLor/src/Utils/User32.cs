/*
 * Wraps user32 and kernel32 calls for reading the cursor and the system DPI and for forcing a WPF
 * window to the foreground; failures are swallowed.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace RaldaLor.Utils
{
    /// <summary>
    /// user32 calls: bring a window to front, cursor position, DPI scale
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out System.Drawing.Point lpPoint);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr lpdwProcessId);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();

        /// <summary>
        /// Screen pixels per WPF unit (system DPI / 96)
        /// </summary>
        public static double DpiValue
        {
            get
            {
                try
                {
                    // For example, a system DPI of 144 gives 1.5.
                    return GetDpiForSystem() / 96.0;
                }
                catch
                {
                    // Any failure of the native call falls back to a scale of 1.
                    return 1.0;
                }
            }
        }

        /// <summary>
        /// Brings the window to the foreground; creates its handle first when it is not shown yet
        /// </summary>
        public static void SetWindowToForegroundWithAttachThreadInput(Window window)
        {
            try
            {
                // EnsureHandle creates the HWND if the window has not been shown yet.
                IntPtr hWnd = new WindowInteropHelper(window).EnsureHandle();
                uint foreThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
                uint curThread = GetCurrentThreadId();
                // Windows limits which thread may set the foreground window, so the current thread
                // briefly shares input state with the foreground window's thread, raises the
                // window, and then detaches.
                if (foreThread != curThread)
                {
                    AttachThreadInput(foreThread, curThread, true);
                    BringWindowToTop(hWnd);
                    SetForegroundWindow(hWnd);
                    AttachThreadInput(foreThread, curThread, false);
                }
                else
                {
                    BringWindowToTop(hWnd);
                    SetForegroundWindow(hWnd);
                }
                // Activate also updates WPF's own idea of the active window.
                window.Activate();
            }
            catch
            {
            }
        }
    }
}
