/*
 * Builds the level-up page in code: a label for the picked unit, a button per acquired unit, a
 * button per potion in the inventory, and a close button. A unit button calls SelectUnit. A potion
 * button calls UsePotion, which gives the potion to the picked unit through the game player,
 * refreshes the label and every UnitSoloDisplay, and raises OnTutorialUnitLevelUp.
 */
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// The level-up page: pick one of the owned units, then give it potions. Each potion raises OnTutorialUnitLevelUp
/// with whether the unit levelled up.
/// </summary>
public class UILevelUpPageHandler : MonoBehaviour
{
    public static GalnovoAction OnTutorialUnitLevelUp;

    private Unit m_unit;
    private UILabel m_unitLabel;

    public UIPotionListHandler GetPotionList { get; private set; }

    public static UILevelUpPageHandler Open(GameObject squad)
    {
        // Builds the page as a new child named LevelUpPage under the squad; Awake fills in its
        // contents as the component is added.
        return squad.ReplaceChild("LevelUpPage").AddComponent<UILevelUpPageHandler>();
    }

    void Awake()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        m_unitLabel = gameObject.AddLabel("SelectedUnit", string.Empty);
        GameObject units = gameObject.AddChild("LevelUpUnits");
        units.AddComponent<UnitSelectLayerHandler>();
        foreach (Unit unit in player.GetAllUnits().Values)
        {
            // Units not yet acquired get no button.
            if (unit.is_aquired)
            {
                UIUnitDragLevelUpListItem.Add(units, unit, this);
            }
        }
        GetPotionList = new UIPotionListHandler();
        GameObject potions = gameObject.AddChild("Potions");
        foreach (Item potion in player.GetItemsFromInventory(MItemMaterial.ItemType.Potion))
        {
            GetPotionList.Add(UIPotionItemHandler.Add(potions, potion, this));
        }
        // Closing destroys the whole page.
        gameObject.AddButton("CloseLevelUpButton", "Close", go => Destroy(gameObject));
    }

    public void SelectUnit(Unit unit)
    {
        m_unit = unit;
        m_unitLabel.text = string.Format("{0} Lv{1} Exp {2}", unit.GetName(), unit.GetCurrentLevel(), unit.exp);
    }

    /// <summary>Gives a potion to the unit picked.</summary>
    public void UsePotion(Item potion)
    {
        // With no unit picked yet, a tap does nothing and no event is raised.
        if (m_unit == null)
        {
            return;
        }
        bool levelledUp = GameUtility.GetGamePlayer().UsePotion(m_unit, potion);
        // Calling SelectUnit again rewrites the label with the unit's new level and experience.
        SelectUnit(m_unit);
        foreach (UnitSoloDisplay detail in FindObjectsOfType<UnitSoloDisplay>())
        {
            detail.Refresh();
        }
        if (levelledUp)
        {
            UIUnitEnhanceSuccess.Open(gameObject, m_unit);
        }
        // Raised on every potion given, with false when the level stayed the same.
        OnTutorialUnitLevelUp.InvokeEvent(levelledUp);
    }
}

/// <summary>A unit on the level-up page: a tap picks it.</summary>
public class UIUnitDragLevelUpListItem : MonoBehaviour
{
    private Unit m_unit;

    public static void Add(GameObject list, Unit unit, UILevelUpPageHandler page)
    {
        GameObject button = list.AddButton("LevelUpUnit_" + unit.unit_id, unit.GetName(), go => page.SelectUnit(unit));
        // The unit is also kept on the button so GetUnitData can return it.
        button.AddComponent<UIUnitDragLevelUpListItem>().m_unit = unit;
    }

    public Unit GetUnitData()
    {
        return m_unit;
    }
}

/// <summary>The potions shown on the level-up page.</summary>
public class UIPotionListHandler
{
    private readonly List<UIPotionItemHandler> m_items = new List<UIPotionItemHandler>();

    public void Add(UIPotionItemHandler item)
    {
        m_items.Add(item);
    }

    public UIPotionItemHandler GetPotionItemByIndex(int index)
    {
        // An index past the end gives null instead of throwing.
        return index < m_items.Count ? m_items[index] : null;
    }
}

/// <summary>A potion of the level-up page: a tap gives one to the unit picked.</summary>
public class UIPotionItemHandler : MonoBehaviour
{
    public static UIPotionItemHandler Add(GameObject list, Item potion, UILevelUpPageHandler page)
    {
        GameObject button = list.AddButton("Potion_" + potion.itemId, "Potion x" + potion.amount, null);
        UIEventListener.Get(button).onClick = go =>
        {
            page.UsePotion(potion);
            // Reads potion.amount again after the use, so the label shows the count as it stands
            // then.
            button.transform.Find("Label").GetComponent<UILabel>().text = "Potion x" + potion.amount;
        };
        return button.AddComponent<UIPotionItemHandler>();
    }
}
