using System.Collections.Generic;
using System.Windows;

using System.Windows.Interop;

using Cleaner.Utils;
using System.Security.Principal;
using Newtonsoft.Json;
using Cleaner.Properties;

namespace Cleaner.Utils
{
    #region Restore 检索返回Token

    /// <summary>
    /// RestoreGetCollectionTokenResponse返回结果。
    /// </summary>
    public class RestoreGetCollectionTokenResponse
    {
        /// <summary>
        /// Lowercase names serialize unchanged, so they are the JSON field names.
        /// </summary>
        public bool success { get; set; }

        public string token { get; set; }

        /// <summary>
        /// Parameterless constructor used by Newtonsoft.Json when deserializing.
        /// </summary>
        public RestoreGetCollectionTokenResponse()
        {

        }
    }

    #endregion


    #region queryProduct

    /// <summary>
    /// One licence in the restore answer; the lowercase names are the JSON field names.
    /// </summary>
    public class LicenseInfo
    {
        public string productId { get; set; }

        /// <summary>
        /// "Active" for a licence in force.
        /// </summary>
        public string status { get; set; }

        public System.DateTimeOffset endDate { get; set; }
    }

    public class ProductData 
    {
        /// <summary>
        /// Left null when the response has no items field.
        /// </summary>
        public List<LicenseInfo> items { get; set; }
        public ProductData()
        {

        }
    }

    /// <summary>
    /// RestoreQueryProductsResponse返回结果。
    /// </summary>
    public class RestoreQueryProductsResponse
    {
        public bool success { get; set; }

        public ProductData data { get; set; }

        public RestoreQueryProductsResponse()
        {

        }
    }
    #endregion
}
