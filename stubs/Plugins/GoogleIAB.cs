// Stand-in for Prime31's Google in-app billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo, Prime31.Utils): the billing service is not rebuilt, so it answers unpaid; see README.md.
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

    internal const string NoService = "billing is not available: the billing service is not rebuilt here";
    internal static void NotSupported() { billingNotSupportedEvent?.Invoke(NoService); }
    internal static void QueryFailed() { queryInventoryFailedEvent?.Invoke(NoService); }
    internal static void QuerySucceeded(List<GooglePurchase> purchases) { queryInventorySucceededEvent?.Invoke(purchases, new List<GoogleSkuInfo>()); }
    internal static void PurchaseFailed() { purchaseFailedEvent?.Invoke(NoService); }
}

// Every call answers at once: billing is not supported, nothing can be queried or bought. Only a test may record a
// purchase (testPurchases, before the game starts); the inventory query then reports it, as a restore would.
public static class GoogleIAB
{
    public static readonly List<string> testPurchases = new List<string>();
    static bool logging;
    public static void enableLogging(bool shouldEnable) { logging = shouldEnable; }
    public static void setAutoVerifySignatures(bool shouldVerify) { }
    public static void init(string publicKey) { Log("init"); GoogleIABManager.NotSupported(); }
    public static void queryInventory(string[] skus)
    {
        Log("queryInventory");
        if (testPurchases.Count == 0) { GoogleIABManager.QueryFailed(); return; }
        var bought = testPurchases.ConvertAll(id => new GooglePurchase { productId = id, purchaseState = GooglePurchase.GooglePurchaseState.Purchased });
        GoogleIABManager.QuerySucceeded(bought);
    }
    public static void purchaseProduct(string sku) { purchaseProduct(sku, ""); }
    public static void purchaseProduct(string sku, string developerPayload) { Log("purchaseProduct " + sku); GoogleIABManager.PurchaseFailed(); }
    static void Log(string s) { if (logging) Debug.Log("GoogleIAB: " + s + ": " + GoogleIABManager.NoService); }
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
