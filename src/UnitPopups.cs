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

/// <summary>A unit's promotion: its cost, paid on yes; a shortage of gold raises OnTutorialInsufficientGoldPromote.</summary>
public class UnitPromotionDetailsHandler : UnitActionPopup
{
    public static GalnovoAction OnTutorialInsufficientGoldPromote;

    public static UnitPromotionDetailsHandler Open(GameObject squad, Unit unit)
    {
        return Open<UnitPromotionDetailsHandler>(squad, unit, "Promote for " + GameUtility.GetGamePlayer().GetPromotionCost(unit) + " gold and a material?");
    }

    protected override void OnYes()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        if (player.Gold < player.GetPromotionCost(m_unit))
        {
            OnTutorialInsufficientGoldPromote.InvokeEvent();
        }
        else if (player.Promote(m_unit))
        {
            Done();
        }
    }
}

/// <summary>A unit's evolution: its cost, paid on yes; a shortage of gold is told and raises OnInsufficientGoldEvent.</summary>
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
            Service.Get<PopupService>().ShowGeneralInfoPopup("NOT_ENOUGH_GOLD_TITLE", "NOT_ENOUGH_GOLD_TEXT", string.Empty, true, null, false);
            OnInsufficientGoldEvent.InvokeEvent();
        }
        else if (!player.HasEvolutionMaterials(m_unit))
        {
            Service.Get<PopupService>().ShowGeneralInfoPopup("Evolution", "Needs the materials " + string.Join(", ", m_unit.getMetaUnit().EvolveMaterials), string.Empty, false, null, false);
        }
        else if (player.Evolve(m_unit))
        {
            UIUnitSquad.OnEvolveUnitComplete.InvokeEvent(m_unit);
            Done();
        }
    }
}

/// <summary>A unit's summon from its shards: its cost, paid on yes; the unit then shows. A shortage of gold is told and raises OnInsufficientGoldEvent.</summary>
public class UnitSummonPopupHandler : UnitActionPopup
{
    public static GalnovoAction OnInsufficientGoldEvent;

    public static UnitSummonPopupHandler Open(GameObject squad, Unit unit)
    {
        return Open<UnitSummonPopupHandler>(squad, unit, "Summon " + unit.GetName() + " for " + GamePlayer.SUMMON_COST + " gold?");
    }

    protected override void OnYes()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        if (player.Gold < GamePlayer.SUMMON_COST)
        {
            Service.Get<PopupService>().ShowGeneralInfoPopup("NOT_ENOUGH_GOLD_TITLE", "NOT_ENOUGH_GOLD_TEXT", string.Empty, true, null, false);
            OnInsufficientGoldEvent.InvokeEvent();
        }
        else if (player.Summon(m_unit))
        {
            GachaUnitPopupHandler.Open(transform.parent.gameObject, m_unit.unit_id);
            Done();
        }
    }
}

/// <summary>A unit just gained: tapping it closes it and raises OnTutorialGachaUnitPopupClickedEvent.</summary>
public class GachaUnitPopupHandler : MonoBehaviour
{
    public static GalnovoAction OnTutorialGachaUnitPopupClickedEvent;

    public static void Open(GameObject parent, uint unitId)
    {
        GameObject popup = parent.AddChild("GachaUnitPopup");
        popup.AddComponent<GachaUnitPopupHandler>();
        popup.AddButton("GachaUnitPopupButton", "New unit " + unitId, go =>
        {
            Destroy(popup);
            OnTutorialGachaUnitPopupClickedEvent.InvokeEvent(unitId);
        });
    }
}
