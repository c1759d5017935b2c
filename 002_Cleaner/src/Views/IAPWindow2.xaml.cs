/*
 * Shows a yearly and a lifetime store offer, buys either one, and restores earlier purchases. The
 * constructor fills the price text from StoreManager's default strings. On Loaded, UpdateAPPrices
 * swaps the panels for progress rings, asks StoreManager for products, and overwrites the defaults
 * with the live prices. Each buy button calls PurchaseProduct with its product id, and the restore
 * link calls RestorePurchase. On success the window closes itself and hands over to
 * IAPUtils.ShowPaidWindows. Analytics events and log lines are tagged with Source, so callers can
 * pass a label naming where the window was opened from.
 */
using GoogleAnalyticsTracker.Simple;
using System;
using System.Collections.Generic;
using System.Windows;
using Cleaner.Controls;
using Cleaner.Utils;
using Cleaner.ViewModel;
using Windows.Services.Store;
using Windows.System;
using System.Windows.Documents;

namespace Cleaner.Views
{
    /// <summary>
    /// IAPWindow2.xaml 的交互逻辑
    /// </summary>
    public partial class IAPWindow2 : Window
    {
        /// <summary>
        /// The constructor replaces these only with non-empty arguments, so omitted or empty values
        /// stay "default".
        /// </summary>
        string Source = "default";
        string Ext = "default";
        public IAPWindow2(string source = "", string ext = "")
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(source))
                Source = source;

            if (!string.IsNullOrEmpty(ext))
                Ext = ext;

            // Text is cleared before inlines are added, so the price and its smaller " /
            // year-label" run make up the whole text.
            IAPYearPriceTb.Text = string.Empty;
            if (!string.IsNullOrEmpty(StoreManager.YearlyPriceDefault))
            {
                IAPYearPriceTb.Inlines.Add(StoreManager.YearlyPriceDefault);
                IAPYearPriceTb.Inlines.Add(new System.Windows.Documents.Run(" / " + Properties.Resources.WinUpgradeYearBtnContent) { FontSize = 12 });
            }

            IAPLifePriceTb.Text = string.Empty;
            // If there is no default lifetime price, the box stays empty until UpdateAPPrices
            // fills it.
            if (!string.IsNullOrEmpty(StoreManager.LifetimePriceDefault))
            {
                IAPLifePriceTb.Text = StoreManager.LifetimePriceDefault;
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateAPPrices();
        }


        private async void UpdateAPPrices()
        {
            // The price panels stay hidden behind active progress rings while the store query
            // runs; the steps at the end undo this whatever the query returned.
            IAPLifePriceSP.Visibility = Visibility.Collapsed;
            IAPLifePricePr.Visibility = Visibility.Visible;
            IAPLifePricePr.IsActive = true;

            IAPYearPriceSP.Visibility = Visibility.Collapsed;
            IAPYearPricePr.Visibility = Visibility.Visible;
            IAPYearPricePr.IsActive = true;

            List<StoreProduct> Products = await StoreManager.Instance.GetProductsAsync();

            // The null-conditional makes a null list and an empty list both fail this test, so
            // either case sends NotGetPrice and keeps the default prices.
            if (Products?.Count > 0)
            {
                foreach (var p in Products)
                {
                    // For a price with currency code USD, the symbol text becomes "USD ".
                    string symbol = p.Price.CurrencyCode + " ";

                    // Products are matched to the two slots by StoreId, and any product with
                    // another id is ignored.
                    if (p.StoreId.Equals(StoreManager.YearlyProductID))
                    {
                        string formatprice = p.Price.FormattedPrice;
                        IAPYearPriceSymbol.Text = symbol;

                        // Setting Text to empty also clears the inlines added in the constructor,
                        // so the default price is replaced rather than duplicated.
                        IAPYearPriceTb.Text = string.Empty;
                        IAPYearPriceTb.Inlines.Add(formatprice);
                        IAPYearPriceTb.Inlines.Add(new System.Windows.Documents.Run(" / " + Properties.Resources.WinUpgradeYearBtnContent) { FontSize = 12 });
                    }

                    if (p.StoreId.Equals(StoreManager.LifetimeProductId))
                    {
                        IAPLifePriceSymbol.Text = symbol;
                        IAPLifePriceTb.Text = p.Price.FormattedPrice;
                    }
                }
            }
            else
            {
                GAManager.SendEvent("IAPWindow", "NotGetPrice", Source, 1, true);
            }


            // This runs after both branches, so the panels come back even when no price was
            // fetched.
            IAPLifePriceSP.Visibility = Visibility.Visible;
            IAPLifePricePr.Visibility = Visibility.Collapsed;
            IAPLifePricePr.IsActive = false;

            IAPYearPriceSP.Visibility = Visibility.Visible;
            IAPYearPricePr.Visibility = Visibility.Collapsed;
            IAPYearPricePr.IsActive = false;

        }

        private async void IAPYearBtn_Click(object sender, RoutedEventArgs e)
        {

            // If any exception is thrown, the empty catch ends the handler quietly and the window
            // stays open.
            try
            {
                GAManager.SendEvent("IAPWindow", "YearIAPBtn", Source, 1, true);

                Log.writelog("IAP Year Btn Click:" + Source + "," + StoreManager.YearlyProductID);

                GAManager.SendEvent("StoreManager", "PurchaseProductBegin", "YearBtn", 1, true);

                // If the result is false, the window stays open and the user can try again.
                bool succ = await StoreManager.Instance.PurchaseProduct(StoreManager.YearlyProductID);

                GAManager.SendEvent("StoreManager", "PurchaseProductEnd", "YearBtn", 1, true);

                if (succ)
                {
                    GAManager.SendEvent("IAPWindow", "YearIAPSucc", Source, 1, true);
                    Log.writelog("IAP Year Succeed:" + Source + "," + StoreManager.YearlyProductID);
                    // The window closes before the paid windows are shown.
                    this.Close();
                    IAPUtils.ShowPaidWindows();
                }
            }
            catch { }
        }

        private async void IAPLifeBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GAManager.SendEvent("IAPWindow", "LifeIAPBtn", Source, 1,true);
                Log.writelog("IAP Life Btn Click:" + Source + "," + StoreManager.LifetimeProductId);

                GAManager.SendEvent("StoreManager", "PurchaseProductBegin", "LiftBtn", 1, true);

                // The flow matches the yearly button, but uses the lifetime product id.
                bool succ = await StoreManager.Instance.PurchaseProduct(StoreManager.LifetimeProductId);

                GAManager.SendEvent("StoreManager", "PurchaseProductEnd", "LifeBtn", 1, true);

                if (succ)
                {
                    GAManager.SendEvent("IAPWindow", "LifeIAPSucc", Source, 1, true);
                    Log.writelog("IAP Year Succeed:" + Source + "," + StoreManager.LifetimeProductId);
                    this.Close();
                    IAPUtils.ShowPaidWindows();
                }
            }
            catch { }
        }


        private async void restoreLnk_Click(object sender, RoutedEventArgs e)
        {
            GAManager.SendEvent("IAPWindow", "RestoreBtn", Source, 1, true);
            // Hidden, unlike Collapsed, keeps the link's layout space, so the ring takes its place
            // without shifting the layout.
            tbLnk.Visibility = Visibility.Hidden;

            ProcessingRing.Visibility = Visibility.Visible;
            ProcessingRing.IsActive = true;

            bool succ = await StoreManager.Instance.RestorePurchase();

            tbLnk.Visibility = Visibility.Visible;
            ProcessingRing.Visibility = Visibility.Hidden;
            ProcessingRing.IsActive = false;

            // Both the restore call and the paid-user check must pass; otherwise this window stays
            // open under a modal RestoreFailedWindow centred on it.
            if (succ && StoreManager.Instance.IsPaidUser())
            {
                GAManager.SendEvent("IAPWindow", "RestoreSucc", Source, 1, true);
                this.Close();
                IAPUtils.ShowPaidWindows();
                return;
            }

            new RestoreFailedWindow()
            {
                Owner = this,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            }.ShowDialog() ;
            
        }
    }
}
