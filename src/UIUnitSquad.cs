using System.Collections;
using System.Linq;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>A layer that slides in when it opens; its panel holds what it shows.</summary>
public class GUIMenuSlide : MonoBehaviour
{
    public const float SLIDE_TIME = 0.3f;
    private float m_slideEnd;

    public GameObject Panel { get; protected set; }

    protected void SlideIn()
    {
        m_slideEnd = Time.time + SLIDE_TIME;
    }

    public bool IsSliding()
    {
        return Time.time < m_slideEnd;
    }
}

/// <summary>
/// The units: the list of the player's units, and for the unit picked, its lessons: enhance, promote, equip,
/// evolve and skills. A unit not yet owned is summoned from its shards.
/// </summary>
public class UIUnitSquad : GUIMenuSlide
{
    public enum promoteCondition { success, failGold, failMat }

    public static GalnovoAction OnEvolveUnitComplete;

    private GameObject m_detail;

    public Unit getCurrentUnit { get; private set; }
    public GameObject GetEnhanceButton { get; private set; }
    public GameObject GetPromoteButton { get; private set; }
    public GameObject GetWeaponEquipButton { get; private set; }
    public GameObject GetUnitEvolveButton { get; private set; }
    public GameObject GetUnitSkillTabObject { get; private set; }

    /// <summary>Opens the units on a scene, or shows them again.</summary>
    public static UIUnitSquad Open(GameObject scene)
    {
        Transform open = scene.transform.Find("UnitSquad");
        UIUnitSquad squad = open != null ? open.GetComponent<UIUnitSquad>() : scene.AddChild("UnitSquad").AddComponent<UIUnitSquad>();
        squad.Refresh();
        return squad;
    }

    /// <summary>Builds the list anew, keeping the unit picked.</summary>
    public void Refresh()
    {
        if (Panel != null)
        {
            DestroyImmediate(Panel);
        }
        Panel = gameObject.AddChild("UnitList");
        int index = 0;
        foreach (Unit unit in GameUtility.GetGamePlayer().GetAllUnits().Values)
        {
            UIUnitDragListItem.Add(this, unit, index++);
        }
        Panel.AddButton("UnitSquadCloseButton", "Close", go => Destroy(gameObject));
        SlideIn();
        if (getCurrentUnit != null)
        {
            SelectUnit(getCurrentUnit);
        }
    }

    /// <summary>Picks a unit: its lessons show for an owned unit; a unit not owned opens its summon.</summary>
    public void SelectUnit(Unit unit)
    {
        if (!unit.is_aquired)
        {
            UnitSummonPopupHandler.Open(gameObject, unit);
            return;
        }
        getCurrentUnit = unit;
        if (m_detail != null)
        {
            DestroyImmediate(m_detail);
        }
        m_detail = gameObject.AddChild("UnitDetail");
        m_detail.AddComponent<UnitSoloDisplay>().Show(unit);
        GetEnhanceButton = m_detail.AddButton("EnhanceButton", "Enhance", go => UILevelUpPageHandler.Open(gameObject));
        GetPromoteButton = m_detail.AddButton("PromoteButton", "Promote", go => UnitPromotionDetailsHandler.Open(gameObject, getCurrentUnit));
        GetWeaponEquipButton = m_detail.AddButton("WeaponEquipButton", "Equip", go => UIEquip.Open(gameObject, getCurrentUnit));
        GetUnitEvolveButton = m_detail.AddButton("EvolveButton", "Evolve", go => UnitEvolvePopupHandler.Open(gameObject, getCurrentUnit));
        GetUnitSkillTabObject = m_detail.AddButton("SkillTab", "Skills", go => UIUnitSkillListHandler.Open(gameObject, getCurrentUnit));
    }

    public promoteCondition CheckUnitPromoteRequirements()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        if (player.Gold < player.GetPromotionCost(getCurrentUnit))
        {
            return promoteCondition.failGold;
        }
        return player.GetItemAmount(GameConstant.PROMOTION_MATERIAL_ID) < 1 ? promoteCondition.failMat : promoteCondition.success;
    }

    public void AddGoldToEvolveForTutorial()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        player.resources["resource1"] = player.Gold + player.GetEvolutionCost(getCurrentUnit);
    }

    public void AddMaterialsToEvolveForTutorial()
    {
        GameUtility.GetGamePlayer().AddItem(GameConstant.PROMOTION_MATERIAL_ID, 1);
    }

    public void AddUnitToMaxLevelForTutorial()
    {
        getCurrentUnit.AddExp(getCurrentUnit.GetLevelXP(getCurrentUnit.getMetaUnit().MaxLevel));
        SelectUnit(getCurrentUnit);
    }
}

/// <summary>
/// A unit in the list, a row under the one before: a tap picks it; dragged onto another row, a unit out of the squad
/// and one in it change places.
/// </summary>
public class UIUnitDragListItem : MonoBehaviour
{
    public const float ROW_HEIGHT = 100f;

    /// <summary>Raised with { the item, its unit, whether it is in the squad, its index } when a unit is picked.</summary>
    public static GalnovoAction OnUnitSelected;

    private Unit m_unit;
    public int m_currentIndex;

    public static UIUnitDragListItem Add(UIUnitSquad squad, Unit unit, int index)
    {
        GameObject button = squad.Panel.AddButton("UnitListItem_" + unit.unit_id, string.Empty, null);
        button.transform.localPosition = new Vector3(0, -index * ROW_HEIGHT, 0);
        UIUnitDragListItem item = button.AddComponent<UIUnitDragListItem>();
        item.m_unit = unit;
        item.m_currentIndex = index;
        item.ShowName();
        UIEventListener.Get(button).onClick = go =>
        {
            squad.SelectUnit(unit);
            OnUnitSelected.InvokeEvent(go, unit, item.IsInSquad(), index);
        };
        return item;
    }

    public Unit GetUnitData()
    {
        return m_unit;
    }

    public uint GetUnitID()
    {
        return m_unit.unit_id;
    }

    public bool IsInSquad()
    {
        return GameUtility.GetGamePlayer().GetSquadUnits().Contains(m_unit);
    }

    /// <summary>The unit's name, marked when the player has only its shards or when it is in the squad.</summary>
    private void ShowName()
    {
        GetComponentInChildren<UILabel>().text = (m_unit.is_aquired ? "" : "(shards) ") + m_unit.GetName() + (IsInSquad() ? " (squad)" : "");
    }

    void OnDrag(Vector2 delta)
    {
        int row = m_currentIndex - Mathf.RoundToInt(delta.y / ROW_HEIGHT);
        UIUnitDragListItem onto = transform.parent.GetComponentsInChildren<UIUnitDragListItem>().FirstOrDefault(item => item.m_currentIndex == row);
        if (onto != null && onto != this && GameUtility.GetGamePlayer().SwapSquadUnits(m_unit, onto.m_unit))
        {
            ShowName();
            onto.ShowName();
        }
    }
}
