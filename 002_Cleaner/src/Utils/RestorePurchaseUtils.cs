// Plain stand-in for the restore-purchase server, which is not part of this project. It holds no
// address and sends nothing: every answer is empty, so StoreManager.RestorePurchase restores nothing.
using System.Threading.Tasks;

namespace Cleaner.Utils
{
    public static class RestorePurchaseUtils
    {
        /// <summary>
        /// The server's collection-token answer (JSON of RestoreGetCollectionTokenResponse); always
        /// empty here.
        /// </summary>
        public static Task<string> GetCollectionToken()
        {
            return Task.FromResult(string.Empty);
        }

        /// <summary>
        /// The server's product answer (JSON of RestoreQueryProductsResponse); always empty here.
        /// </summary>
        public static Task<string> QueryProducts(string customerCollectionsId, string hardwareId)
        {
            return Task.FromResult(string.Empty);
        }
    }
}
