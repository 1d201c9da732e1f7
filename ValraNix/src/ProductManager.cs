using System;
using System.Collections.Generic;
using Parse;
using UnityEngine;

namespace ValraNix
{
    /// <summary>
    /// Manages fetching and storing of products
    /// </summary>
    public static class ProductManager
    {
        static ProductManager()
        {
            _products = new List<Product>();
        }
        
        /// <summary>
        /// List of available products
        /// </summary>
        private static List<Product> _products;
        
        /// <summary>
        /// Updated event for Products updated, uses MainUnityThread
        /// </summary>
        public static event Action ProductsUpdated
        {
            add { _productsUpdated += value; }
            remove { _productsUpdated -= value; }
        }
        
        /// <summary>
        /// Event for products updated, uses MainUnityThread
        /// </summary>
        private static event Action _productsUpdated;
        
        /// <summary>
        /// The current Products
        /// </summary>
        public static IEnumerable<Product> Products { get { return _products; } }
        
        /// <summary>
        /// Gets a product by its title
        /// </summary>
        /// <param name="title">Title of the product</param>
        /// <returns>The Product</returns>
        public static Product GetProductByTitle(string title)
        {
            // This returns the first match, or null when there is none or before any fetch.
            return _products.Find((Product product) => product.title == title);
        }
        
        /// <summary>
        /// Fetches all products from the server asynchronously
        /// </summary>
        /// <param name="successCallback">Called when the fetch is successful</param>
        /// <param name="failureCallback">Called when the fetch has failed</param>
        public static void FetchAllProducts(Action successCallback = null, Action failureCallback = null)
        {
            // Only products for the game set at initialization are returned.
            ParseQuery<Product> query = new ParseQuery<Product>().WhereEqualTo("GameId", ValraNixManager.CurrentGameId);
            
            ValraNixManager.PerformFindAsync(query, (IEnumerable<Product> products) =>
            {
                FetchAllProductsSuccess(products, successCallback);
            }, failureCallback);
        }
        
        /// <summary>
        /// Called when the products were successfully fetched
        /// </summary>
        /// <param name="products">Products fetched</param>
        /// <param name="successCallback">Callback for success</param>
        private static void FetchAllProductsSuccess(IEnumerable<Product> products, Action successCallback)
        {
            UpdateProducts(products);
            successCallback.InvokeInMainUnityThread();
        }
        
        /// <summary>
        /// Updates the local store for available Products
        /// </summary>
        /// <param name="products">New Products</param>
        private static void UpdateProducts(IEnumerable<Product> products)
        {
            // The list is updated in place, so any enumeration of Products that is still running
            // sees the change.
            _products.UpdateParseObjectList(products);
            _productsUpdated.InvokeInMainUnityThread();
        }
        
        /// <summary>
        /// Purchases a product through the cloud function
        /// </summary>
        /// <param name="productToPurchase">Product to purchase</param>
        /// <param name="successCallback">Called with the server response when the purchase succeeded</param>
        /// <param name="failureCallback">Called with the error message when the purchase failed</param>
        public static void PurchaseProduct(Product productToPurchase, Action<Dictionary<string, object>> successCallback = null, Action<string> failureCallback = null)
        {
            // Only the object id is sent. A product with no ObjectId, or a null product, fails
            // here before any call is made.
            Dictionary<string, object> args = new Dictionary<string, object>() { {"product", productToPurchase.ObjectId} };
            // The server-side function does the purchase; its reply dictionary is passed through
            // to successCallback unchanged.
            ValraNixManager.CallCloudFunction("PurchaseProduct", args, successCallback, failureCallback);
        }
    }
}
