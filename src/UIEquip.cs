using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>The equipment of the inventory, to put on the unit picked.</summary>
public class UIEquip : MonoBehaviour
{
    public static UIEquip Open(GameObject squad, Unit unit)
    {
        UIEquip page = squad.ReplaceChild("Equip").AddComponent<UIEquip>();
        foreach (Equipment item in GameUtility.GetGamePlayer().equipment_inventory)
        {
            UIEquipmentDragListItem.Add(page, unit, item);
        }
        page.gameObject.AddButton("CloseEquipButton", "Close", go => Destroy(page.gameObject));
        return page;
    }
}

/// <summary>An equipment of the inventory: its equip button puts it on the unit.</summary>
public class UIEquipmentDragListItem : MonoBehaviour
{
    public GameObject getEquipButton { get; private set; }

    public static void Add(UIEquip page, Unit unit, Equipment item)
    {
        UIEventListener.VoidDelegate equip = go =>
        {
            GameUtility.GetGamePlayer().Equip(unit, item);
            Destroy(page.gameObject);
            page.transform.parent.GetComponent<UIUnitSquad>().Refresh();
        };
        // Tapping the item equips it, as dragging it onto the unit does; so does its button.
        GameObject entry = page.gameObject.AddButton("Equipment_" + item.equipmentId, "Equipment " + item.equipmentId, equip);
        UIEquipmentDragListItem listItem = entry.AddComponent<UIEquipmentDragListItem>();
        listItem.getEquipButton = entry.AddButton("EquipButton", "Equip", equip);
    }
}
