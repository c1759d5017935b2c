/*
 * Shows a purchase window that compares a free, an annual and a lifetime column. It offers the
 * yearly and the lifetime product, and sends analytics events and log lines for what the user
 * does. The constructor stores the caller's Source and Ext labels, shows StoreManager's default
 * prices, and fills the restore text with the product name. SizeChanged handlers keep the three
 * columns and the two buy buttons at matching minimum widths. When the window loads,
 * UpdateAPPrices shows fallback prices and then store prices behind progress rings. The buy
 * buttons and the restore link call StoreManager, and on success they close this window and show
 * the paid windows.
 */
using RaldaLor.Utils;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace RaldaLor.Views
{
    /// <summary>
    /// IAPWindow3.xaml 的交互逻辑
    /// </summary>
    public partial class IAPWindow3 : Window
    {
        /// <summary>
        /// Source labels every analytics event and log line from this window. It stays "default"
        /// unless the constructor gets a non-empty value. Ext is set the same way.
        /// </summary>
        private string Source = "default";
        private string Ext = "default";
        public IAPWindow3(string source = "", string ext = "")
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

            // Setting Text resets the block's content before the yearly price and its smaller " /
            // " period-label run at size 12 are appended.
            IAPYearPriceTb.Text = string.Empty;
            if (!string.IsNullOrEmpty(StoreManager.YearlyPriceDefault))
            {
                IAPYearPriceTb.Inlines.Add(StoreManager.YearlyPriceDefault);
                IAPYearPriceTb.Inlines.Add(new System.Windows.Documents.Run(" / " + RaldaLor.Properties.Resources.WinUpgradeYearBtnContent) { FontSize = 12 });
            }

            // If LifetimePriceDefault is empty, the lifetime price stays blank until
            // UpdateAPPrices runs on load.
            IAPLifePriceTb.Text = string.Empty;
            if (!string.IsNullOrEmpty(StoreManager.LifetimePriceDefault))
            {
                IAPLifePriceTb.Text = StoreManager.LifetimePriceDefault;
            }

            // Replace swaps every "XXX" in the resource string for the product name that
            // UtilManager returns.
            run1.Text = RaldaLor.Properties.Resources.WinIAP3UpgradeRestorePurchasePart1.Replace("XXX",UtilManager.GetProductName());
        }

        /// <summary>
        /// Each column handler copies the new width of its border into the MinWidth of the other
        /// two columns' grids. It leaves the column whose border changed alone. For example, if the
        /// Free border becomes 180 wide, the Annual and Lifetime grids get MinWidth 180.
        /// </summary>
        private void FreeColumnBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AnnualColumnGrid.MinWidth = e.NewSize.Width;
            LifetimeColumnGrid.MinWidth = e.NewSize.Width;
        }

        private void AnnualColumnBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FreeColumnGrid.MinWidth = e.NewSize.Width;
            LifetimeColumnGrid.MinWidth = e.NewSize.Width;
        }

        private void LifetimeColumnBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AnnualColumnGrid.MinWidth = e.NewSize.Width;
            FreeColumnGrid.MinWidth = e.NewSize.Width;
        }

        /// <summary>
        /// The two buy-button handlers do the same for each other, so each button's MinWidth is set
        /// to the other's latest width.
        /// </summary>
        private void IAPYearBtn_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            IAPLifeBtn.MinWidth = e.NewSize.Width;
        }

        private void IAPLifeBtn_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            IAPYearBtn.MinWidth = e.NewSize.Width;
        }
        /// <summary>
        /// Loaded fires after the constructor, so the prices set there are overwritten here.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateAPPrices();
        }

        /// <summary>
        /// Runs in a fixed order: hide the price panels and start the rings, write the fallback
        /// prices, await the store's product list, overwrite the matching prices, then show the
        /// panels again. ConfigureAwait(true) resumes on the UI thread, which the control writes
        /// after the await need.
        /// </summary>
        private async void UpdateAPPrices()
        {
            IAPLifePriceSP.Visibility = Visibility.Hidden;
            IAPLifePricePr.Visibility = Visibility.Visible;
            IAPLifePricePr.IsActive = true;
            IAPYearPriceSP.Visibility = Visibility.Hidden;
            IAPYearPricePr.Visibility = Visibility.Visible;
            IAPYearPricePr.IsActive = true;

            //set default price tag, in case not get price from server.
            IAPLifePriceSymbolTb.Text = "USD ";
            IAPLifePriceTb.Text = "$19.99";
            IAPYearPriceSymbolTb.Text = "USD ";
            // Clearing is needed because Inlines.Add appends; without it, a repeated call would
            // put a second price after the first.
            IAPYearPriceTb.Text = string.Empty;
            IAPYearPriceTb.Inlines.Add("$9.99");
            IAPYearPriceTb.Inlines.Add(new System.Windows.Documents.Run(" / " + RaldaLor.Properties.Resources.WinUpgradeYearBtnContent) { FontSize = 12 });

            var products = await StoreManager.Instance.GetProductsAsync().ConfigureAwait(true);
            // With a null list, products?.Count > 0 evaluates to false, the same as with an empty
            // list. In both cases only NotGetPrice is sent, and the fallback prices stay on
            // screen.
            if (products?.Count > 0)
            {
                foreach (var item in products)
                {
                    // This symbol has no trailing space, e.g. "EUR", unlike the "USD " fallback
                    // written above.
                    string symbol = item.Price.CurrencyCode;
                    // Products whose StoreId matches neither ID are ignored. If the same ID
                    // appears twice, the last price in the list wins.
                    if (item.StoreId.Equals(StoreManager.YearlyProductID))
                    {
                        string money = item.Price.FormattedPrice;
                        IAPYearPriceTb.Text = string.Empty;
                        IAPYearPriceTb.Inlines.Add(money);
                        IAPYearPriceSymbolTb.Text = symbol;
                        IAPYearPriceTb.Inlines.Add(new System.Windows.Documents.Run(" / " + RaldaLor.Properties.Resources.WinUpgradeYearBtnContent) { FontSize = 12 });
                    }

                    if (item.StoreId.Equals(StoreManager.LifetimeProductId))
                    {
                        IAPLifePriceTb.Text = item.Price.FormattedPrice;
                        IAPLifePriceSymbolTb.Text = symbol;
                    }
                }
            }
            else
            {
                GAManager.SendEvent("IAPWindow", "NotGetPrice", Source);
            }

            // Reached on both branches, so the panels reappear and the rings stop once the await
            // finishes normally.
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
        /// exception is swallowed, which leaves this window open.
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
            // A restore counts only if the call succeeds and the user is then paid. Otherwise a
            // RestoreFailedWindow opens modally over this window, and this window stays open.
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
