/*
 * Helpers for the in-app purchase flow: prefetching store products, showing the purchase dialogs
 * modally, and reporting whether the user has paid, all through StoreManager and the purchase
 * windows.
 */
using Cleaner.Views;
using System;
using System.Windows;

namespace Cleaner.Utils
{
    class IAPUtils
    {
        /// <summary>
        /// Declared async void, so callers cannot await it; any failure fetching products is
        /// swallowed.
        /// </summary>
        public static async void GetIAPProductsAsync()
        {
            try
            {
                await StoreManager.Instance.GetProductsAsync().ConfigureAwait(false);
            }
            catch
            { }
        }

        public static void ShowPurchaseWindows(string source)
        {
            var window = new IAPWindow2(source);
            if (window != null)
            {
                // Logs the dialog's opening, with source as the event label, before the blocking
                // ShowDialog.
                GAManager.SendEvent("IAPWindow", "Show", source, 1);

                window.ShowDialog();
            }
            
        }

        public static void ShowPaidWindows()
        {
            // Starts centered on screen; when the main window is visible, it becomes the owner and
            // the dialog centers on it.
            PurchaseWindow window = new PurchaseWindow();
            if(window != null)
            {
                try
                {
                    window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

                    // 主窗口显示时，对话框的Owner改为主窗口
                    if (((MainWindow)(System.Windows.Application.Current.MainWindow)).Visibility == System.Windows.Visibility.Visible)
                    {
                        window.Owner = System.Windows.Application.Current.MainWindow as System.Windows.Window;

                        window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    }
                }
                catch
                {
                }

                // 显示购买窗口
                window.ShowDialog();
                // Runs only after the dialog closes, because ShowDialog blocks until then.
                window.Activate();
            }
        }

        // 检查是否已经Paid
        bool CheckAndShowIAPWindow()
        {
            // 检查是否已经Paid
            if (StoreManager.Instance.IsPaidUser())
                return true;

            // A user who has not paid gets false, and no window is shown here.
            return false;
        }
    }
}
