/*
 * Offers a free trial or a purchase. Both paths set DialogResult to true, which requires the
 * window to have been opened with ShowDialog. The caller's source gets ".Trial" appended for
 * analytics.
 */
using RaldaLor.Utils;
using System.Windows;

namespace RaldaLor.Views
{
    /// <summary>
    /// TrialIAPWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TrialAndPurchaseWindow : Window
    {
        private string Source = "TrialIAPWindows";
        private string Ext = "TrialIAPWindows";

        public TrialAndPurchaseWindow(string source = "", string ext = "")
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(source))
            {
                Source = source+".Trial";
            }

            if (!string.IsNullOrEmpty(ext))
            {
                Ext = ext+".Trial";
            }

            GAManager.SendEvent(nameof(TrialAndPurchaseWindow), "Show", Source);
            // The window is owned by the application's main window.
            this.Owner = Application.Current.MainWindow;
        }

        private void Button_FreeTrial_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent(nameof(TrialAndPurchaseWindow), "TrialBtn", Source);
            this.DialogResult = true;
            this.Close();
        }

        private void Button_BuyNow_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent(nameof(TrialAndPurchaseWindow), "BuyBtn", Source);
            // IsPaidUser is checked as soon as this call returns. If the user is not paid, no
            // DialogResult is set and this window stays open.
            IAPUtils.ShowTrialEndPurchaseWindows(Source);
            if (StoreManager.Instance.IsPaidUser())//purchase successfully
            {
                this.DialogResult = true;
                this.Close();
            }
        }
    }
}
