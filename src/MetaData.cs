using System.Collections.Generic;
using System.Linq;
using EvbeDor;

// The meta records: one row of a table of the game's static data each, filled by name from the row's fields.

public enum ELEMENT_TYPE { NONE, FIRE, WATER, EARTH, AIR, ALL_ELEMENT }

public enum DUNGEON_TYPE { Normal, Elite }

public enum NotifType { None, Green, Red }

public class MBaseObject
{
    public uint ID;

    /// <summary>This record and the records it needs, so that their assets can be fetched together.</summary>
    public virtual List<MBaseObject> GetAllMetaObjects()
    {
        return new List<MBaseObject> { this };
    }
}

public class MCustomVariable : MBaseObject
{
    public string Value;
}

/// <summary>A unit's card: element, rarity, level cap, and its stats at level 1 with their gain per level.</summary>
public class MUnit : MBaseObject
{
    public uint DisplayUnit;
    public int UnitElement;
    public int RarityTier;
    public int MaxLevel;
    public int ExpCurve;
    public int HP, Atk, Def, Dex, Rec;
    public int HPGrowth, AtkGrowth, DefGrowth, DexGrowth, RecGrowth;
    public uint EvolveTo;
    public int EvolveCost;
    public uint[] EvolveMaterials = new uint[0];
    public uint[] Skills = new uint[0];
    public Attack_Type AttackType;
}

/// <summary>A unit's battle data: what it shows as and fights with.</summary>
public class MUnitData : MBaseObject
{
    public uint DisplayUnit;

    public override List<MBaseObject> GetAllMetaObjects()
    {
        List<MBaseObject> list = base.GetAllMetaObjects();
        MBaseObject unit = GameUtility.GetMetaManager().GetMetaObject(DisplayUnit, "unit_stats");
        if (unit != null)
        {
            list.Add(unit);
        }
        return list;
    }
}

public class MPlayerUnitData : MUnitData
{
    public int BaseRarity;
}

public class MMobUnitData : MUnitData
{
}

public class MSpecialUnit : MBaseObject
{
}

public class MParentZone : MBaseObject
{
    public enum DungeonType { Normal, Elite }

    public DungeonType Dungeon;
    public int Flag;
    public int Pack;

    /// <summary>The zone with its quests and what they need.</summary>
    public override List<MBaseObject> GetAllMetaObjects()
    {
        List<MBaseObject> list = base.GetAllMetaObjects();
        MetaTable<MLevelStats> quests = GameUtility.GetMetaManager().GetMetaTable("level_stats") as MetaTable<MLevelStats>;
        list.AddRange(quests.data.Values.Where(q => q.ParentZoneId == ID).SelectMany(q => q.GetAllMetaObjects()));
        return list;
    }
}

/// <summary>A quest: one node of a zone's map.</summary>
public class MLevelStats : MBaseObject
{
    public uint LevelId;
    public int NodeId;
    public int StartNode;
    public uint ParentZoneId;
    public uint UnlockLocationId;
    public int Energy;

    /// <summary>The quest with the monsters of its stages.</summary>
    public override List<MBaseObject> GetAllMetaObjects()
    {
        List<MBaseObject> list = base.GetAllMetaObjects();
        MetaTable<MStageData> stages = GameUtility.GetMetaManager().GetMetaTable("stage_data") as MetaTable<MStageData>;
        foreach (uint mob in stages.data.Values.Where(s => s.QuestId == ID).SelectMany(s => s.Mobs).Distinct())
        {
            MBaseObject meta = GameUtility.GetMetaManager().GetMetaObject(mob, "monster_data");
            if (meta != null)
            {
                list.AddRange(meta.GetAllMetaObjects());
            }
        }
        return list;
    }
}

public class MDungeonData : MBaseObject
{
    public DUNGEON_TYPE DungeonType;
    public int Chapter;
    public int Node;
    public uint LootTableRefId;

    public bool IsElite()
    {
        return DungeonType == DUNGEON_TYPE.Elite;
    }

    public bool IsNormal()
    {
        return DungeonType == DUNGEON_TYPE.Normal;
    }
}

/// <summary>Discounts in percent for a VIP rank.</summary>
public class MVIPData : MBaseObject
{
    public float EnhanceCost;
    public float EvolveCost;
}

public class MItemMaterial : MBaseObject
{
    public enum ItemType { None, Potion, Material }

    public int Type;
    public int StackCount;
    public int Value;
}

/// <summary>An equipment; Type 1 is a weapon, 2 an armour, 3 an accessory.</summary>
public class MItemEquipment : MBaseObject
{
    public int Type;
    public int StackCount;
    public float Atk, Def, Dex, Rec, CriticalChance, CriticalDamage, Dodge, HitAccuracy;
    public StatusData Injury = new StatusData(), Weakness = new StatusData(), Slow = new StatusData(), Sickness = new StatusData(),
        Blind = new StatusData(), Cripple = new StatusData(), Poison = new StatusData(), Stun = new StatusData(),
        Silence = new StatusData(), Burn = new StatusData();
    public float ResistInjury, ResistWeakness, ResistSlow, ResistSickness, ResistBlind, ResistCripple, ResistPoison, ResistStun,
        ResistSilence, ResistBurn, ResistConfuse;
}

/// <summary>A status that a piece of gear puts on the units its wearer strikes: its value, turns and chance.</summary>
public class StatusData
{
    public float m_value;
    public int m_turn;
    public float m_chance;
}

public class MEvolutionMaterial : MBaseObject
{
}

public class MMaterialRequestData : MBaseObject
{
    public uint MaterialId;
    public int Amount;
}

/// <summary>A crafting recipe: the equipment it makes and the materials it takes.</summary>
public class MItemRecipe : MBaseObject
{
    public uint ItemId;
    public Dictionary<string, MMaterialRequestData> materialRequest;

    /// <summary>Green when the player holds every material, Red when only some, None when none.</summary>
    public NotifType GetNotifType()
    {
        int held = materialRequest.Values.Count(m => GameUtility.GetGamePlayer().GetItemAmount(m.MaterialId) >= m.Amount);
        return held == materialRequest.Count ? NotifType.Green : held > 0 ? NotifType.Red : NotifType.None;
    }
}

public class MComboData : MBaseObject
{
    public ELEMENT_TYPE ComboElement1;
    public ELEMENT_TYPE ComboElement2;
    public ELEMENT_TYPE ComboElement3;
}

public class MSkillSubGroup : MBaseObject
{
}

/// <summary>A skill: its MP, "base;perLevel", and its steps.</summary>
public class MUnitSkillData : MBaseObject
{
    public string MP = "0;0";
    public SkillBaseData baseData = new SkillBaseData();
}

/// <summary>When a unit's AI casts one of its skills (unit_stats id, skill id).</summary>
public class MUnitAI : MBaseObject
{
    public uint UnitId;
    public uint SkillId;
    public int TargetIndex = -1;
    public UnitAIConditionData[] Conditions = new UnitAIConditionData[0];
}

/// <summary>A stage of a quest: its monsters by formation slot (0 for an empty slot), their level, and its kind.</summary>
public class MStageData : MBaseObject
{
    public uint QuestId;
    public StageType StageType;
    public uint[] Mobs = new uint[0];
    public int MobLevel = 1;
}

public class MStoryTellingData : MBaseObject
{
    public uint DialogLocationId;
}

/// <summary>A row of a loot group: an item, or a unit's shards, and how many.</summary>
public class MItemLoot : MBaseObject
{
    public uint GroupId;
    public long ItemId;
    public int Amount = 1;
}

/// <summary>A vortex: the quest (its ID) of a kind and difficulty, open from the kind's level; its win gives its loot group and gold.</summary>
public class MVortexData : MBaseObject
{
    public VortexType VortexType;
    public string Difficulty;
    public uint LootTableRefId;
    public int Gold;

    public int UnlockLevel
    {
        get
        {
            return VortexType == VortexType.Evolve ? GameUtility.GetUnlockVortexEvolveLevel(VortexType)
                : VortexType == VortexType.Exp ? GameUtility.GetUnlockVortexExpLevel(VortexType) : GameUtility.GetUnlockVortexGoldLevel(VortexType);
        }
    }
}

public class MMasterLoot : MBaseObject
{
}

public class MDailyLoginReward : MBaseObject
{
    public enum DailyLoginRewardType { Gold, Gem, Unit }

    public DailyLoginRewardType RewardType;
    public uint RewardAmount;
}

public class MCraftingBuilding : MBaseObject
{
}

/// <summary>One level of a crafting building.</summary>
public class MCraftingBuildingData : MBaseObject
{
    public long building_id;
    public int level;

    public static int CompareBuildings(MCraftingBuildingData a, MCraftingBuildingData b)
    {
        return a.level.CompareTo(b.level);
    }
}

public class MResourceBuildingsData : MBaseObject
{
    public long building_id;
    public int level;
}

/// <summary>One player level: the experience it needs and what it allows.</summary>
public class MPlayerExp : MBaseObject
{
    public int Exp;
    public int MaxEnergy;
    public int FriendLimit;
}

public class MShopPackInfo : MBaseObject
{
    public string ProductId;
    public float Price;
}

public class MAchievementData : MBaseObject
{
    public enum AchievementType { UpgradeCraftingBuilding, UpgradeAnyVillageBuilding, UpgradeAllVillageBuilding }
}
