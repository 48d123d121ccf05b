using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using EvbeDor;
using JsonFx.Json;

/// <summary>
/// The game's static data: tables of meta records by name, each record keyed by its id. FromDict reads tables given
/// as arrays of rows (the shipped data file and the server's files_data); UpdateData merges newer rows in, and the
/// fetched updates are kept in the data folder for the next runs.
/// </summary>
public class MetaManager
{
    /// <summary>Raised the frame after fetched meta data was taken in.</summary>
    public static event Action OnMetaUpdated;

    private readonly Dictionary<string, MetaTableBase> m_tables = new Dictionary<string, MetaTableBase>();

    /// <summary>The rows that FromDict read, by table.</summary>
    private readonly Dictionary<string, object[]> m_rows = new Dictionary<string, object[]>();

    /// <summary>The rows of each update that UpdateData took in, in order: kept in the data folder once fetched.</summary>
    private readonly List<Dictionary<string, object[]>> m_updates = new List<Dictionary<string, object[]>>();

    private static string UpdatesFile
    {
        get { return LocalPath.DataPath + "meta_updates.json"; }
    }

    /// <summary>The record class of a table's rows, or null for a table the game doesn't read.</summary>
    protected virtual Type RecordType(string tableName)
    {
        return null;
    }

    public virtual void FromDict(DictionaryExtended info)
    {
        foreach (string tableName in info.Keys)
        {
            Type recordType = RecordType(tableName);
            if (recordType == null)
            {
                D.Warn("[MetaManager] unknown table " + tableName);
                continue;
            }
            MetaTableBase table = MetaTableBase.Create(recordType);
            foreach (object row in info.Get<object[]>(tableName) ?? new object[0])
            {
                table.Add((MBaseObject)JsonReader.Deserialize(JsonWriter.Serialize(row), recordType));
            }
            m_tables[tableName] = table;
            m_rows[tableName] = info.Get<object[]>(tableName);
        }
    }

    public MetaTableBase GetMetaTable(string tableName)
    {
        MetaTableBase table;
        return m_tables.TryGetValue(tableName, out table) ? table : null;
    }

    public MBaseObject GetMetaObject(long id, string tableName)
    {
        MetaTableBase table = GetMetaTable(tableName);
        return table != null ? table.Find(id.ToString()) : null;
    }

    /// <summary>Takes in the rows of another manager's tables; true when there was any.</summary>
    public bool UpdateData(MetaManager data)
    {
        bool updated = false;
        foreach (KeyValuePair<string, MetaTableBase> pair in data.m_tables)
        {
            MetaTableBase table = GetMetaTable(pair.Key);
            if (table == null)
            {
                m_tables[pair.Key] = pair.Value;
            }
            else
            {
                table.AddAll(pair.Value);
            }
            updated = true;
        }
        m_updates.Add(data.m_rows);
        return updated;
    }

    /// <summary>Keeps the updates taken in so far in the data folder, and tells of the fetched data.</summary>
    public void InformMetaFetched()
    {
        Directory.CreateDirectory(LocalPath.DataPath);
        File.WriteAllText(UpdatesFile, JsonWriter.Serialize(m_updates));
        Task.Create(RaiseMetaUpdated());
    }

    /// <summary>Takes in the updates kept by earlier runs.</summary>
    public void LoadKeptUpdates()
    {
        if (!File.Exists(UpdatesFile))
        {
            return;
        }
        foreach (Dictionary<string, object> update in JsonReader.Deserialize<Dictionary<string, object>[]>(File.ReadAllText(UpdatesFile)))
        {
            MetaManager data = (MetaManager)Activator.CreateInstance(GetType());
            data.FromDict(new DictionaryExtended(update));
            UpdateData(data);
        }
    }

    private IEnumerator RaiseMetaUpdated()
    {
        yield return null;
        if (OnMetaUpdated != null)
        {
            OnMetaUpdated();
        }
    }
}

/// <summary>The tables that the game reads, and the record class of each.</summary>
public class GameMetaManager : MetaManager
{
    private static readonly Dictionary<string, Type> s_recordTypes = new Dictionary<string, Type>
    {
        { "game_variables", typeof(MCustomVariable) },
        { "recipe_list_data", typeof(MItemRecipe) },
        { "dungeon_stats", typeof(MDungeonData) },
        { "unit_data", typeof(MPlayerUnitData) },
        { "monster_data", typeof(MMobUnitData) },
        { "unit_stats", typeof(MUnit) },
        { "special_unit_xp", typeof(MSpecialUnit) },
        { "parent_zone", typeof(MParentZone) },
        { "level_stats", typeof(MLevelStats) },
        { "vip_info", typeof(MVIPData) },
        { "shop_pack_info", typeof(MShopPackInfo) },
        { "items_data", typeof(MItemMaterial) },
        { "evo_material_list", typeof(MEvolutionMaterial) },
        { "equipment_data", typeof(MItemEquipment) },
        { "combo_master_list", typeof(MComboData) },
        { "skill_sub_group", typeof(MSkillSubGroup) },
        { "unit_skill_data", typeof(MUnitSkillData) },
        { "unit_ai", typeof(MUnitAI) },
        { "stage_data", typeof(MStageData) },
        { "npc_dialog", typeof(MStoryTellingData) },
        { "loot_data", typeof(MItemLoot) },
        { "vortex_data", typeof(MVortexData) },
        { "daily_login_thirty_day", typeof(MDailyLoginReward) },
        { "buildings", typeof(MCraftingBuilding) },
        { "buildings_data", typeof(MCraftingBuildingData) },
        { "resource_buildings_data", typeof(MResourceBuildingsData) },
        { "player_xp_data", typeof(MPlayerExp) },
    };

    protected override Type RecordType(string tableName)
    {
        Type type;
        return s_recordTypes.TryGetValue(tableName, out type) ? type : null;
    }
}

namespace EvbeDor
{
    public abstract class MetaTableBase
    {
        public static MetaTableBase Create(Type recordType)
        {
            return (MetaTableBase)Activator.CreateInstance(typeof(MetaTable<>).MakeGenericType(recordType));
        }

        public abstract void Add(MBaseObject record);

        public abstract MBaseObject Find(string id);

        public abstract void AddAll(MetaTableBase other);
    }

    /// <summary>One table: its records by id.</summary>
    public class MetaTable<T> : MetaTableBase where T : MBaseObject
    {
        public Dictionary<string, T> data = new Dictionary<string, T>();

        public override void Add(MBaseObject record)
        {
            data[record.ID.ToString()] = (T)record;
        }

        public override MBaseObject Find(string id)
        {
            T record;
            return data.TryGetValue(id, out record) ? record : null;
        }

        public override void AddAll(MetaTableBase other)
        {
            foreach (T record in ((MetaTable<T>)other).data.Values)
            {
                Add(record);
            }
        }
    }
}
