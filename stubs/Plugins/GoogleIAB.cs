// Stand-in for Prime31's Google in-app billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo, Prime31.Utils): the billing service is not rebuilt, so it lists the products asked for, owns none and refuses every purchase; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GooglePurchase
{
    public enum GooglePurchaseState { Purchased = 0, Canceled = 1, Refunded = 2 }
    public string productId, originalJson, signature;
    public GooglePurchaseState purchaseState;
    public override string ToString() { return "GooglePurchase " + productId + " " + purchaseState; }
}

public class GoogleSkuInfo
{
    public string productId, title, description, price;
    public override string ToString() { return "GoogleSkuInfo " + productId + " " + title + " " + price; }
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
    public static event Action<string> queryInventoryFailedEvent;
    public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
    public static event Action<GooglePurchase> purchaseSucceededEvent;
    public static event Action<string> purchaseFailedEvent;

    internal const string NoService = "the purchase was refused: the billing service is not rebuilt here";
    internal static void Supported() { billingSupportedEvent?.Invoke(); }
    internal static void QuerySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }
    internal static void PurchaseFailed() { purchaseFailedEvent?.Invoke(NoService); }
}

// Every call answers at once. The service is there and lists the products asked for, with no price; it owns none and
// refuses every purchase. Only a test may record a purchase (testPurchases, before the game starts); the inventory query
// then reports it, as a restore would, with its order data unsigned (no server accepts it).
public static class GoogleIAB
{
    public static readonly List<string> testPurchases = new List<string>();
    static bool logging;
    public static void enableLogging(bool shouldEnable) { logging = shouldEnable; }
    public static void setAutoVerifySignatures(bool shouldVerify) { }
    public static void init(string publicKey) { Log("init"); GoogleIABManager.Supported(); }
    public static void queryInventory(string[] skus)
    {
        Log("queryInventory " + string.Join(",", skus));
        var listed = new List<GoogleSkuInfo>();
        foreach (string id in skus) listed.Add(new GoogleSkuInfo { productId = id, title = id, description = "", price = "no price" });
        var bought = testPurchases.ConvertAll(id => new GooglePurchase
        {
            productId = id, purchaseState = GooglePurchase.GooglePurchaseState.Purchased,
            originalJson = "{\"productId\":\"" + id + "\",\"purchaseState\":0}", signature = "unsigned"
        });
        GoogleIABManager.QuerySucceeded(bought, listed);
    }
    public static void purchaseProduct(string sku) { purchaseProduct(sku, ""); }
    public static void purchaseProduct(string sku, string developerPayload) { Log("purchaseProduct " + sku); GoogleIABManager.PurchaseFailed(); }
    static void Log(string s) { if (logging) Debug.Log("GoogleIAB: " + s); }
}

namespace Prime31
{
    public static class Utils
    {
        public static void logObject(object obj)
        {
            if (obj is IEnumerable e && !(obj is string))
            {
                var items = new List<string>();
                foreach (var o in e) items.Add(o + "");
                Debug.Log("[" + string.Join(", ", items) + "]");
            }
            else Debug.Log(obj);
        }
    }
}
