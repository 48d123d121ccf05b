/*
 * Holds the saved state of owned units, items and equipment, each turning into and out of a
 * dictionary. A unit's level is not stored but worked out from its experience through the meta
 * unit's quadratic curve. AddExp adds the per-level stat growth for every level crossed into the
 * *_gained fields, and the total-stat getters add those to the meta base. Equipment and Item read
 * their stats from meta data by id each time they are asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;

/// <summary>
/// A unit the player owns: its meta id, its own id among the player's units, its experience and the stats it
/// gained by levelling, and what it has equipped.
/// </summary>
public class Unit : StateObject
{
    /// <summary>
    /// unit_id, not ID, is what the meta, name and shard lookups use.
    /// </summary>
    public uint ID;
    public uint unit_id;
    public int exp;
    public int hp_gained;
    public int attack_gained;
    public int def_gained;
    public int dex_gained;
    public int recovery_gained;
    public bool is_locked;
    public bool is_aquired;
    public int shards;
    public int promotion;
    public Dictionary<string, int> skill_levels = new Dictionary<string, int>();
    public List<Equipment> equipment = new List<Equipment>();

    /// <summary>The highest promotion.</summary>
    public const int MAX_PROMOTION = 11;

    /// <summary>The level a skill can be raised to.</summary>
    public const int MAX_SKILL_LEVEL = 5;

    public Unit()
    {
    }

    public Unit(uint unitId)
    {
        unit_id = unitId;
    }

    public MUnit getMetaUnit()
    {
        // Looked up by unit_id in the unit_stats meta table; the as cast gives null if the object
        // found is not an MUnit.
        return GameUtility.GetMetaManager().GetMetaObject(unit_id, "unit_stats") as MUnit;
    }

    /// <summary>The unit's name in the player's language.</summary>
    public string GetName()
    {
        // The localized text key is built by putting unit_id into UNIT_NAME_TEXT.
        return Service.Get<LocalizationService>().GetLocalizedText(string.Format(LocalizationConstant.UNIT_NAME_TEXT, unit_id), null);
    }

    public MUnitData getMetaUnitData()
    {
        return GameUtility.GetUnitData(unit_id);
    }

    public List<MBaseObject> GetAllMetaObjects()
    {
        List<MBaseObject> list = new List<MBaseObject>();
        MUnitData data = getMetaUnitData();
        // Gives an empty list when the unit has no meta data.
        if (data != null)
        {
            list.AddRange(data.GetAllMetaObjects());
        }
        return list;
    }

    /// <summary>The experience a unit needs to reach a level.</summary>
    public int GetLevelXP(int level)
    {
        // The requirement grows with the square of the levels above 1. With an ExpCurve of 100,
        // level 1 needs 0, level 2 needs 100, level 3 needs 400 and level 4 needs 900.
        return getMetaUnit().ExpCurve * (level - 1) * (level - 1);
    }

    public int GetCurrentLevel()
    {
        MUnit meta = getMetaUnit();
        int level = 1;
        // Climbs while the next level's threshold is reached, stopping at MaxLevel. With ExpCurve
        // 100 and 450 exp, levels 2 and 3 pass (100, 400) and level 4 (900) stops the climb, so
        // the result is 3.
        while (level < meta.MaxLevel && GetLevelXP(level + 1) <= exp)
        {
            level++;
        }
        return level;
    }

    public bool IsMaxLevel()
    {
        return GetCurrentLevel() >= getMetaUnit().MaxLevel;
    }

    /// <summary>Adds experience, with the stats of every level it reaches; true when the unit levelled up.</summary>
    public bool AddExp(int amount)
    {
        int before = GetCurrentLevel();
        // Experience is capped at the threshold of the maximum level, so any experience beyond the
        // cap is lost.
        exp = Math.Min(exp + amount, GetLevelXP(getMetaUnit().MaxLevel));
        int after = GetCurrentLevel();
        // Each level crossed adds its growth once: going from level 1 to 3 adds the growth of
        // levels 2 and 3, and crossing no level adds nothing.
        for (int level = before + 1; level <= after; level++)
        {
            hp_gained += GetHPAtLevel(level);
            attack_gained += GetAtkAtLevel(level);
            def_gained += GetDefAtLevel(level);
            dex_gained += GetDexAtLevel(level);
            recovery_gained += GetRecAtLevel(level);
        }
        return after > before;
    }

    public bool isCanPromote
    {
        // Promotion runs up to MAX_PROMOTION, so a unit at 11 can't be promoted further.
        get { return is_aquired && promotion < MAX_PROMOTION; }
    }

    /// <summary>A unit at its maximum level that evolves into another.</summary>
    public bool isCanEvolve
    {
        get { return is_aquired && !IsMaxEvolve() && IsMaxLevel(); }
    }

    /// <summary>A unit not yet owned whose shards are enough to summon it.</summary>
    public bool isCanSummon
    {
        // Compared with the shard amount that GameUtility gives for this unit_id.
        get { return !is_aquired && shards >= GameUtility.GetShardAmount(unit_id); }
    }

    public bool IsMaxEvolve()
    {
        // An EvolveTo of 0 means the meta unit has nothing to evolve into.
        return getMetaUnit().EvolveTo == 0;
    }

    public int GetSkillLevel(uint skillId)
    {
        int level;
        // Keys are the skill id as a string; a skill missing from the map counts as level 1.
        return skill_levels.TryGetValue(skillId.ToString(), out level) ? level : 1;
    }

    public Equipment GetWeapon()
    {
        // Gives the first equipment whose meta type is Weapon, or null when there is none.
        return equipment.FirstOrDefault(e => e.getMetaEquipment().Type == (int)EquipmentType.Weapon);
    }

    /// <summary>Takes an equipment off the unit, back into the player's inventory.</summary>
    public void RemoveItem(uint equipmentId)
    {
        // An id that is not on the unit does nothing; otherwise the piece moves to the player's
        // inventory and the player is marked dirty.
        Equipment item = equipment.FirstOrDefault(e => e.equipmentId == equipmentId);
        if (item != null)
        {
            equipment.Remove(item);
            GameUtility.GetGamePlayer().equipment_inventory.Add(item);
            GameUtility.GetGamePlayer().IsDirty = true;
        }
    }

    // The stats a unit gains on reaching a level.
    public int GetHPAtLevel(int level) { return getMetaUnit().HPGrowth; }
    /// <summary>
    /// None of these uses its level argument: each returns the meta unit's flat growth, so every
    /// level adds the same amount.
    /// </summary>
    public int GetAtkAtLevel(int level) { return getMetaUnit().AtkGrowth; }
    public int GetDefAtLevel(int level) { return getMetaUnit().DefGrowth; }
    public int GetDexAtLevel(int level) { return getMetaUnit().DexGrowth; }
    public int GetRecAtLevel(int level) { return getMetaUnit().RecGrowth; }

    /// <summary>
    /// Each total is the meta base plus what levelling added; promotion and equipment are not part
    /// of it.
    /// </summary>
    public int GetTotalHP() { return getMetaUnit().HP + hp_gained; }
    public int GetTotalAttack() { return getMetaUnit().Atk + attack_gained; }
    public int GetTotalRecovery() { return getMetaUnit().Rec + recovery_gained; }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> info = base.ToDict();
        info.Add("ID", ID);
        info.Add("unit_id", unit_id);
        info.Add("exp", exp);
        info.Add("hp_gained", hp_gained);
        info.Add("attack_gained", attack_gained);
        info.Add("def_gained", def_gained);
        info.Add("dex_gained", dex_gained);
        info.Add("recovery_gained", recovery_gained);
        info.Add("is_locked", is_locked);
        info.Add("is_aquired", is_aquired);
        info.Add("shards", shards);
        info.Add("promotion", promotion);
        // Copied so later changes to skill_levels don't reach the saved dictionary.
        info.Add("skill_levels", new Dictionary<string, int>(skill_levels));
        info.Add("equipment", ToList(equipment));
        return info;
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        ID = info.Get<uint>("ID");
        unit_id = info.Get<uint>("unit_id");
        exp = info.Get<int>("exp");
        hp_gained = info.Get<int>("hp_gained");
        attack_gained = info.Get<int>("attack_gained");
        def_gained = info.Get<int>("def_gained");
        dex_gained = info.Get<int>("dex_gained");
        recovery_gained = info.Get<int>("recovery_gained");
        is_locked = info.Get<bool>("is_locked");
        is_aquired = info.Get<bool>("is_aquired");
        shards = info.Get<int>("shards");
        promotion = info.Get<int>("promotion");
        DictionaryExtended skills = new DictionaryExtended(info.Get<Dictionary<string, object>>("skill_levels"));
        // Rebuilt as a new dictionary with each value read through Get<int>, replacing any levels
        // held before.
        skill_levels = skills.Keys.ToDictionary(k => k, k => skills.Get<int>(k));
        equipment = FromList<Equipment>(info, "equipment");
    }
}

/// <summary>A stack of one material or potion.</summary>
public class Item : StateObject
{
    public uint itemId;
    public int amount;

    public MItemMaterial getItemMaterial()
    {
        return GameUtility.GetItemData((int)itemId);
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> info = base.ToDict();
        // Item saves under the short keys iId and amt.
        info.Add("iId", itemId);
        info.Add("amt", amount);
        return info;
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        itemId = info.Get<uint>("iId");
        amount = info.Get<int>("amt");
    }
}

/// <summary>One piece of equipment.</summary>
public class Equipment : StateObject
{
    public uint equipmentId;

    public MItemEquipment getMetaEquipment()
    {
        return GameUtility.GetEquipmentData((int)equipmentId);
    }

    // What the gear gives its wearer in battle: stats, the statuses it puts on the units struck, and resistances.
    public float Atk { get { return getMetaEquipment().Atk; } }
    /// <summary>
    /// Every getter looks up the meta equipment by id again on each read.
    /// </summary>
    public float Def { get { return getMetaEquipment().Def; } }
    public float Dex { get { return getMetaEquipment().Dex; } }
    public float Rec { get { return getMetaEquipment().Rec; } }
    public float CriticalChance { get { return getMetaEquipment().CriticalChance; } }
    public float CriticalDamage { get { return getMetaEquipment().CriticalDamage; } }
    public float Dodge { get { return getMetaEquipment().Dodge; } }
    public float HitAccuracy { get { return getMetaEquipment().HitAccuracy; } }
    public StatusData Injury { get { return getMetaEquipment().Injury; } }
    public StatusData Weakness { get { return getMetaEquipment().Weakness; } }
    public StatusData Slow { get { return getMetaEquipment().Slow; } }
    public StatusData Sickness { get { return getMetaEquipment().Sickness; } }
    public StatusData Blind { get { return getMetaEquipment().Blind; } }
    public StatusData Cripple { get { return getMetaEquipment().Cripple; } }
    public StatusData Poison { get { return getMetaEquipment().Poison; } }
    public StatusData Stun { get { return getMetaEquipment().Stun; } }
    public StatusData Silence { get { return getMetaEquipment().Silence; } }
    public StatusData Burn { get { return getMetaEquipment().Burn; } }
    public float ResistInjury { get { return getMetaEquipment().ResistInjury; } }
    public float ResistWeakness { get { return getMetaEquipment().ResistWeakness; } }
    public float ResistSlow { get { return getMetaEquipment().ResistSlow; } }
    public float ResistSickness { get { return getMetaEquipment().ResistSickness; } }
    public float ResistBlind { get { return getMetaEquipment().ResistBlind; } }
    public float ResistCripple { get { return getMetaEquipment().ResistCripple; } }
    public float ResistPoison { get { return getMetaEquipment().ResistPoison; } }
    public float ResistStun { get { return getMetaEquipment().ResistStun; } }
    public float ResistSilence { get { return getMetaEquipment().ResistSilence; } }
    public float ResistBurn { get { return getMetaEquipment().ResistBurn; } }
    public float ResistConfuse { get { return getMetaEquipment().ResistConfuse; } }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> info = base.ToDict();
        info.Add("eId", equipmentId);
        return info;
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        equipmentId = info.Get<uint>("eId");
    }
}
