/*
 * Wraps the Windows Store context for in-app purchases: it lists add-on products, runs purchases,
 * restores purchases through a collection token, and turns active licenses into a paid-until
 * timestamp held by ConfigManager. A successful purchase sets the IAP flag to 1 and refreshes
 * license info at once. The refresh records the latest expiry of matching active licenses as
 * seconds since a fixed UTC epoch and clears the flag to 0. IsPaidUser reads those stored values
 * and asks the Store again only while the flag is still set. All calls share the one context
 * created by the private constructor and reached through Instance.
 */
namespace Cleaner.Utils;

using Cleaner.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using Windows.Services.Store;

internal class StoreManager
{
    public static string YearlyProductID = "9NZPTD4HZXKS";

    public static string LifetimeProductId = "9NGGGFK1QNKH";

    private readonly StoreContext context;

    public static string YearlyPriceDefault = "";

    public static string LifetimePriceDefault = "";

    /// <summary>
    /// Add-on IDs this class recognises; it holds both YearlyProductID and LifetimeProductId plus
    /// two more, and product, license and restore results whose ID is not listed here are dropped.
    /// </summary>
    private readonly string[] storeIds = new string[4] { "9NGGGFK1QNKH", "9NZPTD4HZXKS", "9ND95CJ46CZ8", "9PL71G769QRX" };

    /// <summary>
    /// Cache filled by GetProductsAsync; an empty list means not yet loaded or the last query
    /// failed, so the next call queries again.
    /// </summary>
    private List<StoreProduct> savedIAPProducts = new List<StoreProduct>();

    /// <summary>
    /// Single shared instance; the private constructor means every caller uses the same
    /// StoreContext.
    /// </summary>
    public static StoreManager Instance { get; } = new StoreManager();


    private StoreManager()
    {
        context = StoreContext.GetDefault();
    }

    /// <summary>
    /// Returns the cache if it has entries, otherwise queries the durable add-ons associated with
    /// the app and appends those whose StoreId exactly equals an entry in storeIds. Callers get the
    /// cache list itself, not a copy.
    /// </summary>
    public async Task<List<StoreProduct>> GetProductsAsync()
    {
        if (savedIAPProducts != null && savedIAPProducts.Count > 0)
        {
            return savedIAPProducts;
        }
        StoreProductQueryResult storeProductQueryResult = await context.GetAssociatedStoreProductsAsync(new List<string>(new string[1] { "Durable" }));
        // On a query error the still-empty cache is returned and left empty, so a later call
        // retries.
        if (storeProductQueryResult.ExtendedError != null)
        {
            return savedIAPProducts;
        }
        foreach (KeyValuePair<string, StoreProduct> product in storeProductQueryResult.Products)
        {
            StoreProduct value = product.Value;
            if (Array.Exists(storeIds, (string s) => s == value.StoreId))
            {
                savedIAPProducts.Add(value);
            }
        }
        return savedIAPProducts;
    }

    public async Task<bool> PurchaseProduct(string storeID)
    {
        // A desktop process must bind the Store context to a window before purchase UI can appear;
        // the current process's main window handle is used.
        IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
        WinRT.Interop.InitializeWithWindow.Initialize(context, handle);
        // ConfigureAwait(false) means the rest of this method, including the blocking
        // UpdateLicenseInfo call, does not resume on the caller's captured context.
        StorePurchaseResult purchaseResult = await context.RequestPurchaseAsync(storeID).AsTask().ConfigureAwait(continueOnCapturedContext: false);
        bool paid = false;
        if (purchaseResult.ExtendedError == null)
        {
            try
            {
                // Wrapped so a failure while sending the event cannot stop the purchase status
                // from being evaluated.
                GAManager2.SendEvent("PurchaseProduct", purchaseResult.Status.ToString(), storeID, 1L, continuous: true);
            }
            catch
            {
            }
            switch (purchaseResult.Status)
            {
                // AlreadyPurchased counts as paid as well; every other status, and any
                // ExtendedError, leaves paid false.
                case StorePurchaseStatus.Succeeded:
                case StorePurchaseStatus.AlreadyPurchased:
                    paid = true;
                    break;
            }
        }
        if (paid)
        {
            // Flag 1 marks a purchase whose license expiry is not yet recorded; UpdateLicenseInfo
            // resets it once an expiry is stored.
            ConfigManager.SetIAPFlag(1u);
            UpdateLicenseInfo();
        }
        return paid;
    }

    /// <summary>
    /// Unlike UpdateLicenseInfo, this returns every active add-on license without checking
    /// storeIds; a null app license gives an empty list.
    /// </summary>
    public async Task<List<StoreLicense>> IAPGetAppLicense()
    {
        List<StoreLicense> licenses = new List<StoreLicense>();
        StoreAppLicense appLicense = await context.GetAppLicenseAsync();
        if (appLicense == null)
        {
            return licenses;
        }
        foreach (KeyValuePair<string, StoreLicense> addOnLicense in appLicense.AddOnLicenses)
        {
            StoreLicense license = addOnLicense.Value;
            if (license.IsActive)
            {
                licenses.Add(license);
            }
        }
        return licenses;
    }

    /// <summary>
    /// Blocks on the license query and keeps active add-on licenses whose SkuStoreId contains any
    /// storeIds entry. Because this is a substring test, a SKU ID that embeds a product ID also
    /// matches. It then stores the latest expiry among them. The flag is cleared only when that
    /// expiry is positive; otherwise the stored state is left as it was.
    /// </summary>
    public void UpdateLicenseInfo()
    {
        try
        {
            Task<StoreAppLicense> task = context.GetAppLicenseAsync().AsTask();
            task.Wait();
            StoreAppLicense appLicense = task.Result;
            if (appLicense == null)
            {
                return;
            }
            List<StoreLicense> licenses = new List<StoreLicense>();
            foreach (KeyValuePair<string, StoreLicense> addOnLicense in appLicense.AddOnLicenses)
            {
                StoreLicense license = addOnLicense.Value;
                if (license.IsActive && Array.Exists(storeIds, delegate (string s)
                {
                    return license.SkuStoreId.Contains(s);
                }))
                {
                    licenses.Add(license);
                }
            }
            if (licenses.Count > 0)
            {
                long maxDate = 0L;
                foreach (StoreLicense lincense in licenses)
                {
                    if (lincense.IsActive)
                    {
                        DateTimeOffset expirationDate = lincense.ExpirationDate;
                        // Example: an expiry exactly one day after the epoch gives 86400. Expiries
                        // at or before the epoch give zero or less and are never recorded, since
                        // maxDate starts at 0.
                        long time = (long)(expirationDate.UtcDateTime - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                        if (time > maxDate)
                        {
                            maxDate = time;
                        }
                    }
                }
                if (maxDate > 0)
                {
                    ConfigManager.SetPaidExpireTimestamp(maxDate);
                    ConfigManager.SetIAPFlag(0u);
                }
            }
        }
        catch (AggregateException)
        {
        }
    }

    /// <summary>
    /// An unexpired stored timestamp wins first. Otherwise, while the flag is set, one Store
    /// refresh is tried and the timestamp is checked again. If the flag is still set after that,
    /// meaning no matching license was recorded, the user is still treated as paid.
    /// </summary>
    public bool IsPaidUser()
    {
        if (!ConfigManager.IsPaidExpired())
        {
            return true;
        }
        if (ConfigManager.GetIAPFlag() != 0)
        {
            UpdateLicenseInfo();
            if (!ConfigManager.IsPaidExpired())
            {
                return true;
            }
        }
        if (ConfigManager.GetIAPFlag() != 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Applies the same expiry rule as UpdateLicenseInfo to the restore service's records: status
    /// "Active" is compared case-insensitively under the current culture, and productId must
    /// exactly match a storeIds entry. Returns true only when a positive expiry was stored; the IAP
    /// flag is not touched.
    /// </summary>
    private bool UpdateRestoredLicenseInfo(List<LicenseInfo> restoredLicenses)
    {
        if (restoredLicenses != null && restoredLicenses.Count > 0)
        {
            long maxDate = 0L;
            foreach (LicenseInfo license in restoredLicenses)
            {
                if (license.status.Equals("Active", StringComparison.CurrentCultureIgnoreCase) && Array.Exists(storeIds, (string s) => s == license.productId))
                {
                    long time = (long)(license.endDate.UtcDateTime - new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
                    if (time > maxDate)
                    {
                        maxDate = time;
                    }
                }
            }
            if (maxDate > 0)
            {
                ConfigManager.SetPaidExpireTimestamp(maxDate);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Fetches a collection token from RestorePurchaseUtils and exchanges it through the Store for
    /// a customer collections ID. It then asks RestorePurchaseUtils for the products owned under
    /// that ID and records their expiry. Any empty response, unsuccessful JSON reply or exception
    /// ends in false.
    /// </summary>
    public async Task<bool> RestorePurchase()
    {
        try
        {
            string receipe = await RestorePurchaseUtils.GetCollectionToken();
            if (string.IsNullOrEmpty(receipe))
            {
                return false;
            }
            RestoreGetCollectionTokenResponse response = Newtonsoft.Json.JsonConvert.DeserializeObject<RestoreGetCollectionTokenResponse>(receipe);
            if (response == null || !response.success)
            {
                return false;
            }
            IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
            WinRT.Interop.InitializeWithWindow.Initialize(context, handle);
            string token = response.token;
            // This hardwareId value is passed both to the Store call and to QueryProducts.
            string hardwareId = "123";
            string customerCollectionsId = await context.GetCustomerCollectionsIdAsync(token, hardwareId);
            if (string.IsNullOrEmpty(customerCollectionsId))
            {
                return false;
            }
            string productJson = await RestorePurchaseUtils.QueryProducts(customerCollectionsId, hardwareId);
            if (string.IsNullOrEmpty(productJson))
            {
                return false;
            }
            RestoreQueryProductsResponse productResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<RestoreQueryProductsResponse>(productJson);
            if (productResponse == null || !productResponse.success || productResponse.data == null || productResponse.data.items == null)
            {
                return false;
            }
            return UpdateRestoredLicenseInfo(productResponse.data.items);
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Both default price strings are reassigned only when the home region's three-letter code is
    /// USA; for other regions or a null region they keep their current values.
    /// </summary>
    public void UpdateDefaultIAPPrice()
    {
        RegionInfo regionInfo = CultureInfoUtils.GetHomeLocation();
        if (regionInfo != null && regionInfo.ThreeLetterISORegionName.Equals("USA", StringComparison.OrdinalIgnoreCase))
        {
            LifetimePriceDefault = "";
            YearlyPriceDefault = "";
        }
    }
}
