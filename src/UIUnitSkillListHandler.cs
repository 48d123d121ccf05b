using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>The skills of the unit picked, each with its plus button to raise it.</summary>
public class UIUnitSkillListHandler : MonoBehaviour
{
    public static UIUnitSkillListHandler Open(GameObject squad, Unit unit)
    {
        UIUnitSkillListHandler list = squad.ReplaceChild("SkillList").AddComponent<UIUnitSkillListHandler>();
        foreach (uint skillId in unit.getMetaUnit().Skills)
        {
            UIUnitSkillItem.Add(list, unit, skillId);
        }
        list.gameObject.AddButton("CloseSkillListButton", "Close", go => Destroy(list.gameObject));
        return list;
    }
}

/// <summary>A skill of the unit: its level, and a plus button that takes taps while the skill can be raised.</summary>
public class UIUnitSkillItem : MonoBehaviour
{
    public GameObject GetSkillPlusButton { get; private set; }

    public bool IsSkillButtonColliderEnable
    {
        get { return GetSkillPlusButton.GetComponent<Collider>().enabled; }
    }

    public static void Add(UIUnitSkillListHandler list, Unit unit, uint skillId)
    {
        GameObject entry = list.gameObject.AddChild("Skill_" + skillId);
        UIUnitSkillItem item = entry.AddComponent<UIUnitSkillItem>();
        UILabel level = entry.AddLabel("Level", SkillText(unit, skillId, entry));
        item.GetSkillPlusButton = entry.AddButton("SkillPlusButton", "+", go =>
        {
            GamePlayer player = GameUtility.GetGamePlayer();
            player.UpgradeSkill(unit, skillId);
            level.text = SkillText(unit, skillId, entry);
            go.GetComponent<Collider>().enabled = player.CanUpgradeSkill(unit, skillId);
        });
        item.GetSkillPlusButton.GetComponent<Collider>().enabled = GameUtility.GetGamePlayer().CanUpgradeSkill(unit, skillId);
    }

    /// <summary>The skill's level and its description, with the values of that level.</summary>
    private static string SkillText(Unit unit, uint skillId, GameObject entry)
    {
        int skillLevel = unit.GetSkillLevel(skillId);
        return "Lv" + skillLevel + " " + new SkillDataParser(new UnitSkillObject(skillId, skillLevel), entry).GetProcessedValue();
    }
}
