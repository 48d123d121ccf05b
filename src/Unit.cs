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
    public List<Equipment> equipment = new List<Equipment>();

    public Unit()
    {
    }

    public Unit(uint unitId)
    {
        unit_id = unitId;
    }

    public MUnit getMetaUnit()
    {
        return GameUtility.GetMetaManager().GetMetaObject(unit_id, "unit_stats") as MUnit;
    }

    public MUnitData getMetaUnitData()
    {
        return GameUtility.GetUnitData(unit_id);
    }

    public List<MBaseObject> GetAllMetaObjects()
    {
        List<MBaseObject> list = new List<MBaseObject>();
        MUnitData data = getMetaUnitData();
        if (data != null)
        {
            list.AddRange(data.GetAllMetaObjects());
        }
        return list;
    }

    /// <summary>The experience a unit needs to reach a level.</summary>
    public int GetLevelXP(int level)
    {
        return getMetaUnit().ExpCurve * (level - 1) * (level - 1);
    }

    public int GetCurrentLevel()
    {
        MUnit meta = getMetaUnit();
        int level = 1;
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

    // The stats a unit gains on reaching a level.
    public int GetHPAtLevel(int level) { return getMetaUnit().HPGrowth; }
    public int GetAtkAtLevel(int level) { return getMetaUnit().AtkGrowth; }
    public int GetDefAtLevel(int level) { return getMetaUnit().DefGrowth; }
    public int GetDexAtLevel(int level) { return getMetaUnit().DexGrowth; }
    public int GetRecAtLevel(int level) { return getMetaUnit().RecGrowth; }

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
