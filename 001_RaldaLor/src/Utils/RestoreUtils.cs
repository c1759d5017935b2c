/*
 * Plain property classes for responses: each has a success flag, plus either a token or a
 * ProductData that wraps a list of LicenseInfo items.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using Windows.ApplicationModel.Store;
using Windows.Web.Http;

namespace RaldaLor.Utils
{
    public class RestoreGetCollectionTokenResponse
    {
        public bool success { set; get; }
        public string token { set; get; }
    }

    public class ProductData
    {
        public List<LicenseInfo> items { set; get; }
    }

    public class RestoreQueryProductsResponse
    {
        public bool success { set; get; }
        public ProductData data { set; get; }
    }
}
