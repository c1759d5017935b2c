/*
 * Shows a purchase window for a yearly and a lifetime product, and sends analytics events and log
 * lines for what the user does. The constructor stores the caller's Source and Ext labels and
 * shows StoreManager's default prices. When the window loads, UpdateIAPPrices replaces those
 * prices with hard-coded fallback text, then with any matching store prices, and shows progress
 * rings while it waits. The two buy buttons and the restore link each call StoreManager. On
 * success they close this window and then call IAPUtils.ShowPaidWindows.
 */
using RaldaLor.Utils;
using System;
using System.Windows;
using System.Windows.Documents;

namespace RaldaLor.Views
{
    /// <summary>
    /// IAPWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class IAPWindow2 : Window
    {
        /// <summary>
        /// Source labels every analytics event and log line from this window. It stays "default"
        /// unless the constructor gets a non-empty value. Ext is set the same way.
        /// </summary>
        private string Source = "default";
        private string Ext = "default";
        public IAPWindow2(string source = "", string ext = "")
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(source))
            {
                Source = source;
            }

            if (!string.IsNullOrEmpty(ext))
            {
                Ext = ext;
            }

            // Setting Text resets the block's content before the inlines below are appended, so
            // the price is not added after earlier text.
            IAPYearPriceTb.Text = string.Empty;
            if (!string.IsNullOrEmpty(StoreManager.YearlyPriceDefault))
            {
                // The yearly price is built from two inlines: the price itself and a smaller " / "
                // plus period-label run at size 12. For example, "$9.99" followed by " / " and the
                // label.
                IAPYearPriceTb.Inlines.Add(StoreManager.YearlyPriceDefault);
                IAPYearPriceTb.Inlines.Add(new Run(" / " + RaldaLor.Properties.Resources.WinUpgradeYearBtnContent) { FontSize = 12 });
            }

            // If LifetimePriceDefault is empty, the lifetime price stays blank until
            // UpdateIAPPrices runs.
            IAPLifePriceTb.Text = string.Empty;
            if (!string.IsNullOrEmpty(StoreManager.LifetimePriceDefault))
            {
                IAPLifePriceTb.Text = StoreManager.LifetimePriceDefault;
            }
        }

        /// <summary>
        /// Loaded fires after the constructor, so the prices set there are overwritten by
        /// UpdateIAPPrices.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateIAPPrices();
        }

        /// <summary>
        /// Runs in a fixed order: hide the price panels and start the rings, write the fallback
        /// prices, await the store's product list, overwrite the matching prices, then show the
        /// panels again. ConfigureAwait(true) brings the code after the await back to the UI
        /// thread, which it needs because it writes to controls.
        /// </summary>
        private async void UpdateIAPPrices()
        {
            IAPLifePriceSP.Visibility = Visibility.Hidden;
            IAPLifePricePr.Visibility = Visibility.Visible;
            IAPLifePricePr.IsActive = true;
            IAPYearPriceSP.Visibility = Visibility.Hidden;
            IAPYearPricePr.Visibility = Visibility.Visible;
            IAPYearPricePr.IsActive = true;

            //set default price tag, in case not get price from server.
            IAPLifePriceSymbol.Text = "USD ";
            IAPLifePriceTb.Text = "$19.99";

            IAPYearPriceSymbol.Text = "USD ";
            // Clearing is needed because Inlines.Add appends; without it, a second call would put
            // a second price after the first.
            IAPYearPriceTb.Text = string.Empty;
            IAPYearPriceTb.Inlines.Add("$9.99");
            IAPYearPriceTb.Inlines.Add(new Run(" / " + RaldaLor.Properties.Resources.WinUpgradeYearBtnContent) { FontSize = 12 });

            var products = await StoreManager.Instance.GetProductsAsync().ConfigureAwait(true);
            // With a null list, products?.Count > 0 evaluates to false, the same as with an empty
            // list. In both cases only the NotGetPrice event is sent, and the fallback prices stay
            // on screen.
            if (products?.Count > 0)
            {
                foreach (var item in products)
                {
                    // The currency code gets a trailing space so that it sits apart from the
                    // price, e.g. "EUR ".
                    string symbol = item.Price.CurrencyCode + " ";
                    // Products whose StoreId matches neither ID are ignored. If the list holds the
                    // same ID twice, the last one's price is the one shown.
                    if (item.StoreId.Equals(StoreManager.YearlyProductID))
                    {
                        string money = item.Price.FormattedPrice;
                        IAPYearPriceSymbol.Text = symbol;
                        IAPYearPriceTb.Text = string.Empty;
                        IAPYearPriceTb.Inlines.Add(money);
                        IAPYearPriceTb.Inlines.Add(new Run(" / " + RaldaLor.Properties.Resources.WinUpgradeYearBtnContent) { FontSize = 12 });
                    }

                    if (item.StoreId.Equals(StoreManager.LifetimeProductId))
                    {
                        IAPLifePriceSymbol.Text = symbol;
                        IAPLifePriceTb.Text = item.Price.FormattedPrice;
                    }
                }
            }
            else
            {
                GAManager.SendEvent("IAPWindow", "NotGetPrice", Source);
            }

            // Reached on both branches, so the panels always reappear and the rings stop once the
            // await finishes normally.
            IAPLifePriceSP.Visibility = Visibility.Visible;
            IAPLifePricePr.Visibility = Visibility.Hidden;
            IAPLifePricePr.IsActive = false;
            IAPYearPriceSP.Visibility = Visibility.Visible;
            IAPYearPricePr.Visibility = Visibility.Hidden;
            IAPYearPricePr.IsActive = false;
        }

        /// <summary>
        /// Sends a click event and a log line, then brackets the awaited purchase with begin and
        /// end events. On success it closes this window before showing the paid windows. Any
        /// exception is swallowed, which leaves this window open with no message.
        /// </summary>
        private async void IAPYearBtn_Click(object sender, RoutedEventArgs e)
        {
            //Purchase Year
            try
            {
                GAManager.SendEvent("IAPWindow", "YearIAPBtn", Source);
                Log.writelog("IAP Year Btn Click:" + Source + "," + StoreManager.YearlyProductID);
                GAManager.SendEvent("StoreManager", "PurchaseProductBegin", "YearBtn");
                var isSucc = await StoreManager.Instance.PurchaseProduct(StoreManager.YearlyProductID).ConfigureAwait(true);
                GAManager.SendEvent("StoreManager", "PurchaseProductEnd", "YearBtn");
                if (isSucc == true)
                {
                    GAManager.SendEvent("IAPWindow", "YearIAPSucc", Source);
                    Log.writelog("IAP Year Succeed:" + Source + "," + StoreManager.YearlyProductID);
                    this.Close();
                    IAPUtils.ShowPaidWindows();
                }
            }
            catch
            {
                //do nothing if something happened
            }
        }

        /// <summary>
        /// Follows the same steps as the yearly button, but passes LifetimeProductId to
        /// PurchaseProduct.
        /// </summary>
        private async void IAPLifeBtn_Click(object sender, RoutedEventArgs e)
        {
            //Purchase Life
            try
            {
                GAManager.SendEvent("IAPWindow", "LifeIAPBtn", Source);
                Log.writelog("IAP Life Btn Click:" + Source + "," + StoreManager.LifetimeProductId);
                GAManager.SendEvent("StoreManager", "PurchaseProductBegin", "LiftBtn");
                var isSucc = await StoreManager.Instance.PurchaseProduct(StoreManager.LifetimeProductId).ConfigureAwait(true);
                GAManager.SendEvent("StoreManager", "PurchaseProductEnd", "LifeBtn");
                if (isSucc == true)
                {
                    GAManager.SendEvent("IAPWindow", "LifeIAPSucc", Source);
                    Log.writelog("IAP Year Succeed:" + Source + "," + StoreManager.LifetimeProductId);
                    this.Close();
                    IAPUtils.ShowPaidWindows();
                }
            }
            catch
            {
                //do nothing if something happened
            }
        }

        /// <summary>
        /// Restore Purchase
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void restoreLnk_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("IAPWindow", "RestoreBtn", Source);
            // The link is hidden while the restore runs, so it cannot be clicked again until the
            // await finishes.
            tbLnk.Visibility = Visibility.Collapsed;
            ProcessingRing.Visibility = Visibility.Visible;
            ProcessingRing.IsActive = true;
            bool isSucc = await StoreManager.Instance.RestorePurchase();
            tbLnk.Visibility = Visibility.Visible;
            ProcessingRing.Visibility = Visibility.Collapsed;
            ProcessingRing.IsActive = false;
            // Both conditions are required: the restore call must report success, and the user
            // must now count as paid. Otherwise a RestoreFailedWindow opens, owned by and centered
            // on this window. ShowDialog blocks until it is closed, and this window stays open.
            if (isSucc && StoreManager.Instance.IsPaidUser())
            {
                GAManager.SendEvent("IAPWindow", "RestoreSucc", Source);
                this.Close();
                IAPUtils.ShowPaidWindows();
            }
            else //Show restore failed window
            {
                RestoreFailedWindow window = new RestoreFailedWindow
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                window.ShowDialog();
            }
        }
    }
}
