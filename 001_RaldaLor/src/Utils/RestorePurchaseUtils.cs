using System.Threading.Tasks;

namespace RaldaLor.Utils
{
    /// <summary>
    /// Plain stand-in for the purchase-restore server, which is not part of this build. It answers
    /// nothing, so StoreManager.RestorePurchase restores nothing and returns false.
    /// </summary>
    public static class RestorePurchaseUtils
    {
        public static Task<string> GetCollectionToken()
        {
            return Task.FromResult<string>(null);
        }

        public static Task<string> QueryProducts(string collectionsId, string userId)
        {
            return Task.FromResult<string>(null);
        }
    }
}
