/*
 * Drives a purchase window with a yearly and a lifetime product. Its button texts start from
 * StoreManager defaults and are replaced by store-formatted prices once an unawaited product query
 * completes. Both subscribe commands follow one sequence: record an event, clear IsNotPurchasing,
 * await the purchase, then either show the success message and raise IsWinClose, or show the
 * failure message and set IsNotPurchasing back to true. The image preview and password manager
 * details commands record an event and then open a user guide; the other two only record the
 * event. Every event is tagged with IAPSource, which starts as "MainWinIAPBtn".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using Windows.Services.Store;
using RaldaLor.Utils;
using GalaSoft.MvvmLight.Command;

namespace RaldaLor.ViewModels
{
    public class IAPWindowViewModel : BindableBase
    {
        private string _yearlyPrice;
        private string _lifelyPrice;
        /// <summary>
        /// False from the start of a purchase until it fails; after a success it is never reset to
        /// true.
        /// </summary>
        private bool _isNotPurchasing;

        private AsyncRelayCommand _yearlySubscribeCmd;
        private AsyncRelayCommand _lifelySubscribeCmd;
        //Action
        private RelayCommand _imagePreviewDetailsCmd;
        private RelayCommand _safeExtractionDetailsCmd;
        private RelayCommand _passwordManagerDetailsCmd;
        private RelayCommand _removeAdsDetailsCmd;

        /// <summary>
        /// Default tag for events when no caller assigns IAPSource; a caller can overwrite it
        /// through the property.
        /// </summary>
        private string _Source = "MainWinIAPBtn";
        public IAPWindowViewModel()
        {
            // Placeholder prices make the buttons readable before, or without, a store response.
            YearlyPrice = StoreManager.YearlyPriceDefault;
            LifelyPrice = StoreManager.LifetimePriceDefault;
            IsNotPurchasing = true;

            // Fire-and-forget; when it finishes, the price setters raise the notifications that
            // refresh the button texts.
            UpdateIAPPrices();
        }

        public bool IsNotPurchasing
        {
            get => _isNotPurchasing;
            set => SetProperty(ref _isNotPurchasing, value);
        }

        /// <summary>
        /// The setter raises YearlyBtnContent as well, because the button text is derived from this
        /// value and would otherwise not refresh.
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

        /// <summary>
        /// Same pattern as YearlyPrice, refreshing LifelyBtnContent.
        /// </summary>
        private string LifelyPrice
        {
            get => _lifelyPrice;
            set
            {
                SetProperty(ref _lifelyPrice, value);
                OnPropertyChanged(nameof(LifelyBtnContent));
            }
        }

        public string YearlyBtnContent => $"{YearlyPrice} / {Properties.Resources.YearlyBtnDesc}";

        /// <summary>
        /// With a price "P" and a label "L" this produces "P / L".
        /// </summary>
        public string LifelyBtnContent => $"{LifelyPrice} / {Properties.Resources.LifeTimeBtnDesc}";

        public string IAPSource
        {
            get => _Source;

            set => SetProperty(ref _Source, value);
        }

        public AsyncRelayCommand YearlySubscribeCmd
        {
            // Lazily created and reused afterwards. CanYearlySubscribe always returns true.
            get => _yearlySubscribeCmd ?? (_yearlySubscribeCmd = new AsyncRelayCommand(() => YearlySubscribe(), () => CanYearlySubscribe));
            set => _yearlySubscribeCmd = value;
        }

        private async Task YearlySubscribe()
        {
            // Send GA Event
            GAManager.SendEvent("IAPWindow", "YearIAPBtn", IAPSource, 1, true);

            bool purchaseSucc = false;

            // Set before awaiting so it reads false for the entire purchase.
            IsNotPurchasing = false;

            // Any exception thrown by the purchase is caught and ignored, leaving purchaseSucc
            // false and so treating the purchase as failed.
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
                GAManager.SendEvent("IAPWindow", "YearIAPSucc", IAPSource, 1, true);

                MessageBox.Show(Properties.Resources.IAPSuccDesc, "", MessageBoxButton.OK, MessageBoxImage.Information);

                // On success IsNotPurchasing stays false, and closing is signalled through
                // IsWinClose alone.
                IsWinClose = true;
            }
            else
            {
                GAManager.SendEvent("IAPWindow", "YearIAPFail", IAPSource, 1, true);

                MessageBox.Show(Properties.Resources.IAPFailDesc, "", MessageBoxButton.OK, MessageBoxImage.Information);

                // Re-enables purchasing only after a failure.
                IsNotPurchasing = true;
            }
        }

        private bool CanYearlySubscribe => true;

        public AsyncRelayCommand LifelySubscribeCmd
        {
            get => _lifelySubscribeCmd ?? (_lifelySubscribeCmd = new AsyncRelayCommand(() => LifelySubscribe(), () => CanLifelySubscribe));
            set => _lifelySubscribeCmd = value;
        }

        /// <summary>
        /// Mirrors YearlySubscribe, using the lifetime product ID and Life-prefixed event names.
        /// </summary>
        private async Task LifelySubscribe()
        {
            // Send GA Event
            GAManager.SendEvent("IAPWindow", "LifeIAPBtn", IAPSource, 1, true);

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
                GAManager.SendEvent("IAPWindow", "LifeIAPSucc", IAPSource, 1, true);

                MessageBox.Show(Properties.Resources.IAPSuccDesc, "", MessageBoxButton.OK, MessageBoxImage.Information);

                IsWinClose = true;
            }
            else
            {
                GAManager.SendEvent("IAPWindow", "LifeIAPFail", IAPSource, 1, true);

                MessageBox.Show(Properties.Resources.IAPFailDesc, "", MessageBoxButton.OK, MessageBoxImage.Information);

                IsNotPurchasing = true;
            }
        }

        private bool CanLifelySubscribe => true;

        public RelayCommand ImagePreviewDetailsCmd
        {
            get => _imagePreviewDetailsCmd ?? (_imagePreviewDetailsCmd = new RelayCommand(() => ImagePreviewDetails(), () => CanImagePreviewDetails));
            set => _imagePreviewDetailsCmd = value;
        }

        private void ImagePreviewDetails()
        {
            // The event is recorded first, then the preview-file user guide is opened with its own
            // link tag.
            GAManager.SendEvent("IAPWindow", "ImagePreviewDetails", IAPSource, 1, true);

            UserGuideUtils.ShowUserGuide(UserGuideType.PreviewFile, "IAPWindowImagePreviewLink");
        }

        private bool CanImagePreviewDetails => true;

        public RelayCommand SafeExtractionDetailsCmd
        {
            get => _safeExtractionDetailsCmd ?? (_safeExtractionDetailsCmd = new RelayCommand(() => SafeExtractionDetails(), () => CanSafeExtractionDetails));
            set => _safeExtractionDetailsCmd = value;
        }

        private async void SafeExtractionDetails()
        {
            // Only records the event, with no further action.
            GAManager.SendEvent("IAPWindow", "SafeExtractionDetails", IAPSource, 1, true);
        }

        private bool CanSafeExtractionDetails => true;

        public RelayCommand PasswordManagerDetailsCmd
        {
            get => _passwordManagerDetailsCmd ?? (_passwordManagerDetailsCmd = new RelayCommand(() => PasswordManagerDetails(), () => CanPasswordManagerDetails));
            set => _passwordManagerDetailsCmd = value;
        }

        private void PasswordManagerDetails()
        {
            GAManager.SendEvent("IAPWindow", "PasswordManagerDetails", IAPSource, 1, true);

            // Opens the password-management user guide after the event is recorded.
            UserGuideUtils.ShowUserGuide(UserGuideType.PasswordMgmt, "IAPWindowPasswordManagerLink");
        }

        private bool CanPasswordManagerDetails => true;

        public RelayCommand RemoveAdsDetailsCmd
        {
            get => _removeAdsDetailsCmd ?? (_removeAdsDetailsCmd = new RelayCommand(() => RemoveAdsDetails(), () => CanRemoveAdsDetails));
            set => _removeAdsDetailsCmd = value;
        }

        private async void RemoveAdsDetails()
        {
            // Records the event only; it is tagged with IAPSource like the other events here.
            GAManager.SendEvent("IAPWindow", "RemoveAdsDetails", IAPSource, 1, true);
        }

        private bool CanRemoveAdsDetails => true;

        private async void UpdateIAPPrices()
        {
            List<StoreProduct> prods = await StoreManager.Instance.GetProductsAsync().ConfigureAwait(false);

            // A null or empty product list leaves the defaults in place.
            if (prods != null && prods.Count > 0)
            {
                foreach (StoreProduct prod in prods)
                {
                    // Each product is checked against both IDs independently. If an ID occurs
                    // twice, the last matching product sets the price.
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
                // Bypasses SetProperty, so IsWinClose is announced on each assignment even when
                // the value does not change.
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
