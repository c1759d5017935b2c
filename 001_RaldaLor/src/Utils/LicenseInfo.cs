using System;

namespace RaldaLor.Utils
{
    /// <summary>
    /// One licence item of the purchase-restore service's reply (RestoreQueryProductsResponse).
    /// </summary>
    public class LicenseInfo
    {
        public string productId { set; get; }
        public string status { set; get; }
        public DateTimeOffset endDate { set; get; }
    }
}
