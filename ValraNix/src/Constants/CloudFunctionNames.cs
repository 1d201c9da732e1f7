/*
 * Holds string constants that callers use as function names, so each name is spelled once.
 */
namespace ValraNix.Constants
{
    public static class CloudFunctionNames
    {
        /// <summary>
        /// Const values are compiled into referencing assemblies, so changing one means rebuilding
        /// those callers.
        /// </summary>
        public const string INITIALIZE_USER = "InitializeUser";
        public const string PURCHASE_PRODUCT = "PurchaseProduct";
        public const string GOAT_BATCH_FETCH = "GoatBatchFetch";
        public const string GOAT_BATCH_STORE = "GoatBatchStore";
        public const string GOAT_BATCH_SYNC = "GoatBatchSync";
        public const string GOAT_SEARCH_SCORE = "GoatSearchByScore";
        public const string GOAT_SEARCH_NAME = "GoatSearchByName";
    }

}
