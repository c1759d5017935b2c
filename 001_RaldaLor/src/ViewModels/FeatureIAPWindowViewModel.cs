/*
 * Backs a purchase window offering a yearly and a lifetime product. On construction it shows
 * default price strings, then replaces them with the store's formatted prices matched by product
 * ID. The two subscribe commands share one flow: record an event, clear IsNotPurchasing, await
 * StoreManager's purchase call, then either show the success message and set IsWinClose, or show
 * the failure message and restore IsNotPurchasing. The four details commands only record an event.
 * IAPSource has no default here and stays null until a caller assigns it. Each command object is
 * built on first read and then reused.
 */
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Windows.Services.Store;
using RaldaLor.Utils;

namespace RaldaLor.ViewModels
{
    public class FeatureIAPWindowViewModel : BindableBase
    {
        private string _yearlyPrice;
        private string _lifelyPrice;
        /// <summary>
        /// True while no purchase is in flight. A purchase sets it false, and only a failed
        /// purchase sets it back to true, so it stays false after a success.
        /// </summary>
        private bool _isNotPurchasing;

        private IAPSubFeature _IAPSubFeature;

        private AsyncRelayCommand _yearlySubscribeCmd;
        private AsyncRelayCommand _lifelySubscribeCmd;
        //Action
        private RelayCommand _imagePreviewDetailsCmd;
        private RelayCommand _safeExtractionDetailsCmd;
        private RelayCommand _passwordManagerDetailsCmd;
        private RelayCommand _removeAdsDetailsCmd;

        /// <summary>
        /// Backing field for IAPSource. It starts as null and is passed to every
        /// GAManager.SendEvent call except the one in RemoveAdsDetails.
        /// </summary>
        private string _Source;

        public FeatureIAPWindowViewModel()
        {
            // Defaults are assigned before the store query so both button texts exist even if
            // UpdateIAPPrices finds nothing.
            YearlyPrice = StoreManager.YearlyPriceDefault;
            LifelyPrice = StoreManager.LifetimePriceDefault;
            IsNotPurchasing = true;

            // Not awaited, so the constructor returns at once and the prices change later, when
            // the store answers.
            UpdateIAPPrices();
        }

        public bool IsNotPurchasing
        {
            get => _isNotPurchasing;
            set => SetProperty(ref _isNotPurchasing, value);
        }

        /// <summary>
        /// Private, with YearlyBtnContent as the public surface. Its setter must also raise
        /// YearlyBtnContent, because that property is computed and raises no notification of its
        /// own.
        /// </summary>
        private string YearlyPrice
        {
            get => _yearlyPrice;
            set
            {
                SetProperty(ref _yearlyPrice, value);
                OnPropertyChanged(nameof(YearlyBtnContent));
            }
        }

        private string LifelyPrice
        {
            get => _lifelyPrice;
            set
            {
                SetProperty(ref _lifelyPrice, value);
                OnPropertyChanged(nameof(LifelyBtnContent));
            }
        }

        /// <summary>
        /// Joins the price with the resource label; for example, a price "X" and a label "Y" give
        /// "X / Y".
        /// </summary>
        public string YearlyBtnContent => $"{YearlyPrice} / {Properties.Resources.YearlyBtnDesc}";

        public string LifelyBtnContent => $"{LifelyPrice} / {Properties.Resources.LifeTimeBtnDesc}";

        public IAPSubFeature IAPSubFeature
        {
            get => _IAPSubFeature;
            set => SetProperty(ref _IAPSubFeature, value);
        }

        public string IAPSource
        {
            get => _Source;
            set => SetProperty(ref _Source, value);
        }

        public AsyncRelayCommand YearlySubscribeCmd
        {
            // Created on first read and cached. The can-execute predicate always returns true, so
            // it never disables the command.
            get => _yearlySubscribeCmd ?? (_yearlySubscribeCmd = new AsyncRelayCommand(() => YearlySubscribe(), () => CanYearlySubscribe));
            set => _yearlySubscribeCmd = value;
        }

        private async Task YearlySubscribe()
        {
            // Send GA Event
            GAManager.SendEvent("IAPWindow2", "YearIAPBtn", IAPSource, 1, true);

            bool purchaseSucc = false;

            // Cleared before the await so that, for the whole purchase, anything observing it sees
            // a purchase in progress.
            IsNotPurchasing = false;

            // Any exception from the purchase call is swallowed and leaves purchaseSucc false, so
            // it takes the failure branch below.
            try
            {
                purchaseSucc = await StoreManager.Instance.PurchaseProduct(StoreManager.YearlyProductID)
                    .ConfigureAwait(false);
            }
            catch
            {

            }

            if (purchaseSucc)
            {
                GAManager.SendEvent("IAPWindow2", "YearIAPSucc", IAPSource, 1, true);

                MessageBox.Show(Properties.Resources.IAPSuccDesc, "", MessageBoxButton.OK, MessageBoxImage.Information);

                // IsNotPurchasing is left false here, and IsWinClose is the only success signal.
                IsWinClose = true;
            }
            else
            {
                GAManager.SendEvent("IAPWindow2", "YearIAPFail", IAPSource, 1, true);

                MessageBox.Show(Properties.Resources.IAPFailDesc, "", MessageBoxButton.OK, MessageBoxImage.Information);

                // Restored only on failure, so the purchase can be attempted again.
                IsNotPurchasing = true;
            }
        }

        private bool CanYearlySubscribe => true;

        public AsyncRelayCommand LifelySubscribeCmd
        {
            // Same lazy creation as YearlySubscribeCmd; its predicate also always returns true.
            get => _lifelySubscribeCmd ?? (_lifelySubscribeCmd = new AsyncRelayCommand(() => LifelySubscribe(), () => CanLifelySubscribe));
            set => _lifelySubscribeCmd = value;
        }

        /// <summary>
        /// Same sequence as YearlySubscribe, but with the lifetime product ID and Life-prefixed
        /// event names.
        /// </summary>
        private async Task LifelySubscribe()
        {
            // Send GA Event
            GAManager.SendEvent("IAPWindow2", "LifeIAPBtn", IAPSource, 1, true);

            bool purchaseSucc = false;

            IsNotPurchasing = false;

            try
            {
                purchaseSucc = await StoreManager.Instance.PurchaseProduct(StoreManager.LifetimeProductId)
                    .ConfigureAwait(false);
            }
            catch
            {

            }

            if (purchaseSucc)
            {
                GAManager.SendEvent("IAPWindow2", "LifeIAPSucc", IAPSource, 1, true);

                MessageBox.Show(Properties.Resources.IAPSuccDesc, "", MessageBoxButton.OK, MessageBoxImage.Information);

                IsWinClose = true;
            }
            else
            {
                GAManager.SendEvent("IAPWindow2", "LifeIAPFail", IAPSource, 1, true);

                MessageBox.Show(Properties.Resources.IAPFailDesc, "", MessageBoxButton.OK, MessageBoxImage.Information);

                IsNotPurchasing = true;
            }
        }

        private bool CanLifelySubscribe => true;

        public RelayCommand ImagePreviewDetailsCmd
        {
            // Built on first read. The command only records an event through ImagePreviewDetails.
            get => _imagePreviewDetailsCmd ?? (_imagePreviewDetailsCmd = new RelayCommand(() => ImagePreviewDetails(), () => CanImagePreviewDetails));
            set => _imagePreviewDetailsCmd = value;
        }

        private async void ImagePreviewDetails()
        {
            // Only records the event and takes no further action.
            GAManager.SendEvent("IAPWindow", "ImagePreviewDetails", IAPSource, 1, true);
        }

        private bool CanImagePreviewDetails => true;

        public RelayCommand SafeExtractionDetailsCmd
        {
            get => _safeExtractionDetailsCmd ?? (_safeExtractionDetailsCmd = new RelayCommand(() => SafeExtractionDetails(), () => CanSafeExtractionDetails));
            set => _safeExtractionDetailsCmd = value;
        }

        private async void SafeExtractionDetails()
        {
            GAManager.SendEvent("IAPWindow", "SafeExtractionDetails", IAPSource, 1, true);
        }

        private bool CanSafeExtractionDetails => true;

        public RelayCommand PasswordManagerDetailsCmd
        {
            get => _passwordManagerDetailsCmd ?? (_passwordManagerDetailsCmd = new RelayCommand(() => PasswordManagerDetails(), () => CanPasswordManagerDetails));
            set => _passwordManagerDetailsCmd = value;
        }

        private async void PasswordManagerDetails()
        {
            GAManager.SendEvent("IAPWindow", "PasswordManagerDetails", IAPSource, 1, true);
        }

        private bool CanPasswordManagerDetails => true;

        public RelayCommand RemoveAdsDetailsCmd
        {
            get => _removeAdsDetailsCmd ?? (_removeAdsDetailsCmd = new RelayCommand(() => RemoveAdsDetails(), () => CanRemoveAdsDetails));
            set => _removeAdsDetailsCmd = value;
        }

        private void RemoveAdsDetails()
        {
            // Unlike the other details commands, this one passes the literal "Click" in place of
            // IAPSource.
            GAManager.SendEvent("IAPWindow", "RemoveAdsDetails", "Click", 1, true);
        }

        private bool CanRemoveAdsDetails => true;

        private async void UpdateIAPPrices()
        {
            // A null or empty result skips the loop and keeps the default prices.
            List<StoreProduct> prods = await StoreManager.Instance.GetProductsAsync().ConfigureAwait(false);

            if (prods != null && prods.Count > 0)
            {
                foreach (StoreProduct prod in prods)
                {
                    // Both ID checks run for every product, and a later match overwrites an
                    // earlier one, so with duplicate IDs the last product's price is shown.
                    if (prod.StoreId.Equals(StoreManager.YearlyProductID))
                    {
                        YearlyPrice = prod.Price.FormattedPrice;
                    }

                    if (prod.StoreId.Equals(StoreManager.LifetimeProductId))
                    {
                        LifelyPrice = prod.Price.FormattedPrice;
                    }
                }
            }
        }

        private bool _isWinClose;
        public bool IsWinClose
        {
            get => _isWinClose;
            set
            {
                // Written directly rather than through SetProperty, so a change notification is
                // raised on every assignment, including a repeated true.
                _isWinClose = value;

                OnPropertyChanged(nameof(IsWinClose));

                if (IsWinClose)
                {
                    ResetWindowCloseState();
                }
            }
        }

        private void ResetWindowCloseState()
        {

        }

        private bool? _dialogResult = null;
        public bool? DialogResult
        {
            get => _dialogResult;
            set => SetProperty(ref _dialogResult, value);
        }
    }
}
