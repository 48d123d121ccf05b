// Plain stand-in for the Android in-app billing plug-in, the Java class "com.IABManager.IABWrapper", not the plug-in:
// there is no store here, so it answers unpaid. CanMakePurchase is false and a purchase ends failed; only a test's own
// call (IABWrapper.Paid) sets it otherwise, and then a purchase completes with a transaction made from its request.
// It answers on the game's "AppstoreManager" object, as the plug-in does through UnitySendMessage.
using System;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;
using UnityEngine;

public static class IABWrapper
{
    public const string JavaClass = "com.IABManager.IABWrapper";
    private const string Listener = "AppstoreManager";

    private static bool s_productListLoaded;

    /// <summary>For tests only: whether the store takes payment.</summary>
    public static bool Paid { get; set; }

    [ModuleInitializer]
    internal static void Register()
    {
        AndroidJavaObject.Register(JavaClass, Call);
    }

    private static object Call(string method, object[] args)
    {
        Debug.Log("[IABWrapper] " + method);
        switch (method)
        {
            case "CanMakePurchase":
                return Paid;
            case "ProductListLoaded":
                return s_productListLoaded;
            case "LoadProductList":
                s_productListLoaded = true;
                return null;
            case "BuyProduct":
                Buy((string)args[0]);
                return null;
            default:
                return null;
        }
    }

    private static void Buy(string itemJson)
    {
        GameObject listener = GameObject.Find(Listener);
        if (listener == null)
        {
            return;
        }
        if (!Paid)
        {
            listener.SendMessage("PurchaseFailed", "unpaid", SendMessageOptions.DontRequireReceiver);
            return;
        }
        JsonObject item = JsonNode.Parse(itemJson).AsObject();
        string id = Guid.NewGuid().ToString("N");
        item["PaymentTransaction"] = new JsonObject
        {
            ["transactionIdentifier"] = id,
            ["transactionReceipt"] = "receipt-" + id,
            ["transactionSignature"] = string.Empty,
            ["transactionDate"] = DateTime.UtcNow.ToString("o"),
            ["transactionState"] = 1,
        };
        listener.SendMessage("PurchaseSucceeded", item.ToJsonString(), SendMessageOptions.DontRequireReceiver);
    }
}
