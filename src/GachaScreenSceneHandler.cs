/*
 * Builds the gacha screen and runs its summons. The screen adds a menu with a regular and a
 * premium item, and each item's button opens a summon popup under the screen object. The popup
 * asks the game server for a summon, gives the player the units, tracks the spending and rewards,
 * and marks the tutorial's free summon as used. It then closes and opens a detail view of the
 * first unit, which shows its OK button after a second and raises a tutorial event.
 * ClaimGemFromServer separately claims the tutorial's gems and raises a success or fail event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using EvbeDor.Analytics;
using JsonFx.Json;
using UnityEngine;
using UnityExtensions;

/// <summary>The gacha screen: the summons it offers, and the gems the tutorial claims from the server.</summary>
public class GachaScreenSceneHandler : MonoBehaviour
{
    /// <summary>
    /// Static, so a subscriber hears the claim of any screen; exactly one of the two is raised
    /// after each finished claim.
    /// </summary>
    public static GalnovoAction OnTutorialGemClaimSuccessEvent;
    public static GalnovoAction OnTutorialGemClaimFailEvent;

    void Awake()
    {
        gameObject.AddChild("GachaTypeMenuList").AddComponent<GachaTypeMenuListHandler>();
        gameObject.AddComponent<NavigationLayerHandler>();
    }

    /// <summary>Asks the server for the tutorial's gems, which come back with the player's synced values.</summary>
    public void ClaimGemFromServer()
    {
        this.StartTask(ClaimGemFlow());
    }

    private IEnumerator ClaimGemFlow()
    {
        HttpTask claim = Service.Get<GameServerService>().ClaimGem();
        yield return claim.UntilDone;
        (claim.Response.IsSuccess() ? OnTutorialGemClaimSuccessEvent : OnTutorialGemClaimFailEvent).InvokeEvent();
    }
}

/// <summary>What a summon's item of the gacha menu holds.</summary>
public class GachaToken
{
    public Gacha getSingleGacha;
}

/// <summary>The gacha menu: an item a summon.</summary>
public class GachaTypeMenuListHandler : MonoBehaviour
{
    public List<GameObject> createdItems = new List<GameObject>();

    void Awake()
    {
        // Regular is added first, so createdItems[0] is the regular item and createdItems[1] the
        // premium one.
        foreach (int gachaId in new[] { GachaTypeMenuListItem.REGULAR_GACHA_TYPE, GachaTypeMenuListItem.PREMIUM_GACHA_TYPE })
        {
            createdItems.Add(GachaTypeMenuListItem.Add(gameObject, new Gacha { GachaDataID = gachaId }));
        }
    }
}

/// <summary>A summon of the gacha menu, with its free buttons: the regular (honor) one and the premium one.</summary>
public class GachaTypeMenuListItem : MonoBehaviour
{
    public const int REGULAR_GACHA_TYPE = 1;
    public const int PREMIUM_GACHA_TYPE = 2;

    public GachaToken getGachaToken { get; private set; }
    public GameObject GetTutorialHonorFreeButton { get; private set; }
    public GameObject GetTutorialPremiumFreeButton { get; private set; }

    public static GameObject Add(GameObject menu, Gacha gacha)
    {
        // Any id other than REGULAR_GACHA_TYPE is built as premium.
        bool regular = gacha.GachaDataID == REGULAR_GACHA_TYPE;
        GameObject entry = menu.AddChild(regular ? "RegularGacha" : "PremiumGacha");
        GachaTypeMenuListItem item = entry.AddComponent<GachaTypeMenuListItem>();
        item.getGachaToken = new GachaToken { getSingleGacha = gacha };
        // The menu's parent is the screen object when the menu comes from GachaScreenSceneHandler,
        // so the popup opens beside the menu rather than inside it.
        GameObject button = entry.AddButton(regular ? "HonorFreeButton" : "PremiumFreeButton", regular ? "Regular summon" : "Premium summon",
            go => GachaSummonPopup.Open(menu.transform.parent.gameObject, gacha));
        // Only the property matching the item's kind is set; the other stays null.
        if (regular)
        {
            item.GetTutorialHonorFreeButton = button;
        }
        else
        {
            item.GetTutorialPremiumFreeButton = button;
        }
        return entry;
    }
}

/// <summary>A summon's popup: its summon button asks the server for the units, which join the player.</summary>
public class GachaSummonPopup : MonoBehaviour
{
    private Gacha m_gacha;

    public GameObject GetSummonButtonForTutorial { get; private set; }

    public static void Open(GameObject scene, Gacha gacha)
    {
        GachaSummonPopup popup = scene.AddChild("GachaSummonPopup").AddComponent<GachaSummonPopup>();
        popup.m_gacha = gacha;
        popup.GetSummonButtonForTutorial = popup.gameObject.AddButton("SummonButton", "Summon", go => popup.StartTask(popup.Summon()));
        popup.gameObject.AddButton("CloseButton", "Close", go => Destroy(popup.gameObject));
    }

    /// <summary>The player's first summon of each kind is the tutorial's free one.</summary>
    private IEnumerator Summon()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        string claimKey = m_gacha.GachaDataID == GachaTypeMenuListItem.REGULAR_GACHA_TYPE ? GameConstant.KEY_TUTORIAL_REG_GACHA_CLAIM : GameConstant.KEY_TUTORIAL_PREMIUM_GACHA_CLAIM;
        // The summon is free while the setting is anything but 1, so an unset or 0 value gives a
        // free one.
        bool free = player.GetSetting(claimKey) != 1;
        // Read before the request so that any drop after it is the summon's cost: 50 before and 40
        // after tracks 10 spent, and no drop tracks nothing.
        int gems = player.premium_currency;
        HttpTask summon = Service.Get<GameServerService>().Summon(m_gacha.GachaDataID, free);
        yield return summon.UntilDone;
        if (!summon.Response.IsSuccess())
        {
            // On failure the popup stays open and the claim key stays unset, so the next try is
            // still free.
            yield break;
        }
        GachaResponse response = JsonReader.Deserialize<GachaResponse>(summon.Response.GetDecodedResponse());
        foreach (uint unitId in response.units)
        {
            AnalyticsManager.trackUnit(unitId, player.AddUnit(unitId, true, false, true).ID, TrackingConstants.AREA.GACHA, 1);
        }
        if (gems > player.premium_currency)
        {
            AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.GACHA_PREMIUM, TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, gems - player.premium_currency);
            AnalyticsManager.TrackGemWithCount("Gacha", gems - player.premium_currency);
        }
        if (free)
        {
            // Marked only after a successful summon, so a failed request never uses up the free
            // one.
            player.SetSetting(claimKey, 1);
        }
        string gachaName = m_gacha.GachaDataID == GachaTypeMenuListItem.REGULAR_GACHA_TYPE ? "Regular" : "Premium";
        AnalyticsManager.trackGachaActivate(gachaName);
        // A missing reward list is treated as empty.
        foreach (GachaItem item in response.gacha_items ?? new List<GachaItem>())
        {
            AnalyticsManager.trackGachaReward(m_gacha.GachaDataID == GachaTypeMenuListItem.PREMIUM_GACHA_TYPE, item, gachaName);
        }
        // Unity destroys the object at the end of the frame, so transform.parent is still readable
        // on the next line.
        Destroy(gameObject);
        // Only the first unit is shown, so the response must hold at least one unit.
        GachaUnitDetailHandler.Open(transform.parent.gameObject, response.units.First());
    }
}

/// <summary>The unit a summon gave: OnTutorialGachaAnimationFinished is raised once it has shown; its OK button closes it.</summary>
public class GachaUnitDetailHandler : MonoBehaviour
{
    public static GalnovoAction OnTutorialGachaAnimationFinished;

    public GameObject getOkBtn { get; private set; }

    public static void Open(GameObject scene, uint unitId)
    {
        GachaUnitDetailHandler detail = scene.AddChild("GachaUnitDetail").AddComponent<GachaUnitDetailHandler>();
        detail.gameObject.AddLabel("Unit", Service.Get<SqlText>().LoadSqlText(string.Format(LocalizationConstant.UNIT_NAME_TEXT, unitId), detail.gameObject));
        detail.getOkBtn = detail.gameObject.AddButton("GachaOkButton", "OK", go => Destroy(detail.gameObject));
        // Hidden until Start has waited, so the player cannot close the detail before the event is
        // raised.
        detail.getOkBtn.SetActive(false);
    }

    /// <summary>The OK button shows once the unit's animation has played.</summary>
    IEnumerator Start()
    {
        // A fixed one-second wait stands for the unit's animation before the OK button and the
        // event.
        yield return new WaitForSeconds(1f);
        getOkBtn.SetActive(true);
        OnTutorialGachaAnimationFinished.InvokeEvent();
    }
}
