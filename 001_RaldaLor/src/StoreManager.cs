/*
 * Wraps the Windows Store context in one shared instance that lists add-on products, buys one, and
 * turns active add-on licenses into a paid-until timestamp held by ConfigManager. A purchase sets
 * an IAP flag and then reads the app license. When an active listed add-on has a positive expiry,
 * the latest expiry is stored and the flag is cleared. IsPaidUser asks ConfigManager whether paid
 * status has expired, and refreshes from the license only while the flag is set. RestorePurchase
 * takes a separate route: it gets a token, resolves a customer collection ID, queries products
 * through RestorePurchaseUtils and stores the latest active expiry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using Windows.Services.Store;
using RaldaLor.Utils;
using Newtonsoft.Json;



namespace RaldaLor
{
    class StoreManager
    {
        /// <summary>
        /// With a private constructor, callers outside the class can only use this instance and its
        /// cached product list.
        /// </summary>
        public static StoreManager Instance { get; } = new StoreManager();

        public static string YearlyProductID = "9NZPTD4HZXKS";
        public static string LifetimeProductId = "9NGGGFK1QNKH";

		public static string YearlyPriceDefault = "";
        public static string LifetimePriceDefault = "";

        private readonly StoreContext context;
        /// <summary>
        /// Add-on store IDs this class accepts; products and licenses outside this set are dropped
        /// when filtering.
        /// </summary>
        private readonly string[] storeIds = new string[] {
               "9NGGGFK1QNKH", "9NZPTD4HZXKS", "9ND95CJ46CZ8", "9PL71G769QRX"};
        /// <summary>
        /// Cache filled by the first successful GetProductsAsync call and returned as-is
        /// afterwards.
        /// </summary>
        List<StoreProduct> savedIAPProducts = new List<StoreProduct>();
        private StoreManager()
        {
            context = StoreContext.GetDefault();
        }


        public async Task<List<StoreProduct>> GetProductsAsync()
        {
            // Once the cache holds any product, the Store is not queried again.
            if (savedIAPProducts != null && savedIAPProducts.Count > 0)
                return savedIAPProducts;

            // For durable products
            List<String> filterList = new List<string>(new string[] { "Durable" });

            StoreProductQueryResult queryResult = await context.GetAssociatedStoreProductsAsync(filterList);

            // On a query error the still-empty cache is returned, so a later call queries again.
            if (queryResult.ExtendedError != null)
                return savedIAPProducts;

            foreach (KeyValuePair<string, StoreProduct> kv in queryResult.Products)
            {
                StoreProduct product = kv.Value;
                if (storeIds.Contains(product.StoreId))
                {
                    savedIAPProducts.Add(product);
                }
            }

            return savedIAPProducts;
        }


        public async Task<bool> PurchaseProduct(string storeID)
        {
            // The context is bound to the process main window so the purchase dialog has an owner
            // in a desktop app.
            nint mw_handle = Process.GetCurrentProcess().MainWindowHandle;
            WinRT.Interop.InitializeWithWindow.Initialize(context, mw_handle);
			StorePurchaseResult result = await context.RequestPurchaseAsync(storeID).AsTask().ConfigureAwait(false);
           
            bool res = false;
            if (result.ExtendedError == null)
            {
                try
                {
                    // Analytics failures are swallowed so they cannot change the purchase result.
                    GAManager.SendEvent("PurchaseProduct", result.Status.ToString(), storeID, 1L, true);
                }
                catch { }

                // Only Succeeded and AlreadyPurchased count as owned; every other status, and any
                // extended error, leaves res false.
                switch (result.Status)
                {
                    case StorePurchaseStatus.AlreadyPurchased:
                        res = true;
                        break;
                    case StorePurchaseStatus.NotPurchased:
                        break;
                    case StorePurchaseStatus.NetworkError:
                        break;
                    case StorePurchaseStatus.ServerError:
                        break;
                    case StorePurchaseStatus.Succeeded:
                        res = true;
                        break;
                }
            }

            if (res)
            {
                // The flag is set first so IsPaidUser treats the user as paid even if the license
                // read below records no expiry.
                ConfigManager.SetIAPFlag(1);
                UpdateLicenseInfo();
            }

            return res;
        }

        /// <summary>
        /// Get all IAP licenses
        /// </summary>
        /// <returns>All active add-on licenses</returns>
        public async Task<List<StoreLicense>> IAPGetAppLicense()
        {
            // Collects every active add-on license, without filtering by storeIds.
            List<StoreLicense> lostReasonLicenses = new List<StoreLicense>();

            StoreAppLicense appLicense = await context.GetAppLicenseAsync();
            if (appLicense == null)
                return lostReasonLicenses;

            // Check if paid
            foreach (KeyValuePair<string, StoreLicense> addOnLicense in appLicense.AddOnLicenses)
            {
                StoreLicense license = addOnLicense.Value;
                if (license.IsActive)
                {
                    lostReasonLicenses.Add(license);
                }
            }

            return lostReasonLicenses;
        }


        public void UpdateLicenseInfo()
        {
			try
			{
				// Blocks on the async call; an AggregateException from it is caught below and
				// leaves stored state unchanged.
				var getLicenseTask = context.GetAppLicenseAsync().AsTask();
				getLicenseTask.Wait();
				var appLicense = getLicenseTask.Result;
				if (appLicense == null)
					return;

				// Add them to a list, easy to process with a LINQ query
				var licenses = new List<StoreLicense>();

				// Check if paid
				foreach (KeyValuePair<string, StoreLicense> addOnLicense in appLicense.AddOnLicenses)
				{
					StoreLicense license = addOnLicense.Value;
					if (license.IsActive)
					{
						string addonId = license.SkuStoreId; // store id
						// Matches when the SKU store ID contains any listed ID as a substring, so
						// a SKU ID that extends a product ID also counts.
						if (storeIds.Any((s) => addonId.Contains(s)))
							licenses.Add(license);
					}
				}

				if (licenses.Count > 0)
				{
					long max = 0;
					foreach (var license in licenses)
					{
						if (license.IsActive)
						{
							// Expiry is kept as whole seconds since 2000-01-01 UTC, and the
							// largest value across licenses wins; for example, an expiry of
							// 2000-01-02 00:00 UTC becomes 86400.
							DateTime baseUTC = new DateTime(2000, 01, 01, 0, 0, 0, DateTimeKind.Utc);

							long timestamp = (long)(license.ExpirationDate.UtcDateTime - baseUTC).TotalSeconds;
							if (timestamp > max)
								max = timestamp;
						}
					}   //  foreach					
					// The flag is cleared only when a positive expiry was recorded; otherwise it
					// stays set.
					if (max > 0)
					{
						ConfigManager.SetPaidExpireTimestamp(max);
						ConfigManager.SetIAPFlag(0);
					}
				}
			}
			catch (AggregateException)
			{
			}
        }

		/// <summary>
		/// Order of checks: an unexpired stored status first; then, if a purchase flag is pending,
		/// a license refresh and a second check; finally a flag that is still set counts as paid on
		/// its own.
		/// </summary>
		public bool IsPaidUser()
		{			
			if (!ConfigManager.IsPaidExpired())	// Verify if expired?
				return true;
			else if (ConfigManager.GetIAPFlag() != 0)	// Update when a purchase is pending
			{
				UpdateLicenseInfo();
				if (!ConfigManager.IsPaidExpired())
					return true;
			}
				
			if (ConfigManager.GetIAPFlag() != 0)
				return true;
			
			return false;
        }

        /// <summary>
        /// Uses the same timestamp scheme as UpdateLicenseInfo, but on restored records: the status
        /// must be "Active" in any case and the product ID must match storeIds exactly. Returns
        /// true only when a positive expiry was stored, and leaves the IAP flag untouched.
        /// </summary>
        bool UpdateRestoredLicenseInfo(List<LicenseInfo> restoredLicenses)
        {
            if (restoredLicenses == null || restoredLicenses.Count <= 0)
                return false;

            long max = 0;
            foreach (var license in restoredLicenses)
            {
                if (license.status.Equals("Active", StringComparison.CurrentCultureIgnoreCase) && storeIds.Contains(license.productId))
                {
                    DateTime baseUTC = new DateTime(2000, 01, 01, 0, 0, 0, DateTimeKind.Utc);

                    long timestamp = (long)(license.endDate.UtcDateTime - baseUTC).TotalSeconds;
                    if (timestamp > max)
                        max = timestamp;
                }
            }

            if (max > 0)
            {
                ConfigManager.SetPaidExpireTimestamp(max);
                return true;
            }

            return false;
        }

		public async Task<bool> RestorePurchase()
		{
			try
			{
				// An empty or unsuccessful response at any step ends the restore with false, and
				// any exception also yields false.
				string tokenResult = await RestorePurchaseUtils.GetCollectionToken();
				if (string.IsNullOrEmpty(tokenResult))
					return false;

				var tokenResp = JsonConvert.DeserializeObject<RestoreGetCollectionTokenResponse>(tokenResult);
				if (tokenResp == null || !tokenResp.success)
					return false;

				nint mw_handle = Process.GetCurrentProcess().MainWindowHandle;
				WinRT.Interop.InitializeWithWindow.Initialize(context, mw_handle);

				// The token from the first call is exchanged for a collection ID, which is then
				// passed to QueryProducts.
				string collId = await context.GetCustomerCollectionsIdAsync(tokenResp.token, "123");
				if (string.IsNullOrEmpty(collId))
					return false;

				string jsonResult = await RestorePurchaseUtils.QueryProducts(collId, "123");
				if (string.IsNullOrEmpty(jsonResult))
					return false;

				var resp = JsonConvert.DeserializeObject<RestoreQueryProductsResponse>(jsonResult);
				if (resp == null || !resp.success || resp.data == null || resp.data.items == null)
					return false;

				return UpdateRestoredLicenseInfo(resp.data.items);
			}
			catch
			{
			}

			return false;
		}

        public void UpdateDefaultIAPPrice()
        {
            // Only a home region whose three-letter code is USA resets both default price strings;
            // otherwise they keep their current values.
            RegionInfo homeRegion = CultureInfoUtils.GetHomeLocation();
            if (homeRegion != null && homeRegion.ThreeLetterISORegionName.Equals("USA", StringComparison.OrdinalIgnoreCase))
            {
                LifetimePriceDefault = "";
                YearlyPriceDefault = "";
            }
        }
    }
}
