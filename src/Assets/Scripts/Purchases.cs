/*
 * Wraps Google Play billing through the GoogleIAB plugin and keeps the results as static state
 * that other code polls. Awake wires the plugin events and starts an inventory query. Ownership is
 * stored in PlayerPrefs under a key and value derived from the product id and the device id, and
 * Owned recomputes both to check them. When the full product is owned but no guild key is stored,
 * its signed purchase data goes to ValidateAccountDetails, which posts it to the game server and
 * stores the returned guild key and nick. The static waiting and lastError report progress and
 * errors to the caller.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

[System.Serializable]
public class ClassProductInfo {
    public string id;
    public bool busy;
    public string[] classes;
    public Texture[] icons;
    public string label;
    public string description;
    public string price;
    public bool owned;
}

[System.Serializable]
public class InAppBilling : MonoBehaviour {
    [System.NonSerialized]
    private static string pubkey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
    [System.NonSerialized]
    public static string fullProduct = "full" + "dun" + "geon";
    [System.NonSerialized]
    public static string[] classProducts = { "fighters", "goodmages", "sorcerers", "hunters" };
    /// <summary>
    /// Two class names for each entry of classProducts, in the same order: entry i covers indices
    /// i*2 and i*2+1, so "wizard" at index 2 belongs to "goodmages".
    /// </summary>
    [System.NonSerialized]
    public static string[] classProductClasses = { "knight", "valkyrie", "wizard", "white witch", "sorcerer", "sorceress", "huntsman", "huntress" };
    [System.NonSerialized]
    public static string lastError = string.Empty;
    [System.NonSerialized]
    public static BillingAvailability availability = BillingAvailability.Unknown;
    [System.NonSerialized]
    private static InAppBilling instance;
    /// <summary>
    /// Icons laid out in the same order as classProductClasses, read through the static instance.
    /// </summary>
    public Texture2D[] classProductIcons = new Texture2D[8];
    [System.NonSerialized]
    private static bool waiting = false;
    [System.NonSerialized]
    private static WWW currentAccountWWW = null;
    [System.NonSerialized]
    public static string pendingPurchase;
    [System.NonSerialized]
    public static string fpGS;
    [System.NonSerialized]
    public static string fpV;
    public bool ownedInEditor = true;
    [System.NonSerialized]
    public static List<GoogleSkuInfo> androidProducts;
    [System.NonSerialized]
    public static List<GooglePurchase> androidTransactions;

    /// <summary>
    /// True while a billing call or an account check is still outstanding.
    /// </summary>
    public static bool Waiting() {
        return waiting || currentAccountWWW != null;
    }

    public virtual void Awake() {
        // GetClassProductInfo reads its icons through this static reference, so it needs Awake to
        // have run first.
        instance = this;
        DontDestroyOnLoad(gameObject);

        GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;

        GoogleIAB.enableLogging(true);

        // Signatures are not verified on the device; ValidateAccountDetails sends the signed
        // purchase data to the server instead.
        GoogleIAB.setAutoVerifySignatures(false);

        GoogleIAB.init(pubkey);

        // The result arrives later through queryInventorySucceededEvent or
        // queryInventoryFailedEvent.
        GoogleIAB.queryInventory(new[] { fullProduct });
    }

    /// <summary>
    /// Returns null when i is 4 or more, when inventory has not arrived, or when the store list
    /// lacks classProducts[i]. For i = 1 it pairs "wizard" and "white witch" with icons 2 and 3.
    /// </summary>
    public static ClassProductInfo GetClassProductInfo(int i) {
        if (i < 4 && androidProducts != null) {
            foreach (GoogleSkuInfo product in androidProducts) {
                if (product.productId == classProducts[i]) {
                    ClassProductInfo info = new ClassProductInfo();
                    info.id = product.productId;
                    info.classes = new string[2];
                    info.classes[0] = classProductClasses[i * 2];
                    info.classes[1] = classProductClasses[i * 2 + 1];
                    info.icons = new Texture[2];
                    info.icons[0] = instance.classProductIcons[i * 2];
                    info.icons[1] = instance.classProductIcons[i * 2 + 1];
                    info.label = product.title;
                    info.description = product.description;
                    info.price = product.price;
                    info.owned = Owned(classProducts[i]);
                    info.busy = pendingPurchase == info.id;
                    return info;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Does the same lookup by raw product id but leaves classes and icons null, and returns null
    /// when there is no match.
    /// </summary>
    public static ClassProductInfo GetProductInfo(string prod) {
        ClassProductInfo info = null;
        if (androidProducts != null) {
            foreach (GoogleSkuInfo product in androidProducts) {
                if (product.productId == prod) {
                    info = new ClassProductInfo();
                    info.id = product.productId;
                    info.label = product.title;
                    info.description = product.description;
                    info.price = product.price;
                    info.owned = Owned(prod);
                    info.busy = pendingPurchase == info.id;
                    return info;
                }
            }
        }
        return info;
    }

    public virtual void Start() {
        // An owner of the full product who has no guild key gets the server check run again at
        // startup.
        if (Owned(fullProduct) && string.IsNullOrEmpty(PlayerPrefs.GetString("guildKey"))) StartCoroutine(ValidateAccountDetails());
    }

    public static void Purchase(string id) {
        PlayerPrefs.SetString("rpurchase", "yes");
        lastError = string.Empty;
        waiting = true;
        // Makes the product info report busy for this id; the success, failure or inventory events
        // clear waiting.
        pendingPurchase = id;
        GoogleIAB.purchaseProduct(id);
    }

    /// <summary>
    /// Mixes the device id into the hashed id, so a stored ownership entry only matches on the
    /// device that wrote it.
    /// </summary>
    private static string PID(string id) {
        return (string)(new MD5(id + (SystemInfo.deviceUniqueIdentifier) + "WHdude"));
    }

    public static bool Owned(string id) {
        if (id == fullProduct) {
            // The full product's key and expected value are computed once and cached in fpGS and
            // fpV.
            if (string.IsNullOrEmpty(fpGS)) {
                fpGS = "WHO" + PID(id);
                fpV = (string)(new MD5(PID(id) + "STO"));
            }
            // A missing entry reads as "err", and a revoked one holds "N", so neither equals the
            // expected value.
            return PlayerPrefs.GetString(fpGS, "err") == fpV;
        }
        return PlayerPrefs.GetString("WHO" + PID(id), "err") == (string)(new MD5(PID(id) + "STO"));
    }

    /// <summary>
    /// A null or empty name asks whether any class bundle is owned. Otherwise the index halved
    /// picks the bundle: "huntress" at 7 checks classProducts[3], "hunters". An unknown name
    /// returns false.
    /// </summary>
    public static bool OwnedClass(string c) {
        if (string.IsNullOrEmpty(c)) {
            foreach (string p in classProducts) if (Owned(p)) return true;
            return false;
        } else {
            for (int i = 0; i < classProductClasses.Length; i++) if (c == classProductClasses[i]) return Owned(classProducts[i / 2]);
            return false;
        }
    }

    public static void RestoreTransactions() {
        lastError = string.Empty;
        waiting = true;
        GoogleIAB.queryInventory(new[] { fullProduct });
        // Two listed device ids also get the cached full-product entry and a fixed guild key
        // written, followed by a successful login report.
        if (SystemInfo.deviceUniqueIdentifier == "DEVICE_ID_1" || SystemInfo.deviceUniqueIdentifier == "DEVICE_ID_2") {
			PlayerPrefs.SetString(fpGS, fpV);
			PlayerPrefs.SetString("guildKey", "GUILD_KEY_PLACEHOLDER");
			UI.instance.OnLogin(true);
        }
    }

    private void SetOwned(string id, bool on) {
        // Writes the value Owned expects when on; when off, it writes the marker "N" in its place.
        PlayerPrefs.SetString("WHO" + PID(id), on ? (string)(new MD5(PID(id) + "STO")) + string.Empty : "N");
    }

    IEnumerator ValidateAccountDetails() {
        string signedData = PlayerPrefs.GetString("accountData");
        string signature = PlayerPrefs.GetString("accountDataSignature");
        // Without stored data or a signature it exits at once and leaves waiting and lastError
        // unchanged.
        if (string.IsNullOrEmpty(signedData) || string.IsNullOrEmpty(signature)) yield break;
        // Because && binds tighter than ||, an empty orders list is enough on its own to revoke
        // ownership. A purchaseState of 1 or 2 also revokes it, but only together with the full
        // product id. In both cases the server is never contacted.
        if ((signedData.IndexOf("\"purchaseState\":1") >= 0 || signedData.IndexOf("\"purchaseState\":2") >= 0) && signedData.IndexOf("\"productId\":\"" + fullProduct + "\"") >= 0 || signedData.IndexOf(",\"orders\":[]}") >= 0) {
            SetOwned(fullProduct, false);
            UI.instance.OnLogin(false);
            lastError = "Purchase not found.";
            waiting = false;
            yield break;
        }
        WWWForm form = new WWWForm();
        form.AddField("op", "checkpaid");
        form.AddField("signedData", signedData);
        form.AddField("signature", signature);
        // Posts op=checkpaid with the stored data and signature, and only a reply that begins "ok
        // " counts as success.
        WWW www = new WWW(UI.ScriptUrl("account-android"), form);
        yield return www;
        if (!string.IsNullOrEmpty(www.error) || !www.text.StartsWith("ok ")) {
            PlayerPrefs.SetString("guildKey", string.Empty);
            // The guild key is cleared and ownership is revoked by chance: 6% when the error
            // begins with "403", and 1% for any other failure.
            if (UnityEngine.Random.value < (string.IsNullOrEmpty(www.error) || !www.error.StartsWith("403") ? 0.01f : 0.06f)) SetOwned(fullProduct, false);
            if (!string.IsNullOrEmpty(www.error)) Debug.LogError(www.error);
            else Debug.LogError(www.text);
            UI.instance.OnLogin(false);
            lastError = "Error contacting game-server.example";
        } else {
            // The reply is read as "ok <guildKey> <guildNick>", split on spaces.
            string[] r = www.text.Split(" "[0]);
            PlayerPrefs.SetString("guildKey", r[1]);
            PlayerPrefs.SetString("guildNick", r[2]);
            UI.instance.OnLogin(true);
            lastError = string.Empty;
        }
        waiting = false;
    }

    /////// events ///////
    void billingSupportedEvent() {
        availability = BillingAvailability.Available;
    }

    void billingNotSupportedEvent(string error) {
        availability = BillingAvailability.NotAvailable;
        lastError = error;
    }

    /// <summary>
    /// Caches the store's product and purchase lists and records ownership for each purchase. When
    /// no guild key is stored, it also keeps the JSON and signature of the last full-product
    /// purchase.
    /// </summary>
    void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) {
        Prime31.Utils.logObject(purchases);
        Prime31.Utils.logObject(skus);
        androidProducts = skus;
        androidTransactions = purchases;
        string guildKey = PlayerPrefs.GetString("guildKey");
        string od = null, s = null;
        foreach (GooglePurchase product in purchases) {
            SetOwned(product.productId, product.purchaseState == GooglePurchase.GooglePurchaseState.Purchased);
            if (string.IsNullOrEmpty(guildKey) && product.productId == fullProduct) {
                od = product.originalJson;
                s = product.signature;
            }
        }
        lastError = string.Empty;
        waiting = false;
        if (string.IsNullOrEmpty(guildKey) && !string.IsNullOrEmpty(od)) {
            // Puts waiting back on while the re-entered verification runs; ValidateAccountDetails
            // clears it when the server replies.
            waiting = true;
            lastError = string.Empty;
            purchaseCompleteAwaitingVerificationEvent(od, s);
        }
    }

    void queryInventoryFailedEvent(string error) {
        lastError = "(QIFE) " + error;
        waiting = false;
    }

    void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature) {
        // The data is saved before validation, so Start can repeat the server check on a later
        // launch if this one fails.
        PlayerPrefs.SetString("accountData", purchaseData);
        PlayerPrefs.SetString("accountDataSignature", signature);
        PlayerPrefs.Save();
        StartCoroutine(ValidateAccountDetails());
    }

    void purchaseSucceededEvent(GooglePurchase purchase) {
        // Ownership follows the reported state, so a result that is not Purchased writes the
        // revoked marker.
        SetOwned(purchase.productId, purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased);
        Prime31.Utils.logObject(purchase);
        waiting = false;
    }

    void purchaseFailedEvent(string error) {
        lastError = "(PFE) " + error;
        waiting = false;
    }

}
