/*
 * Starts the billing plug-in, builds the gem shop's buttons from the shop_pack_info meta table,
 * and buys packs through the plug-in. Init creates a lasting object named AppstoreManager that
 * carries the listener, where the plug-in's answers arrive. Purchase sets
 * GameStatus.InAppPurchasing, and the listener's PurchaseSucceeded or PurchaseFailed clears it.
 */
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using JsonFx.Json;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// The store: starts the billing plug-in with the game's licence key, offers the gem packs of the meta data and buys
/// them through the plug-in, which answers on the AppstoreManager object. Where purchases can't be made, the game says so.
/// </summary>
public static class AppstoreManager
{
    public static void Init(string licenseKey)
    {
        AppstoreBinding.AppstoreInit(licenseKey);
        // DontDestroyOnLoad keeps the listener alive through scene loads, so an answer that comes
        // after a scene change still has a receiver.
        Object.DontDestroyOnLoad(new GameObject("AppstoreManager", typeof(AppstoreEventListener)));
    }

    /// <summary>The gem shop: a button for each pack.</summary>
    public static void ShowGemShop()
    {
        List<AppstoreItem> packs = GameUtility.GetAppStoreItemListFromServerList(
            ((MetaTable<MShopPackInfo>)GameUtility.GetMetaManager().GetMetaTable("shop_pack_info")).data.Values.ToList(), ShopState.Gem);
        // The product list is loaded only when the plug-in lacks one, so later visits to the shop
        // reuse it.
        if (!AppstoreBinding.ProductListLoaded())
        {
            AppstoreBinding.LoadProductList(packs);
        }
        AnalyticsManager.TrackShopEnter(ShopState.Gem.ToString());
        Service.Get<PopupService>().ShowGeneralInfoPopup("SHOP_TITLE", "SHOP_TEXT", string.Empty, true, null, true);
        // The popup just shown is found by its name, and the pack buttons are added to it.
        GameObject popup = GameObject.Find("InfoPopup");
        foreach (AppstoreItem pack in packs)
        {
            // For example, productId "gems_100" at price "0.99" gives the button "Pack_gems_100"
            // labelled "gems_100 0.99".
            popup.AddButton("Pack_" + pack.productId, pack.productId + " " + pack.price, go => Purchase(pack));
        }
    }

    public static void Purchase(AppstoreItem item)
    {
        // The check comes before the flag, so a refused purchase leaves InAppPurchasing unset.
        if (!AppstoreBinding.CanMakePurchase())
        {
            Service.Get<PopupService>().ShowGeneralInfoPopup("PURCHASE_TITLE", "PURCHASE_UNAVAILABLE_TEXT", string.Empty, true, null, true);
            return;
        }
        GameStatus.InAppPurchasing = true;
        AppstoreBinding.BuyProduct(item);
    }
}

/// <summary>The billing plug-in's answers to a purchase.</summary>
public class AppstoreEventListener : MonoBehaviour
{
    void PurchaseSucceeded(string itemJson)
    {
        // The answer is a JSON object holding currency, locale, price, productId and a nested
        // PaymentTransaction object.
        DictionaryExtended item = new DictionaryExtended(JsonReader.Deserialize<Dictionary<string, object>>(itemJson));
        PaymentTransaction transaction = new PaymentTransaction(new DictionaryExtended(item.Get<Dictionary<string, object>>("PaymentTransaction")));
        AppstoreBinding.FinishTransaction();
        GameStatus.InAppPurchasing = false;
        // Convert.ToSingle takes the price whatever numeric type the JSON reader gives it;
        // productId fills two arguments, and the count is 1.
        AnalyticsManager.trackPayment(item.Get<string>("currency"), item.Get<string>("locale"), System.Convert.ToSingle(item.Get<object>("price")),
            item.Get<string>("productId"), item.Get<string>("productId"), 1);
        Service.Get<PopupService>().ShowGeneralInfoPopup("PURCHASE_TITLE", "PURCHASE_DONE_TEXT", string.Empty, true, null, true);
        D.Log("[AppstoreManager] purchased " + item.Get<string>("productId") + ", transaction " + transaction.transactionIdentifier);
    }

    void PurchaseFailed(string error)
    {
        GameStatus.InAppPurchasing = false;
        Service.Get<PopupService>().ShowGeneralInfoPopup("PURCHASE_TITLE", "PURCHASE_FAILED_TEXT", string.Empty, true, null, true);
        D.Log("[AppstoreManager] purchase failed: " + error);
    }
}
