// Stand-in for the Prime31 in-app billing plug-in (IAP), a billing service: product data answers every id asked for,
// with no price (no store gave one); every purchase answers unpaid through its callback, unless a test has called
// IAP.SucceedNextPurchaseForTest().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using StubEngine;
using UnityEngine;

public class IAPProduct
{
    public string productId = "";
    public string price = "";
    public string currencyCode = "";
}

public static class IAP
{
    static int succeedNext;

    /// <summary>Test hook: the next purchase (one per call) is paid and answers success.</summary>
    public static void SucceedNextPurchaseForTest() => Interlocked.Increment(ref succeedNext);

    public static void init(string androidPublicKey) => Debug.Log("[IAP] init");

    public static void requestProductData(string[] iosProductIds, string[] androidProductIds, Action<List<IAPProduct>> completionHandler)
    {
        var ids = (androidProductIds ?? iosProductIds ?? new string[0]).Distinct().ToList();
        Engine.Post(() => completionHandler?.Invoke(
            ids.Select(id => new IAPProduct { productId = id }).ToList()));
    }

    public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
    {
        bool paid = Interlocked.Decrement(ref succeedNext) >= 0;
        if (!paid) Interlocked.Increment(ref succeedNext);
        Debug.Log("[IAP] purchase " + productId + (paid ? ": paid (test)" : ": not paid"));
        Engine.Post(() => completionHandler?.Invoke(paid, paid ? null : "payment not completed"));
    }
}
