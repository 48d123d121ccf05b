/*
 * Keeps the whole state of one player in private fields and public lists. Game actions change that
 * state, such as spending energy or gold, giving loot, and promoting, evolving or summoning units,
 * and each sets IsDirty when the change should be saved. Costs, levels and loot come from game
 * data tables read through GameUtility.GetMetaManager(). Energy is never ticked: it is stored as a
 * count and a timestamp and worked out on each read. ToDict writes every field under a string key
 * and FromDict reads the same keys back, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using EvbeDor.Analytics;
using JsonFx.Json;

/// <summary>
/// The player's whole game state: progress, units, inventory, village, zones, friends and the tutorial's records.
/// ToDict and FromDict give and read back its saved form.
/// </summary>
public class GamePlayer : Player
{
    /// <summary>Seconds for one point of energy to come back.</summary>
    public const int ENERGY_REFILL_SECONDS = 300;
    /// <summary>
    /// Most squad members; once the squad holds this many, AddUnit still keeps new units but no
    /// longer puts them in the squad.
    /// </summary>
    private const int SQUAD_SIZE = 5;

    /// <summary>
    /// Set by every method that changes saved state; nothing here clears it.
    /// </summary>
    public bool IsDirty;
    public int server_time_difference;
    public int vip_rank;
    /// <summary>
    /// Id of the furthest normal quest reached; RecordQuestCleared only ever raises it.
    /// </summary>
    public int m_curNormalNode;
    public List<Equipment> equipment_inventory = new List<Equipment>();
    public List<Item> item_inventory = new List<Item>();
    public List<EvolutionItem> evolve_item_inventory = new List<EvolutionItem>();
    public AchievementManager achievementMGR = new AchievementManager();

    /// <summary>
    /// Energy held at the moment m_energyTime, a timestamp from EvbeDorUtilities.CurrentTimeStamp;
    /// the current energy is derived from both.
    /// </summary>
    private int m_energy;
    private long m_energyTime;
    /// <summary>
    /// Last unit id handed out; it is saved and restored so that ids stay unique across sessions.
    /// </summary>
    private uint m_lastUniqueId;
    /// <summary>
    /// -1 until the first checkpoint is recorded, and the same for the sub-checkpoint below.
    /// </summary>
    private int m_tutorialStep = -1;
    private int m_tutorialSubCheckpoint = -1;
    private List<int> m_triggerPoints = new List<int>();
    private Dictionary<string, int> m_settings = new Dictionary<string, int>();
    /// <summary>
    /// Two levels: a key, then a sub-key, leading to a dictionary of info.
    /// </summary>
    private Dictionary<string, object> m_extraInfo = new Dictionary<string, object>();
    /// <summary>
    /// Table name, then record id as a string, leading to a dictionary; level_stats entries hold
    /// the best stars.
    /// </summary>
    private Dictionary<string, object> m_history = new Dictionary<string, object>();
    /// <summary>
    /// Keyed by the unit's unique ID as a string, not by its unit_id, so several units of the same
    /// kind can be held.
    /// </summary>
    private Dictionary<string, Unit> m_units = new Dictionary<string, Unit>();
    /// <summary>
    /// Unique unit IDs in squad order; the first one is the leader.
    /// </summary>
    private List<uint> m_squad = new List<uint>();
    private List<CraftingBuilding> m_buildings = new List<CraftingBuilding>();
    private List<ParentZone> m_zones = new List<ParentZone>();
    private List<ComboData> m_combos = new List<ComboData>();
    private SocialData m_social = new SocialData();
    /// <summary>
    /// Kept only in memory, except the selected ally, which ToDict saves.
    /// </summary>
    private readonly Dictionary<string, object> m_pvpData = new Dictionary<string, object>();
    /// <summary>
    /// The battle the player is in; set by GetBattleForQuest and saved as left_quest only when it
    /// has resume data.
    /// </summary>
    private BattleData m_battle;

    /// <summary>A new id for a unit of this player.</summary>
    public uint GetUniqueID
    {
        // Pre-increment: every read changes the counter, so the first id after a fresh start is 1
        // and two reads use up two ids.
        get { return ++m_lastUniqueId; }
    }

    public override void processSyncData(PlayerSyncInfo playerInfo)
    {
        base.processSyncData(playerInfo);
        vip_rank = playerInfo.vip_rank;
        IsDirty = true;
    }

    /// <summary>The new player's state: the starting units, village, combos, currencies and settings of the game data.</summary>
    public void RunDefaultStateScript()
    {
        // Experience is set first because SetConfiguration derives the level from it and
        // GetMaxEnergy reads that level's row; this order gives level 1 values.
        exp = GetExpAtLevel(1);
        SetConfiguration();
        m_energy = GetMaxEnergy();
        // Energy starts full at the current time, so no refill is under way.
        m_energyTime = EvbeDorUtilities.CurrentTimeStamp();
        foreach (string entry in CustomVariable(GameConstant.CUSTOM_VARIABLE_START_RESOURCES).Split(';'))
        {
            // pair[0] is the resource name and pair[1] its amount; a later entry with the same
            // name overwrites an earlier one.
            string[] pair = entry.Split(':');
            resources[pair[0]] = int.Parse(pair[1]);
        }
        premium_currency = int.Parse(CustomVariable(GameConstant.CUSTOM_VARIABLE_START_PREMIUM_CURRENCY));
        m_settings[GameConstant.KEY_PUSHNOTIF_SETTING] = 1;
        foreach (uint unitId in GameConstant.INIT_HARDCODED_UNIT_ID_LIST)
        {
            // save is false because IsDirty is set once at the end.
            AddUnit(unitId, true, true, false);
        }
        MetaTable<MCraftingBuilding> buildings = GameUtility.GetMetaManager().GetMetaTable("buildings") as MetaTable<MCraftingBuilding>;
        // One building record and one combo record for every row of the game data tables, with
        // nothing else set.
        m_buildings = buildings.data.Values.Select(b => new CraftingBuilding(b.ID)).ToList();
        MetaTable<MComboData> combos = GameUtility.GetMetaManager().GetMetaTable("combo_master_list") as MetaTable<MComboData>;
        m_combos = combos.data.Values.Select(c => new ComboData { comboId = c.ID }).ToList();
        m_curNormalNode = (int)GameUtility.GetFirstNode(1).ID;
        IsDirty = true;
    }

    private static string CustomVariable(int id)
    {
        // A missing row makes the Value read fail, since the cast result is used directly.
        return ((MCustomVariable)GameUtility.GetMetaManager().GetMetaObject(id, "game_variables")).Value;
    }

    #region Level, energy and settings

    public int GetExpAtLevel(int level)
    {
        MPlayerExp row = GameUtility.GetMetaManager().GetMetaObject(level, "player_xp_data") as MPlayerExp;
        // 0 for a level with no row.
        return row != null ? row.Exp : 0;
    }

    /// <summary>The highest level whose experience the player has.</summary>
    public int GetCurrentLevel()
    {
        // Walks up from level 1 while the next level has a row and exp reaches it: with rows
        // needing 0, 100 and 250 and exp 120, level 2 is returned. The walk stops at the first
        // missing row, so levels must be consecutive.
        int current = 1;
        while (GameUtility.GetMetaManager().GetMetaObject(current + 1, "player_xp_data") != null && GetExpAtLevel(current + 1) <= exp)
        {
            current++;
        }
        return current;
    }

    /// <summary>Sets what follows from the player's experience.</summary>
    public void SetConfiguration()
    {
        // level keeps the value from the time of this call; LevelData computes the level afresh
        // instead of reading this field.
        level = GetCurrentLevel();
    }

    private MPlayerExp LevelData
    {
        // Recomputed from exp on every read, so max energy and the friend limit follow experience
        // at once.
        get { return (MPlayerExp)GameUtility.GetMetaManager().GetMetaObject(GetCurrentLevel(), "player_xp_data"); }
    }

    public int GetMaxEnergy()
    {
        return LevelData.MaxEnergy;
    }

    /// <summary>The energy now: what was left, plus a point for every refill time passed since, up to the maximum.</summary>
    public int GetCurrentEnergy()
    {
        // Whole refill periods since m_energyTime; the remainder is the part of the running
        // refill.
        long refills = (EvbeDorUtilities.CurrentTimeStamp() - m_energyTime) / ENERGY_REFILL_SECONDS;
        // Stored energy at or above the maximum is returned as it is; otherwise refills are added
        // up to the cap. With 3 stored, a maximum of 10 and 700 seconds passed, refills is 2 and 5
        // is returned.
        return m_energy >= GetMaxEnergy() ? m_energy : (int)Math.Min(GetMaxEnergy(), m_energy + refills);
    }

    /// <summary>Seconds until the energy is full; 0 when it is.</summary>
    public int GetTotalEnergyRefillTime()
    {
        int missing = GetMaxEnergy() - GetCurrentEnergy();
        if (missing <= 0)
        {
            return 0;
        }
        long intoRefill = (EvbeDorUtilities.CurrentTimeStamp() - m_energyTime) % ENERGY_REFILL_SECONDS;
        // In the same example 5 points are missing and 100 seconds of the current refill have
        // passed, so 5 × 300 − 100 = 1400 seconds are left.
        return (int)(missing * ENERGY_REFILL_SECONDS - intoRefill);
    }

    /// <summary>Spends energy when the player has it; the refill under way goes on.</summary>
    public bool SpendEnergy(int amount)
    {
        int energy = GetCurrentEnergy();
        if (energy < amount)
        {
            return false;
        }
        // When energy was full, the refill clock restarts now. Otherwise the timestamp moves
        // forward only by the refills just credited, 2 × 300 in the example, so the 100 seconds
        // already into the next refill are kept.
        m_energyTime = energy >= GetMaxEnergy() ? EvbeDorUtilities.CurrentTimeStamp() : m_energyTime + (long)(energy - m_energy) * ENERGY_REFILL_SECONDS;
        // The credited energy, less the amount spent, becomes the new stored value.
        m_energy = energy - amount;
        IsDirty = true;
        return true;
    }

    public int GetSetting(string key)
    {
        int value;
        // 0 for a key that was never set.
        return m_settings.TryGetValue(key, out value) ? value : 0;
    }

    public void SetSetting(string key, int value)
    {
        m_settings[key] = value;
        IsDirty = true;
    }

    public Dictionary<string, object> GetExtraInfo(string key, string subKey)
    {
        object group;
        object info = null;
        if (m_extraInfo.TryGetValue(key, out group))
        {
            ((Dictionary<string, object>)group).TryGetValue(subKey, out info);
        }
        // Null when the key or sub-key is missing or the stored value is not a dictionary.
        return info as Dictionary<string, object>;
    }

    public void SaveExtraInfo(string key, string subKey, Dictionary<string, object> info)
    {
        object group;
        if (!m_extraInfo.TryGetValue(key, out group))
        {
            // Creates the group on first use, so any key and sub-key can be saved.
            m_extraInfo[key] = group = new Dictionary<string, object>();
        }
        ((Dictionary<string, object>)group)[subKey] = info;
        IsDirty = true;
    }

    /// <summary>What the player did with a record of a table (a cleared quest), or null when nothing.</summary>
    public Dictionary<string, object> GetPlayerHistory(string tableName, uint id)
    {
        object table;
        object entry = null;
        // Record ids are stored as strings, so the lookup uses id.ToString().
        if (m_history.TryGetValue(tableName, out table))
        {
            ((Dictionary<string, object>)table).TryGetValue(id.ToString(), out entry);
        }
        return entry as Dictionary<string, object>;
    }

    /// <summary>Records a quest as cleared, keeping the most stars it was cleared with.</summary>
    public void RecordQuestCleared(uint questId, int stars)
    {
        object table;
        if (!m_history.TryGetValue("level_stats", out table))
        {
            m_history["level_stats"] = table = new Dictionary<string, object>();
        }
        // Keeps the higher of stars and what GameUtility.GetDungeonClearedStars gives for the
        // quest: 1 against 3 stores 3. The entry is replaced as a whole.
        int best = Math.Max(stars, GameUtility.GetDungeonClearedStars(questId));
        ((Dictionary<string, object>)table)[questId.ToString()] = new Dictionary<string, object> { { GameConstant.KEY_LEVEL_STARS_GAINED, best } };
        // The quest it unlocks opens, with its zone.
        MLevelStats level = GameUtility.GetMetaManager().GetMetaObject(questId, "level_stats") as MLevelStats;
        // The next quest is the level_stats row named by UnlockLocationId; it is null when either
        // row is missing.
        MLevelStats next = level != null ? GameUtility.GetMetaManager().GetMetaObject(level.UnlockLocationId, "level_stats") as MLevelStats : null;
        // Only a higher id moves progress, so replaying an earlier quest never moves it back; this
        // assumes quest ids rise along the path.
        if (next != null && next.ID > m_curNormalNode)
        {
            m_curNormalNode = (int)next.ID;
            // The zone is opened only once, when the first of its quests is reached.
            if (GetParentZone(next.ParentZoneId) == null)
            {
                NewZoneUnlocked(next.ParentZoneId);
            }
        }
        IsDirty = true;
    }

    #endregion

    #region Tutorial

    /// <summary>Records the checkpoint reached; entering another one starts its sub-checkpoints afresh.</summary>
    public void TutorialStepCompleted(int id)
    {
        // Recording the same step again keeps its sub-checkpoint; a different id resets it to -1.
        if (id != m_tutorialStep)
        {
            m_tutorialSubCheckpoint = -1;
        }
        m_tutorialStep = id;
        IsDirty = true;
    }

    public void TutorialSubCheckpointCompleted(int id)
    {
        m_tutorialSubCheckpoint = id;
        IsDirty = true;
    }

    public int GetLastCompletedTutorialStep()
    {
        return m_tutorialStep;
    }

    public int GetLastCompletedTutorialSubCheckpoint()
    {
        return m_tutorialSubCheckpoint;
    }

    public void SaveTriggerPoint(int triggerPoint)
    {
        // Duplicates are ignored and do not mark the state as changed.
        if (!m_triggerPoints.Contains(triggerPoint))
        {
            m_triggerPoints.Add(triggerPoint);
            IsDirty = true;
        }
    }

    public bool IsTriggerPointSaved(int triggerPoint)
    {
        return m_triggerPoints.Contains(triggerPoint);
    }

    #endregion

    #region Units and inventory

    public Dictionary<string, Unit> GetAllUnits()
    {
        // The live dictionary is returned, so changes to it change the player's units.
        return m_units;
    }

    public Unit GetUnitByID(uint unit_dbid)
    {
        Unit unit;
        // Keyed by the unique ID string; null when no unit has that ID.
        return m_units.TryGetValue(unit_dbid.ToString(), out unit) ? unit : null;
    }

    /// <summary>Gives the player a unit, into the squad while it has room when asked; save marks the state changed.</summary>
    public Unit AddUnit(uint unitId, bool isAcquired, bool addToSquad, bool save)
    {
        // The ID comes from GetUniqueID, so each call uses up a new id, even for a unit given only
        // as shards.
        Unit unit = new Unit(unitId) { ID = GetUniqueID, is_aquired = isAcquired };
        // Dictionary.Add throws on a duplicate key; the id counter avoids this as long as it was
        // restored together with the units.
        m_units.Add(unit.ID.ToString(), unit);
        // When the squad is full, the new unit is left out of it without any notice.
        if (addToSquad && m_squad.Count < SQUAD_SIZE)
        {
            m_squad.Add(unit.ID);
        }
        if (save)
        {
            IsDirty = true;
        }
        return unit;
    }

    /// <summary>The units of the squad, in their order.</summary>
    public List<Unit> GetSquadUnits()
    {
        // IDs with no unit are skipped, so the list can be shorter than the squad.
        return m_squad.Select(GetUnitByID).Where(u => u != null).ToList();
    }

    /// <summary>Two owned units, one of them in the squad, take each other's places; false when neither is in it.</summary>
    public bool SwapSquadUnits(Unit unit, Unit other)
    {
        // IndexOf gives -1 for a unit outside the squad.
        int slot = m_squad.IndexOf(unit.ID), otherSlot = m_squad.IndexOf(other.ID);
        // When both units are in the squad they trade slots; when only one is, the other takes its
        // slot. For example, squad [4, 7, 9] swapping unit 7 with unit 12 gives [4, 12, 9].
        if (slot < 0 && otherSlot < 0 || !unit.is_aquired || !other.is_aquired)
        {
            return false;
        }
        if (slot >= 0)
        {
            m_squad[slot] = other.ID;
        }
        if (otherSlot >= 0)
        {
            m_squad[otherSlot] = unit.ID;
        }
        IsDirty = true;
        return true;
    }

    public Unit GetCurrentLeaderUnit()
    {
        // The first squad unit, or null when the squad is empty.
        return GetSquadUnits().FirstOrDefault();
    }

    public void AddEquipment(uint id, int stackCount)
    {
        // One entry per piece, with no stacking; a count of 0 or less adds nothing, and IsDirty is
        // left to the caller.
        for (int i = 0; i < stackCount; i++)
        {
            equipment_inventory.Add(new Equipment { equipmentId = id });
        }
    }

    public void AddItem(uint itemId, int stackCount)
    {
        if (item_inventory == null)
        {
            item_inventory = new List<Item>();
        }
        // Items stack: an existing entry for the id gets the amount added to it.
        Item item = item_inventory.FirstOrDefault(i => i.itemId == itemId);
        if (item == null)
        {
            item_inventory.Add(item = new Item { itemId = itemId });
        }
        item.amount += stackCount;
    }

    public int GetItemAmount(uint itemId)
    {
        Item item = item_inventory == null ? null : item_inventory.FirstOrDefault(i => i.itemId == itemId);
        return item != null ? item.amount : 0;
    }

    public void AddEvolutionItem(uint itemId, int stackCount)
    {
        if (evolve_item_inventory == null)
        {
            evolve_item_inventory = new List<EvolutionItem>();
        }
        EvolutionItem item = evolve_item_inventory.FirstOrDefault(i => i.itemId == itemId);
        if (item == null)
        {
            evolve_item_inventory.Add(item = new EvolutionItem(itemId));
        }
        item.AddAmount(stackCount);
    }

    /// <summary>Gives the rows of a loot group: a unit's row as shards of that unit (not owned, it stands unsummoned), an item's row to the inventory.</summary>
    public List<MItemLoot> GiveLoot(uint groupId, TrackingConstants.AREA area)
    {
        MetaTable<MItemLoot> table = GameUtility.GetMetaManager().GetMetaTable("loot_data") as MetaTable<MItemLoot>;
        // Every row whose GroupId matches is given with its own amount, and the rows are returned
        // to the caller.
        List<MItemLoot> loot = table.data.Values.Where(row => row.GroupId == groupId).ToList();
        foreach (MItemLoot row in loot)
        {
            uint id = (uint)row.ItemId;
            // Rows are classified in this order: a unit in the player unit data, then an evolution
            // material, then any other item.
            if (GameUtility.GetPlayerUnitData(id) != null)
            {
                (m_units.Values.FirstOrDefault(u => u.unit_id == id) ?? AddUnit(id, false, false, true)).shards += row.Amount;
                AnalyticsManager.trackUnitShard(id, area, row.Amount);
            }
            else if (GameUtility.GetMetaManager().GetMetaObject(id, "evo_material_list") != null)
            {
                AddEvolutionItem(id, row.Amount);
                AnalyticsManager.trackItems(id, id, TrackingConstants.ITEM_TYPE.MATERIAL, area, row.Amount);
            }
            else
            {
                AddItem(id, row.Amount);
                // Potions are tracked as consumables, every other item as a material.
                bool potion = GameUtility.GetItemData((int)id).Type == (int)MItemMaterial.ItemType.Potion;
                AnalyticsManager.trackItems(id, id, potion ? TrackingConstants.ITEM_TYPE.CONSUMABLE : TrackingConstants.ITEM_TYPE.MATERIAL, area, row.Amount);
            }
        }
        IsDirty = true;
        return loot;
    }

    /// <summary>A won battle's loot: its dungeon's loot group, or its vortex's loot group and gold.</summary>
    public void GiveBattleLoot(StageResult result)
    {
        MDungeonData dungeon = GameUtility.GetDungeonData(result.qid);
        MVortexData vortex = GameUtility.GetMetaManager().GetMetaObject(result.qid, "vortex_data") as MVortexData;
        // A quest id found in the dungeon data wins over vortex data; an id found in neither gives
        // nothing.
        if (dungeon != null)
        {
            result.loot = GiveLoot(dungeon.LootTableRefId, TrackingConstants.AREA.MISSION);
        }
        else if (vortex != null)
        {
            result.loot = GiveLoot(vortex.LootTableRefId, TrackingConstants.AREA.VORTEX);
            // The vortex's gold is both added to the player and counted on the result.
            GiveReward(MDailyLoginReward.DailyLoginRewardType.Gold, (uint)vortex.Gold);
            result.gold += vortex.Gold;
        }
    }

    public int GetEvolutionItemAmount(uint itemId)
    {
        EvolutionItem item = evolve_item_inventory == null ? null : evolve_item_inventory.FirstOrDefault(i => i.itemId == itemId);
        return item != null ? item.amount : 0;
    }

    /// <summary>True when the player holds the evolution materials that the unit's data names, one entry a piece.</summary>
    public bool HasEvolutionMaterials(Unit unit)
    {
        // Each id counts as many times as it appears: materials [5, 5, 8] need two of item 5 and
        // one of item 8.
        return unit.getMetaUnit().EvolveMaterials.GroupBy(id => id).All(g => GetEvolutionItemAmount(g.Key) >= g.Count());
    }

    public List<Item> GetItemsFromInventory(MItemMaterial.ItemType type)
    {
        // Only entries with a positive amount and of the given type are returned.
        return (item_inventory ?? new List<Item>()).Where(i => i.amount > 0 && i.getItemMaterial().Type == (int)type).ToList();
    }

    private bool TakeItem(uint itemId, int amount)
    {
        Item item = (item_inventory ?? new List<Item>()).FirstOrDefault(i => i.itemId == itemId);
        // Nothing is taken when the entry is missing or holds less than the amount asked.
        if (item == null || item.amount < amount)
        {
            return false;
        }
        item.amount -= amount;
        // An entry that reaches zero is removed from the inventory.
        if (item.amount == 0)
        {
            item_inventory.Remove(item);
        }
        return true;
    }

    public int Gold
    {
        get
        {
            int gold;
            // 0 when the player has no resource1 entry.
            resources.TryGetValue("resource1", out gold);
            return gold;
        }
    }

    /// <summary>Pays gold when the player has it.</summary>
    public bool SpendGold(int amount)
    {
        // With 450 gold, spending 500 fails and leaves 450, while spending 200 leaves 250.
        if (Gold < amount)
        {
            return false;
        }
        resources["resource1"] = Gold - amount;
        IsDirty = true;
        return true;
    }

    /// <summary>Gives a reward: gold, gems (the server's, which come back with its synced values), or the unit whose id is the amount.</summary>
    public void GiveReward(MDailyLoginReward.DailyLoginRewardType type, uint amount)
    {
        if (type == MDailyLoginReward.DailyLoginRewardType.Unit)
        {
            // The unit is acquired but not put in the squad.
            AddUnit(amount, true, false, true);
            return;
        }
        if (type == MDailyLoginReward.DailyLoginRewardType.Gem)
        {
            Service.Get<GameServerService>().ClaimDailyLoginGems((int)amount);
        }
        else
        {
            // Every type other than Unit and Gem adds the amount as gold.
            resources["resource1"] = Gold + (int)amount;
        }
        IsDirty = true;
    }

    /// <summary>Gives a potion's experience to a unit; true when the unit levelled up.</summary>
    public bool UsePotion(Unit unit, Item potion)
    {
        // A unit at max level keeps its potion; otherwise one potion is taken before the
        // experience is given.
        if (unit.IsMaxLevel() || !TakeItem(potion.itemId, 1))
        {
            return false;
        }
        // The experience given is the Value of the potion's material data.
        bool levelledUp = unit.AddExp(potion.getItemMaterial().Value);
        IsDirty = true;
        AnalyticsManager.trackUnitFusion(unit, (uint)potion.getItemMaterial().Value, new List<uint> { potion.itemId });
        return levelledUp;
    }

    /// <summary>The gold of a unit's next promotion.</summary>
    public int GetPromotionCost(Unit unit)
    {
        // 200 gold per promotion step: a unit with promotion 0 pays 200, and one with promotion 2
        // pays 600.
        return 200 * (unit.promotion + 1);
    }

    /// <summary>Promotes a unit for gold and a promotion material.</summary>
    public bool Promote(Unit unit)
    {
        // The checks run in order and stop at the first failure, so gold is spent only once the
        // unit can promote and a material is held.
        if (!unit.isCanPromote || GetItemAmount(GameConstant.PROMOTION_MATERIAL_ID) < 1 || !SpendGold(GetPromotionCost(unit)))
        {
            return false;
        }
        // Its result is not needed, since the amount was checked above.
        TakeItem(GameConstant.PROMOTION_MATERIAL_ID, 1);
        unit.promotion++;
        return true;
    }

    /// <summary>The gold of a unit's evolution, after the VIP discount.</summary>
    public int GetEvolutionCost(Unit unit)
    {
        return GameUtility.GetDiscountedAmountForEvolution(unit.getMetaUnit().EvolveCost);
    }

    /// <summary>Evolves a unit into the unit it evolves into, for gold and the evolution materials of its data.</summary>
    public bool Evolve(Unit unit)
    {
        // Gold is spent only after the evolve flag and the materials check have passed.
        if (!unit.isCanEvolve || !HasEvolutionMaterials(unit) || !SpendGold(GetEvolutionCost(unit)))
        {
            return false;
        }
        // Taken from the unit's data before unit_id is changed below.
        List<uint> materials = unit.getMetaUnit().EvolveMaterials.ToList();
        // One piece is deducted per list entry. First would throw for an id with no entry, but the
        // materials check above rules that out.
        materials.ForEach(id => evolve_item_inventory.First(i => i.itemId == id).DeductAmount(1));
        // The cost is read again here, while the unit still has its unevolved id.
        AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.EVOLVE_UNIT, TrackingConstants.RESOURCE_TYPE.GOLD, GetEvolutionCost(unit));
        uint original = unit.unit_id;
        unit.unit_id = unit.getMetaUnit().EvolveTo;
        unit.exp = 0;
        // Experience and gained stats start again at zero for the evolved unit.
        unit.hp_gained = unit.attack_gained = unit.def_gained = unit.dex_gained = unit.recovery_gained = 0;
        AnalyticsManager.trackUnitEvolution(original, unit.unit_id, materials);
        return true;
    }

    /// <summary>The gold that summoning a unit from its shards takes.</summary>
    public const int SUMMON_COST = 500;

    /// <summary>Summons a unit from its shards, for gold.</summary>
    public bool Summon(Unit unit)
    {
        if (!unit.isCanSummon || !SpendGold(SUMMON_COST))
        {
            return false;
        }
        // The shards needed for this unit kind are taken, and any remainder stays on the unit.
        unit.shards -= GameUtility.GetShardAmount(unit.unit_id);
        unit.is_aquired = true;
        return true;
    }

    /// <summary>Puts an equipment of the inventory on a unit, in place of the one of the same type it had.</summary>
    public void Equip(Unit unit, Equipment item)
    {
        // One piece per equipment type: a worn piece of the same type is removed first.
        Equipment worn = unit.equipment.FirstOrDefault(e => e.getMetaEquipment().Type == item.getMetaEquipment().Type);
        if (worn != null)
        {
            unit.RemoveItem(worn.equipmentId);
        }
        // The piece leaves the inventory list before it goes on the unit.
        equipment_inventory.Remove(item);
        unit.equipment.Add(item);
        IsDirty = true;
        AnalyticsManager.trackUnitEquipment(unit.unit_id, item.equipmentId, true);
    }

    public List<Equipment> GetUnitEquipItem(Unit unit, EquipmentType type)
    {
        // EquipmentType.None returns every piece the unit wears.
        return unit.equipment.Where(e => type == EquipmentType.None || e.getMetaEquipment().Type == (int)type).ToList();
    }

    /// <summary>The gold of a skill's next level.</summary>
    public int GetSkillUpgradeCost(Unit unit, uint skillId)
    {
        // 100 gold per current skill level, so raising a skill from level 3 to 4 costs 300.
        return 100 * unit.GetSkillLevel(skillId);
    }

    public bool CanUpgradeSkill(Unit unit, uint skillId)
    {
        // Only acquired units below Unit.MAX_SKILL_LEVEL with enough gold can upgrade.
        return unit.is_aquired && unit.GetSkillLevel(skillId) < Unit.MAX_SKILL_LEVEL && Gold >= GetSkillUpgradeCost(unit, skillId);
    }

    public bool UpgradeSkill(Unit unit, uint skillId)
    {
        if (!CanUpgradeSkill(unit, skillId) || !SpendGold(GetSkillUpgradeCost(unit, skillId)))
        {
            return false;
        }
        // Skill levels are keyed by the skill id as a string.
        unit.skill_levels[skillId.ToString()] = unit.GetSkillLevel(skillId) + 1;
        return true;
    }

    /// <summary>Crafts a recipe's equipment from the materials held.</summary>
    public bool Craft(MItemRecipe recipe)
    {
        // Only a recipe whose notification type is Green is crafted.
        if (recipe.GetNotifType() != NotifType.Green)
        {
            return false;
        }
        foreach (MMaterialRequestData material in recipe.materialRequest.Values)
        {
            TakeItem(material.MaterialId, material.Amount);
        }
        // The crafted piece goes to the equipment inventory.
        AddEquipment(recipe.ItemId, 1);
        IsDirty = true;
        AnalyticsManager.trackCrafting(recipe.materialRequest.Values.Select(m => (int)m.MaterialId).ToList(), (int)recipe.ItemId);
        return true;
    }

    /// <summary>The equipment that a recipe makes.</summary>
    public MItemEquipment GetCraftedEquipmentByRecipeID(uint recipeItemId)
    {
        return GameUtility.GetEquipmentData((int)recipeItemId);
    }

    #endregion

    #region Village, zones, battles and combos

    public CraftingBuilding GetCraftingBuilding(MCraftingBuilding mClass)
    {
        return m_buildings.FirstOrDefault(b => b.buildingId == mClass.ID);
    }

    public ParentZone GetParentZone(uint zoneId)
    {
        return m_zones.FirstOrDefault(z => z.zone_id == zoneId);
    }

    /// <summary>Opens a zone at its first quest.</summary>
    public ParentZone NewZoneUnlocked(uint zoneId)
    {
        ParentZone zone = new ParentZone { zone_id = zoneId };
        // The zone starts at its lowest quest id, or at 0 when GetZoneQuests gives none.
        MLevelStats first = zone.GetZoneQuests(true).OrderBy(q => q.ID).FirstOrDefault();
        zone.reached_quest_id = zone.current_quest_id = first != null ? first.ID : 0;
        m_zones.Add(zone);
        IsDirty = true;
        return zone;
    }

    /// <summary>The battle of a quest; unless dontProgress, it becomes the battle the player is in.</summary>
    public BattleData GetBattleForQuest(uint qid, bool dontProgress)
    {
        BattleData battle = new BattleData(qid);
        if (!dontProgress)
        {
            // Only the progressing battle is kept; ToDict saves it for resuming.
            m_battle = battle;
        }
        return battle;
    }

    public BattleData GetBattleData()
    {
        return m_battle;
    }

    public ComboData GetCombo(ELEMENT_TYPE element1, ELEMENT_TYPE element2, ELEMENT_TYPE element3)
    {
        // The combo's three elements must match in the order given; null when none do.
        return m_combos.FirstOrDefault(c =>
        {
            MComboData meta = c.GetComboMeta();
            return meta != null && meta.ComboElement1 == element1 && meta.ComboElement2 == element2 && meta.ComboElement3 == element3;
        });
    }

    /// <summary>What the arena last told, under its key: its opponents, a battle's end.</summary>
    public object GetPVPData(string key)
    {
        object data;
        return m_pvpData.TryGetValue(key, out data) ? data : null;
    }

    public void SetPVPData(string key, object data)
    {
        m_pvpData[key] = data;
    }

    #endregion

    #region Friends

    public List<SocialPlayer> getFriends()
    {
        return m_social.getFriends();
    }

    public List<SocialPlayer> getStrangers()
    {
        return m_social.getStrangers();
    }

    public List<SocialPlayer> getFriendRequests()
    {
        return m_social.getFriendRequests();
    }

    public List<SocialPlayer> getAllies(ELEMENT_TYPE leaderElement, bool isTutorial)
    {
        return m_social.getAllies(leaderElement, isTutorial);
    }

    /// <summary>Picks the ally of the leader's element that fights beside the squad in the next battle.</summary>
    public SocialPlayer SelectAlly()
    {
        // Needs a leader: with an empty squad, GetCurrentLeaderUnit gives null and this line
        // throws. The first ally of the leader's element is taken, or null when there is none.
        SocialPlayer ally = getAllies((ELEMENT_TYPE)GetCurrentLeaderUnit().getMetaUnit().UnitElement, false).FirstOrDefault();
        // Stored under the selected ally key so that ToDict saves it.
        SetPVPData(GameConstant.KEY_SELECTED_ALLY, ally);
        return ally;
    }

    public SocialData GetSocialData()
    {
        return m_social;
    }

    /// <summary>
    /// The server's friends merged into the player's own (the local list wins), its requests added and its strangers in
    /// place of the last ones, once the changes made here have reached it.
    /// </summary>
    public void UpdateSocialFromServer(UpdateFriendsResponse friends, FriendRequestsResponse requests, GetStrangersResponse strangers)
    {
        // Order: friends are merged, requests added, then strangers cleared and refilled from the
        // server's list.
        m_social.UpdateFriendsFromServer(friends);
        requests.friend_request.ForEach(m_social.AddFriendRequest);
        m_social.clearStrangers();
        strangers.stranger.ForEach(m_social.AddStranger);
        IsDirty = true;
    }

    public SecureUInt GetCurrentFriendLimit()
    {
        // Read from the current level's row, so the limit rises with experience.
        return (uint)LevelData.FriendLimit;
    }

    public int GetTotalFriend()
    {
        return (int)(uint)m_social.currentFriends;
    }

    #endregion

    public override Dictionary<string, object> ToDict()
    {
        // FromDict reads each key added here back under the same name.
        Dictionary<string, object> info = base.ToDict();
        info.Add("vip_rank", vip_rank);
        info.Add("normal_node", m_curNormalNode);
        info.Add("energy", m_energy);
        info.Add("energy_time", m_energyTime);
        info.Add("last_unique_id", m_lastUniqueId);
        info.Add("tutorial_step", m_tutorialStep);
        info.Add("tutorial_sub_checkpoint", m_tutorialSubCheckpoint);
        info.Add("trigger_points", m_triggerPoints.Cast<object>().ToArray());
        // Settings are copied, while extra_info and history go in as the live dictionaries.
        info.Add("settings", new Dictionary<string, int>(m_settings));
        info.Add("extra_info", m_extraInfo);
        info.Add("history", m_history);
        info.Add("units", ToList(m_units.Values));
        info.Add("squad", m_squad.Cast<object>().ToArray());
        info.Add("equipment", ToList(equipment_inventory));
        info.Add("items", ToList(item_inventory ?? new List<Item>()));
        info.Add("evolution_items", ToList(evolve_item_inventory ?? new List<EvolutionItem>()));
        info.Add("buildings", ToList(m_buildings));
        info.Add("zones", ToList(m_zones));
        info.Add("combos", ToList(m_combos));
        info.Add("social", m_social.ToDict());
        info.Add("achievements", achievementMGR.ToDict());
        // Saves only the quest id and resume data of the current battle; null when there is no
        // resume data.
        info.Add("left_quest", m_battle != null && m_battle.resumeData != null ? new BattleData(m_battle.qid) { resumeData = m_battle.resumeData } : null);
        // Null when no ally is selected or the stored value is not a SocialPlayer.
        info.Add("selected_ally", (GetPVPData(GameConstant.KEY_SELECTED_ALLY) as SocialPlayer)?.ToDict());
        return info;
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        vip_rank = info.Get<int>("vip_rank");
        m_curNormalNode = info.Get<int>("normal_node");
        m_energy = info.Get<int>("energy");
        m_energyTime = info.Get<long>("energy_time");
        // Restoring this keeps GetUniqueID from handing out ids that are already in use.
        m_lastUniqueId = info.Get<uint>("last_unique_id");
        m_tutorialStep = info.Get<int>("tutorial_step");
        m_tutorialSubCheckpoint = info.Get<int>("tutorial_sub_checkpoint");
        // Saved numbers come back as objects, so each one is converted to int; the squad below is
        // handled the same way.
        m_triggerPoints = info.Get<object[]>("trigger_points").Select(Convert.ToInt32).ToList();
        DictionaryExtended settings = new DictionaryExtended(info.Get<Dictionary<string, object>>("settings"));
        m_settings = settings.Keys.ToDictionary(k => k, k => settings.Get<int>(k));
        m_extraInfo = info.Get<Dictionary<string, object>>("extra_info");
        m_history = info.Get<Dictionary<string, object>>("history");
        // Units are keyed again by their ID string, as AddUnit does.
        m_units = FromList<Unit>(info, "units").ToDictionary(u => u.ID.ToString());
        m_squad = info.Get<object[]>("squad").Select(Convert.ToUInt32).ToList();
        equipment_inventory = FromList<Equipment>(info, "equipment");
        item_inventory = FromList<Item>(info, "items");
        evolve_item_inventory = FromList<EvolutionItem>(info, "evolution_items");
        m_buildings = FromList<CraftingBuilding>(info, "buildings");
        m_zones = FromList<ParentZone>(info, "zones");
        m_combos = FromList<ComboData>(info, "combos");
        m_social = new SocialData(info.Get<Dictionary<string, object>>("social"));
        achievementMGR.FromDict(new DictionaryExtended(info.Get<Dictionary<string, object>>("achievements")));
        // The saved battle is written to JSON and read back as BattleData.
        m_battle = JsonReader.Deserialize<BattleData>(JsonWriter.Serialize(info.Get<object>("left_quest")));
        Dictionary<string, object> ally = info.Get<Dictionary<string, object>>("selected_ally");
        // The selected ally is rebuilt from its dictionary; no other arena data is restored here.
        SetPVPData(GameConstant.KEY_SELECTED_ALLY, ally != null ? new SocialPlayer(ally) : null);
    }
}
