/*
 * Displays one `PromoteAd`. On load it fills the title, description, button text and image, and
 * sends a "Show" event. The button sends a "ClickBtn" event, opens the ad link in the default
 * browser for absolute http/https URLs, and reveals the remove-ads checkbox. Ticking that box
 * offers a purchase to unpaid users and then mirrors the paid status. Events are labelled "eos"
 * for `IMAGE` ads and "startup" otherwise.
 */
using RaldaLor.Controls;
using RaldaLor.Utils;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace RaldaLor
{
    /// <summary>
    /// Interaction logic for EOSWindow.xaml
    /// </summary>
    public partial class EOSWindow : Window
    {
        /// <summary>
        /// The field is static, so every `EOSWindow` shares it. Creating a new window changes the
        /// ad used by the handlers of any window still open.
        /// </summary>
        private static PromoteAd ad;
            public EOSWindow(PromoteAd promoteAd)
        {
            InitializeComponent();
            ad = promoteAd;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string field = "startup";
            if (ad.adType == AdType.IMAGE)
            {
                field = "eos";
            }
            GAManager.SendEvent("AdsCat", "ClickBtn." + field, ad.strTag);
            Uri link;
            // Only absolute http or https links are launched. Any other link still records the
            // click event but opens nothing.
            if (Uri.TryCreate(ad.strUrl, UriKind.Absolute, out link)
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(new ProcessStartInfo(link.AbsoluteUri) { UseShellExecute = true });
            }
            // The checkbox becomes visible only after a click, because `Window_Loaded` hides it
            // for both ad types.
            removeAdsCheckBox.Visibility = Visibility.Visible;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string field = "startup";
            if (ad.adType == AdType.IMAGE)
            {
                field = "eos";
                removeAdsCheckBox.Visibility = Visibility.Hidden;
            }
            else
            {
                removeAdsCheckBox.Visibility = Visibility.Hidden;
            }
            GAManager.SendEvent("AdsCat", "Show." + field, ad.strTag);
            uTitle.Text = ad.strTitle;
            uDesc.Text = ad.strDesc;
            uBtn.Content = ad.strBtn;
            var policy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.CacheIfAvailable);
            // `strImg` must be an absolute URI, or the `Uri` constructor throws.
            // `CacheIfAvailable` reuses a cached copy of the image when one exists.
            this.uImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(ad.strImg), policy);
            removeAdsCheckBox.IsChecked = StoreManager.Instance.IsPaidUser();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!StoreManager.Instance.IsPaidUser())
            {
                IAPUtils.ShowPurchaseWindows("AdWindowRemoveAd");
            }
            // After the purchase window, the box is reset to whatever `IsPaidUser` reports. An
            // unpaid user therefore sees it unchecked again.
            removeAdsCheckBox.IsChecked = StoreManager.Instance.IsPaidUser();
        }
    }
}
