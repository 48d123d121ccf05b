using System.Collections.Generic;
using System.Linq;
using EvbeDor;

// The smaller parts of the player's state, and the records that the server sends about them.

namespace EvbeDor
{
    public enum TYPE_SOCIAL { NONE, FACEBOOK }
}

public enum BuildingType { BuildingTypeCrafting, BuildingTypeResource }

/// <summary>The equipment types, as MItemEquipment.Type numbers them.</summary>
public enum EquipmentType { None, Weapon, Armor, Accessory }

public enum EQUIP_TYPE { ALL, WEAPON, ARMOR, ACCESSORY }

public enum FILTER_TYPE { ALL }

public enum VortexType { Evolve, Exp, Gold }

public enum ShopState { Gem, Bundle }

public enum Consumable { kConsumable, kNonConsumable }

public enum InboxBroadcastLinkType { Main, Event, Gacha, Bundle, Premium, UrlExternal }

/// <summary>A village building and its level, from 1.</summary>
public class Building : StateObject
{
    public uint buildingId;
    public int buildingLevel = 1;
    public BuildingType buildingType;

    public Building()
    {
    }

    public Building(uint b_id)
    {
        buildingId = b_id;
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> info = base.ToDict();
        info.Add("bId", buildingId);
        info.Add("lvl", buildingLevel);
        return info;
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        buildingId = info.Get<uint>("bId");
        buildingLevel = info.Get<int>("lvl");
    }
}

/// <summary>A zone the player has reached: the furthest quest reached in it and the quest picked now.</summary>
public class ParentZone : StateObject
{
    public uint zone_id;
    public uint reached_quest_id;
    public uint current_quest_id;

    public void ChangeQuestID(uint questId)
    {
        current_quest_id = questId;
    }

    /// <summary>The zone's quests: all of them, or only those up to the furthest reached.</summary>
    public List<MLevelStats> GetZoneQuests(bool all)
    {
        MetaTable<MLevelStats> table = GameUtility.GetMetaManager().GetMetaTable("level_stats") as MetaTable<MLevelStats>;
        return table.data.Values.Where(q => q.ParentZoneId == zone_id && (all || q.ID <= reached_quest_id)).ToList();
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> info = base.ToDict();
        info.Add("zId", zone_id);
        info.Add("reached", reached_quest_id);
        info.Add("current", current_quest_id);
        return info;
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        zone_id = info.Get<uint>("zId");
        reached_quest_id = info.Get<uint>("reached");
        current_quest_id = info.Get<uint>("current");
    }
}

/// <summary>A combo the player knows.</summary>
public class ComboData : StateObject
{
    public uint comboId;

    public MComboData GetComboMeta()
    {
        return GameUtility.GetMetaManager().GetMetaObject(comboId, "combo_master_list") as MComboData;
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> info = base.ToDict();
        info.Add("cId", comboId);
        return info;
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        comboId = info.Get<uint>("cId");
    }
}

/// <summary>A quest's battle.</summary>
public class BattleData
{
    public uint qid;

    /// <summary>How the battle ended, once it has.</summary>
    public StageResult result;

    /// <summary>Where the player left the quest's battle, to resume it.</summary>
    public BattleResumeData resumeData;

    public BattleData(uint questId)
    {
        qid = questId;
    }

    /// <summary>A quest left in the middle, read back with the saved player.</summary>
    private BattleData()
    {
    }

    public MLevelStats GetLevelStats()
    {
        return GameUtility.GetMetaManager().GetMetaObject(qid, "level_stats") as MLevelStats;
    }

    public bool IsCleared()
    {
        return GameUtility.GetGamePlayer().GetPlayerHistory("level_stats", qid) != null;
    }

    /// <summary>Clears a quest without fighting it, with the stars it was cleared with before.</summary>
    public StageResult FinishBattleByPass()
    {
        StageResult result = new StageResult { qid = qid, stars = GameUtility.GetDungeonClearedStars(qid) };
        GameUtility.GetGamePlayer().RecordQuestCleared(qid, result.stars);
        return result;
    }
}

/// <summary>How a quest ended.</summary>
public class StageResult
{
    public uint qid;
    public bool victory;
    public int stars;
    public int gold;
    public int exp;
    public List<MItemLoot> loot = new List<MItemLoot>();
}

public class PVPFormation
{
    public List<Unit> current_formation_units;
}

public class PVPOpponent
{
    public string opponent_id;
    public PVPFormation opponent_formation;
}

/// <summary>The arena as the server last described it.</summary>
public class PVPData
{
    public List<PVPOpponent> matching_list;
}

/// <summary>Where a unit can be found: a dungeon, whether it is open, elite, and its stars.</summary>
public class HowToGetData
{
    public uint dungeonId;
    public bool isUnlocked;
    public bool isElite;
    public int clearedStars;

    public HowToGetData(uint dungeonId, bool isUnlocked, bool isElite, int clearedStars)
    {
        this.dungeonId = dungeonId;
        this.isUnlocked = isUnlocked;
        this.isElite = isElite;
        this.clearedStars = clearedStars;
    }
}

public class InboxGiftObject
{
    public string type;
    public int key;
}

/// <summary>A message of the inbox, with its gifts.</summary>
public class InboxObject
{
    public List<InboxGiftObject> Gift;
}

/// <summary>One thing a summon gave.</summary>
public class GachaItem
{
    public int Type;
    public uint ID;
    public int Quantity;
}

/// <summary>A summon that the gacha screen offers.</summary>
public class Gacha
{
    public int GachaDataID;
}

/// <summary>The best value reached for each achievement action and target.</summary>
public class AchievementManager : StateObject
{
    private Dictionary<string, int> m_progress = new Dictionary<string, int>();

    public void AchievementActionCompleted(MAchievementData.AchievementType type, uint targetId, int value)
    {
        string key = type + "_" + targetId;
        int best;
        if (!m_progress.TryGetValue(key, out best) || value > best)
        {
            m_progress[key] = value;
            D.Log("[Achievement] " + key + " reached " + value);
        }
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> info = base.ToDict();
        foreach (KeyValuePair<string, int> pair in m_progress)
        {
            info.Add(pair.Key, pair.Value);
        }
        return info;
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        m_progress = info.Keys.ToDictionary(k => k, k => info.Get<int>(k));
    }
}
