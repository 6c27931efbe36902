/*
 * Relative paths joined to the ApiClient base address. None starts with a slash, so the path
 * inside the base address is kept.
 */
namespace Get.Plugin.SmartScanner.Core
{
    public class ApiEndpoints
    {
        #region API_ENDPOINTS_BACKEND

        public const string MenuUpdateEndpoint = "writeoffmillis/iikomenuimport/";
        public const string CloseOrderEndpoint = "writeoffmillis/iikoreceiptimport/";
        public const string SendLastChequeEndpoint = "writeoffmillis/iikofdnimport/";

        #endregion
    }
}
