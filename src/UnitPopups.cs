using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>A popup of the units' screen with a yes button that acts on a unit, and a no button.</summary>
public abstract class UnitActionPopup : MonoBehaviour
{
    protected Unit m_unit;

    public GameObject GetYesButton { get; private set; }

    protected static T Open<T>(GameObject squad, Unit unit, string text) where T : UnitActionPopup
    {
        T popup = squad.ReplaceChild(typeof(T).Name).AddComponent<T>();
        popup.m_unit = unit;
        popup.gameObject.AddLabel("Text", text);
        popup.GetYesButton = popup.gameObject.AddButton("YesButton", "Yes", go => popup.OnYes());
        popup.gameObject.AddButton("NoButton", "No", go => Destroy(popup.gameObject));
        return popup;
    }

    protected abstract void OnYes();

    /// <summary>Says why the action was refused, in the texts of the keys given, and closes the popup.</summary>
    protected void Refuse(string titleKey, string textKey)
    {
        Service.Get<PopupService>().ShowGeneralInfoPopup(titleKey, textKey, string.Empty, true, null, false);
        Destroy(gameObject);
    }

    protected void Done()
    {
        Destroy(gameObject);
        UIUnitSquad squad = transform.parent.GetComponent<UIUnitSquad>();
        if (squad != null)
        {
            squad.Refresh();
        }
    }
}

/// <summary>
/// A unit's promotion: its cost, paid on yes. A shortage of gold or of the material is told; the gold's raises
/// OnTutorialInsufficientGoldPromote.
/// </summary>
public class UnitPromotionDetailsHandler : UnitActionPopup
{
    public static GalnovoAction OnTutorialInsufficientGoldPromote;

    public static UnitPromotionDetailsHandler Open(GameObject squad, Unit unit)
    {
        return Open<UnitPromotionDetailsHandler>(squad, unit, "Promote for " + GameUtility.GetGamePlayer().GetPromotionCost(unit) + " gold and a material?");
    }

    protected override void OnYes()
    {
        switch (transform.parent.GetComponent<UIUnitSquad>().CheckUnitPromoteRequirements())
        {
            case UIUnitSquad.promoteCondition.failGold:
                Refuse("NOT_ENOUGH_GOLD_TITLE", "NOT_ENOUGH_GOLD_TEXT");
                OnTutorialInsufficientGoldPromote.InvokeEvent();
                break;
            case UIUnitSquad.promoteCondition.failMat:
                Refuse("NOT_ENOUGH_MATERIALS_TITLE", "NOT_ENOUGH_PROMOTION_MATERIAL_TEXT");
                break;
            default:
                if (GameUtility.GetGamePlayer().Promote(m_unit))
                {
                    Done();
                }
                break;
        }
    }
}

/// <summary>A unit's evolution: its cost, paid on yes. A shortage of gold or of the materials is told; the gold's raises OnInsufficientGoldEvent.</summary>
public class UnitEvolvePopupHandler : UnitActionPopup
{
    public static GalnovoAction OnInsufficientGoldEvent;

    public static UnitEvolvePopupHandler Open(GameObject squad, Unit unit)
    {
        return Open<UnitEvolvePopupHandler>(squad, unit, "Evolve for " + GameUtility.GetGamePlayer().GetEvolutionCost(unit) + " gold?");
    }

    protected override void OnYes()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        if (player.Gold < player.GetEvolutionCost(m_unit))
        {
            Refuse("NOT_ENOUGH_GOLD_TITLE", "NOT_ENOUGH_GOLD_TEXT");
            OnInsufficientGoldEvent.InvokeEvent();
        }
        else if (!player.HasEvolutionMaterials(m_unit))
        {
            Refuse("NOT_ENOUGH_MATERIALS_TITLE", "NOT_ENOUGH_EVOLUTION_MATERIALS_TEXT");
        }
        else if (player.Evolve(m_unit))
        {
            UIUnitSquad.OnEvolveUnitComplete.InvokeEvent(m_unit);
            Done();
        }
    }
}

/// <summary>
/// A unit's summon from its shards: its shards and cost, paid on yes; the unit then shows. A shortage of shards or of
/// gold is told; the gold's raises OnInsufficientGoldEvent.
/// </summary>
public class UnitSummonPopupHandler : UnitActionPopup
{
    public static GalnovoAction OnInsufficientGoldEvent;

    public static UnitSummonPopupHandler Open(GameObject squad, Unit unit)
    {
        return Open<UnitSummonPopupHandler>(squad, unit, "Summon " + unit.GetName() + " (shards " + unit.shards + "/" + GameUtility.GetShardAmount(unit.unit_id) + ") for " + GamePlayer.SUMMON_COST + " gold?");
    }

    protected override void OnYes()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        if (!m_unit.isCanSummon)
        {
            Refuse("NOT_ENOUGH_SHARDS_TITLE", "NOT_ENOUGH_SHARDS_TEXT");
        }
        else if (player.Gold < GamePlayer.SUMMON_COST)
        {
            Refuse("NOT_ENOUGH_GOLD_TITLE", "NOT_ENOUGH_GOLD_TEXT");
            OnInsufficientGoldEvent.InvokeEvent();
        }
        else if (player.Summon(m_unit))
        {
            // Over every screen, as the popups are: the summon lesson waits for its tap.
            GachaUnitPopupHandler.Open(Service.Get<PopupService>().gameObject, m_unit);
            Done();
        }
    }
}

/// <summary>A unit just gained: tapping it closes it and raises OnTutorialGachaUnitPopupClickedEvent.</summary>
public class GachaUnitPopupHandler : MonoBehaviour
{
    public static GalnovoAction OnTutorialGachaUnitPopupClickedEvent;

    public static void Open(GameObject parent, Unit unit)
    {
        GameObject popup = parent.AddChild("GachaUnitPopup");
        popup.AddComponent<GachaUnitPopupHandler>();
        popup.AddButton("GachaUnitPopupButton", "New unit " + unit.GetName(), go =>
        {
            Destroy(popup);
            OnTutorialGachaUnitPopupClickedEvent.InvokeEvent(unit.unit_id);
        });
    }
}
