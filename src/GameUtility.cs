using UnityEngine;
using EvbeDor;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;


public class GameUtility
{
    #region Static Members

    private static bool m_isSmallNodeEnable=  false;
    
    public static bool IsSmallNodeEnable
    {
        get { return GameUtility.m_isSmallNodeEnable; }
        set { GameUtility.m_isSmallNodeEnable = value; }
    }

    #endregion
    
    #region Public Method
	public static void InitializeGameServices()
	{
		// Initialize galnovo service
		Service.Init();

        AppstoreManager.Init("YOUR_GOOGLE_PLAY_LICENSE_KEY");
		
		// Initializing ad service
		ADUtilServiceManager adManager = Service.Get<ADUtilServiceManager>();
		
		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;

		// Activate the Google Play Games platform
		GooglePlayGames.PlayGamesPlatform.Activate();
		
		NativeGameServicesManager.Instance.Initialize();
	}
	
	///Calculate demage done by comboHitNumber: if comboHitNumber((>0) is greater than 10 return 0
	public static int CalculateSingleHitDamage(int comboHitNumber, int level)
	{
		if (comboHitNumber > 10)
		{
			return 0;
		}
		
		int[] base_lvl_mod = { 0, 5, 10, 20 };
		int[] base_dmg = { 0, 50,45,40,35,30,25,20,15,10,5 };
		int[] stat_up_lvl = { 1, 8, 10, 13};
		
		int damage = comboHitNumber >= base_dmg.Length ? base_dmg[base_dmg.Length -1] :base_dmg[comboHitNumber];
		
		int pos = 0;
		
		for (int j = stat_up_lvl.Length - 2; j >= 0; --j)
        {                
            if (level > stat_up_lvl[j])
            {
                pos = j + 1;                        
                break;
            }
        }
        
        if (pos > 0)
        {
            int l = level;
            int byForce = 0;
            
            for (int i = pos; i > 0; --i)
            {
                int inc_lvl = l - stat_up_lvl[i - 1];
                
                byForce += inc_lvl * base_lvl_mod[i];
                
                l = stat_up_lvl[i - 1];
            }
            
            damage += byForce;            
        }

		Debug.Log("CalculateSingleHitDamage Result  "+ damage);
		return damage;
	}
	
	///Calculate demage done by comboHitNumber: if comboHitNumber((>0) is greater than 10 return 0
    public static int CalculateMultiHitDamage(int comboHitNumber, int level)
    {
        if (comboHitNumber > 10)
        {
            return 0;
        }

        int[] base_lvl_mod = { 0, 3, 6, 9 };
        int[] base_dmg = { 0, 30,27,24,21,18,15,12, 9, 6,3};
        int[] stat_up_lvl = { 1, 8, 10, 13 };

        int damage = comboHitNumber >= base_dmg.Length ? base_dmg[base_dmg.Length -1] :base_dmg[comboHitNumber];
        int pos = 0;

        for (int j = stat_up_lvl.Length - 2; j >= 0; --j)
        {
            if (level > stat_up_lvl[j])
            {
                pos = j + 1;
                break;
            }
        }

        if (pos > 0)
        {
            int l = level;
            int byForce = 0;

            for (int i = pos; i > 0; --i)
            {
                int inc_lvl = l - stat_up_lvl[i - 1];

                byForce += inc_lvl * base_lvl_mod[i];

                l = stat_up_lvl[i - 1];
            }

            damage += byForce;
        }

        Debug.Log("CalculateMultiHitDamage Result  " + damage);
        return damage;
    }

    

    public static string StreamingAssetPath()
    {
        #if UNITY_EDITOR
        return "file://" + Application.dataPath + "/StreamingAssets";
        #endif

        #if UNITY_ANDROID
        return "jar:file://" + Application.dataPath + "!/assets";
        #endif

        #if UNITY_IPHONE
        return "file://" + Application.dataPath + "/Raw";
        #endif

        #if UNITY_WP8
        return "ms-appx://" + Application.dataPath + "/StreamingAssets/Raw";
        #endif
        #if UNITY_STANDALONE_WIN
        return "file://" + Application.dataPath + "/StreamingAssets";
        #endif
        return "file://" + Application.dataPath + "/Raw";
    }
	public static string GetStreamingAssetPath()
	{
		return Application.streamingAssetsPath;
	}
	
	public static List<MResourceBuildingsData> GetResourceBuildingData(uint b_id, int level = -1)
	{
		EvbeDor.MetaTable<MResourceBuildingsData> resourceBuildingTable = GetMetaManager().GetMetaTable(
			"resource_buildings_data") as EvbeDor.MetaTable<MResourceBuildingsData>;
		
		if(resourceBuildingTable != null && resourceBuildingTable.data != null)
		{
			List<MResourceBuildingsData> resourceRecipeList = new List<MResourceBuildingsData>();
			foreach(KeyValuePair<string, MResourceBuildingsData> data in resourceBuildingTable.data)
			{
				MResourceBuildingsData recipe = data.Value;
				if(recipe.building_id == (long)b_id)
				{
					if(level == -1)
					{
						resourceRecipeList.Add(recipe);
					}
					else if(recipe.level <= level)
					{
						resourceRecipeList.Add(recipe);
					}
				}			
			}
			return resourceRecipeList;
		}
		return null;
	}
	
	public static List<MCraftingBuildingData> GetCraftingBuildingData(uint b_id, int level=-1)
	{
        EvbeDor.MetaTable<MCraftingBuildingData> b_table = GetMetaManager().GetMetaTable(
			"buildings_data") as EvbeDor.MetaTable<MCraftingBuildingData>;
		
		if(b_table != null && b_table.data != null)
		{
			List<MCraftingBuildingData> craftingBuildingRecipeList = new List<MCraftingBuildingData>();
			foreach(KeyValuePair<string, MCraftingBuildingData> data in b_table.data)
			{
                MCraftingBuildingData recipe = data.Value;
				if(recipe.building_id == (long)b_id)
				{
					if(level == -1)
					{
						craftingBuildingRecipeList.Add(recipe);
					}
					else if(recipe.level <= level)
					{
						craftingBuildingRecipeList.Add(recipe);
					}
				}			
			}
		
			return craftingBuildingRecipeList;
		}		
		return null;
	}
	
	// Returns the ItemMaterial which can be crafted using 'i_id' as input material
    public static List<MItemRecipe> GetAllRecipeForItem(uint i_id)
    {
        EvbeDor.MetaTable<MItemRecipe> recipeTable = GetMetaManager().GetMetaTable("recipe_list_data")as EvbeDor.MetaTable<MItemRecipe>;

        if (recipeTable != null && recipeTable.data != null)
        {
            List<MItemRecipe> recipeList = new List<MItemRecipe>();
            foreach (KeyValuePair<string, MItemRecipe> data in recipeTable.data)
            {
                MItemRecipe recipe = data.Value;
                Dictionary<string, MMaterialRequestData> dict = recipe.materialRequest;
                if (dict != null)
                {  
                    foreach (KeyValuePair<string, MMaterialRequestData> entry in dict)
                    {
                        MMaterialRequestData mData = entry.Value;
                        if (mData.MaterialId == i_id)
                        {
                            recipeList.Add(recipe);
                            break;
                        }
                    }
                }              
            }
            return recipeList;
        }
        return null;
    }

    public static IEnumerable<TValue> RandomValues<TKey, TValue>(IDictionary<TKey, TValue> dict)
    {
        System.Random rand = new System.Random();
        List<TValue> values = Enumerable.ToList(dict.Values);
        int size = dict.Count;
        while(true)
        {
            yield return values[rand.Next(size)];
        }
    }
	
	public static List<MItemEquipment> GetNextLevelUnlockedItems(CraftingBuilding building)
	{
        MCraftingBuildingData nextLevelData = building.GetNextLevelData();
        if (nextLevelData != null)
        {
            EvbeDor.MetaTable<MItemRecipe> recipeTable = GetMetaManager().GetMetaTable("recipe_list_data")as EvbeDor.MetaTable<MItemRecipe>;

            if (recipeTable != null && recipeTable.data != null)
            {
                List<MItemEquipment> equipmentList = new List<MItemEquipment>();
                foreach (KeyValuePair<string, MItemRecipe> data in recipeTable.data)
                {
                    MItemRecipe recipe = data.Value;
                    equipmentList.Add(GetGamePlayer().GetCraftedEquipmentByRecipeID(recipe.ItemId));
                }
                return equipmentList;

            }
        }
        return null;

	}

	
	public static long GetCurrentServerTime()
	{
		double systemTime = EvbeDor.EvbeDorUtilities.GetCurrentTime();
		int server_time_diff = GetGamePlayer().server_time_difference;
		return (long)(systemTime + server_time_diff);
	}
	
	public static DateTime FromUnixTime(long unixTime)
	{
		DateTime epoch = new DateTime(1970, 1, 1, 0,0,0,DateTimeKind.Utc);
		return epoch.AddSeconds(unixTime);
	}

    public static void ConvertTimeZone(ref System.DateTime time, System.TimeZoneInfo zone)
    {
        time = System.TimeZoneInfo.ConvertTimeFromUtc(time, zone);
    }
	
	// Push Notification
	public static void RegisterForPushNotification()
	{
		#if UNITY_ANDROID
		ADUtilServiceManager.RegisterForRemoteNotifcations(ADRemoteNotificationType.Alerts | ADRemoteNotificationType.Badge | ADRemoteNotificationType.Sound);
		#endif
        #if UNITY_IPHONE
		ADUtilServiceManager.RegisterForRemoteNotifcations(ADRemoteNotificationType.Alerts | ADRemoteNotificationType.Badge | ADRemoteNotificationType.Sound);
		#endif
		#if UNITY_WP8
		ADUtilServiceManager.RegisterForRemoteNotifcations(ADRemoteNotificationType.Alerts | ADRemoteNotificationType.Badge | ADRemoteNotificationType.Sound);
		#endif
	}

    public static List<MSkillSubGroup> GetSkillListForItem(MItemMaterial item)
    {
         Dictionary<string, int> skillIdList = null;
        if (skillIdList == null)
        {
            return null;
        }
        List<MSkillSubGroup> skillList = new List<MSkillSubGroup>();
        foreach (KeyValuePair<string, int> skillEntry in skillIdList)
        {
            MSkillSubGroup skillData = GameLoader.Instance.MetaDataManager.GetMetaObject(skillEntry.Value, "skill_sub_group")as MSkillSubGroup;
            if (skillData != null)
            {
                skillList.Add(skillData);
            }
        }
        return skillList;
    }
	
	public static List<MBaseObject> GetAllObjectsFromGameState(string sceneName = "")
	{
		GamePlayer playerData = GetGamePlayer();
        List<MBaseObject> objectList = new List<MBaseObject>();
		
		if(playerData != null)
		{
			//Downloading All Player Unit Data and Dependent Obects
			Dictionary<string, Unit>playerUnitDict = playerData.GetAllUnits();
			
			foreach(KeyValuePair<string, Unit> data in playerUnitDict)
			{
				Unit unit = data.Value;
				List<MBaseObject>playerUnitMetadataObjectList = unit.GetAllMetaObjects();
				if(playerUnitMetadataObjectList != null && playerUnitMetadataObjectList.Count > 0)
				{
					foreach(MBaseObject metaObject in playerUnitMetadataObjectList)
					{
						if(!objectList.Contains(metaObject))
						{
							objectList.Add(metaObject);
						}
					}
				}
			}
			
			//Fetch all data of zone next data.
			Dictionary<string, object> nextZoneInfo = GetNextZoneData();
			uint zoneId = Convert.ToUInt32(nextZoneInfo[GameConstant.KEY_CURRENT_ZONE_ID]);
			MParentZone zone = GetMetaManager().GetMetaObject(zoneId, "parent_zone") as MParentZone;
			
			List<MBaseObject> allObjects = GetAllObjectsFromZone(zone,sceneName);
			if(allObjects != null && allObjects.Count > 0)
			{
				foreach(MBaseObject obj in allObjects)
				{
					if(!objectList.Contains(obj))
					{
						objectList.Add(obj);
					}
				}
			}			
			
			List<uint> hardCodedUnitList = Enumerable.ToList<uint>(GameConstant.INIT_HARDCODED_UNIT_ID_LIST);
			for(int i = 0; i < GameConstant.INIT_CHARACTER_UNIT_ID_LIST.Length; i++)
			{
			    uint newUnitId = GameConstant.INIT_CHARACTER_UNIT_ID_LIST[i];
			    hardCodedUnitList.Add(newUnitId);
			}
			
			for(int i = 0; i < hardCodedUnitList.Count; i++)
			{
				//Downloading player unit's dependent data.
				MUnitData unitData = GetMetaManager().GetMetaObject(hardCodedUnitList[i], "unit_data") as MUnitData;
				List<MBaseObject> playerUnitObjectList = unitData.GetAllMetaObjects();
				if(playerUnitObjectList != null && playerUnitObjectList.Count > 0)
				{
					foreach(MBaseObject obj in playerUnitObjectList)
					{
						if(!objectList.Contains(obj))
						{
							objectList.Add(obj);
						}
					}
				}
			}
            
		}
		return objectList;
	}


    public static List<MBaseObject> GetFullDLCData()
    {
        List<MBaseObject> objectList = new List<MBaseObject>();
        
        // Player unit data
        MetaTable<MPlayerUnitData> playerUnitDataTable = GetMetaManager().GetMetaTable("unit_data") as MetaTable<MPlayerUnitData>;
        if (playerUnitDataTable != null)
        {
            foreach (KeyValuePair<string, MPlayerUnitData> pair in playerUnitDataTable.data)
            {
                objectList.Add(pair.Value);
            }
        }

        // Enemy unit data
        MetaTable<MMobUnitData> mobUnitData = GetMetaManager().GetMetaTable("monster_data") as MetaTable<MMobUnitData>;
        if (mobUnitData != null)
        {
            foreach (KeyValuePair<string, MMobUnitData> pair in mobUnitData.data)
            {
                objectList.Add(pair.Value);
            }
        }
        
        // Dungeon Stats Data,
        MetaTable<MDungeonData> dungeonStats = GetMetaManager().GetMetaTable("dungeon_stats") as MetaTable<MDungeonData>;
        if (dungeonStats != null)
        {
            foreach (KeyValuePair<string, MDungeonData> pair in dungeonStats.data)
            {
                objectList.Add(pair.Value);
            }
        }
        
        return objectList;
    }
	
	
	public static List<MBaseObject> GetAllObjectsFromZone(MParentZone zone, string sceneName)
	{
		int type = 0;
        if(sceneName == "DungeonSelect")
        {
           type = zone.Pack;
        }
        else
        {
            type = zone.Flag;
        }

        List<MBaseObject>objList = new List<MBaseObject>();
        List<MParentZone> zoneList = GetAllZones( zone.Dungeon, type);
		foreach(MParentZone pZone in zoneList)
		{
			List<MBaseObject> dependentObjects = pZone.GetAllMetaObjects();
			if(dependentObjects != null && dependentObjects.Count > 0)
			{
				foreach(MBaseObject base_object in dependentObjects)
				{
					if(!objList.Contains(base_object))
					{
						objList.Add(base_object);
					}
				}
			}
		}
		return objList;
	} 
	
	
	public static List<MBaseObject> GetOtherObjectsToDownload(bool checkRequests = false)
	{
		List<SocialPlayer> friendList = GetGamePlayer().getFriends();
		List<SocialPlayer> strangerList = GetGamePlayer().getStrangers();
		
		friendList.AddRange(strangerList);
		
		if(checkRequests)
		{
			List<SocialPlayer> friendRequestList = GetGamePlayer().getFriendRequests();
			friendList.AddRange(friendRequestList);
		}
		
		List<MBaseObject> objList = new List<MBaseObject>();
		foreach(SocialPlayer friend in friendList)
		{
			Unit friendLeader = friend.leader;
			List<MBaseObject> dependentObjects = friendLeader.GetAllMetaObjects();
			if(dependentObjects != null && dependentObjects.Count > 0)
			{
				foreach(MBaseObject baseObj in dependentObjects)
				{
					if(!objList.Contains(baseObj))
					{
						objList.Add(baseObj);
					}
				}
			}
		}
		
		return objList;
	}
	
	public static List<MBaseObject> GetAlliesToDownload()
	{
		List<SocialPlayer> friendList = GetGamePlayer().getAllies(ELEMENT_TYPE.NONE, false);
		
		List<MBaseObject> objList = new List<MBaseObject>();
		foreach(SocialPlayer friend in friendList)
		{
			Unit friendLeader = friend.leader;
			List<MBaseObject> dependentObjects = friendLeader.GetAllMetaObjects();
			if(dependentObjects != null && dependentObjects.Count > 0)
			{
				foreach(MBaseObject baseObj in dependentObjects)
				{
					if(!objList.Contains(baseObj))
					{
						objList.Add(baseObj);
					}
				}
			}
		}
		return objList;
	}
	
	public static List<MBaseObject> GetObjectsToDownloadForPVPMain()
	{
		List<MBaseObject> objList = new List<MBaseObject>();
		PVPData data = (PVPData) GetGamePlayer().GetPVPData(GameConstant.KEY_PVP_MAIN_DATA);
		if(data != null)
		{
			List<PVPOpponent> opponents = data.matching_list;
			if(opponents != null)
			{
				for(int i = 0; i < opponents.Count; i++)
				{
					if((opponents[i].opponent_formation != null) && (opponents[i].opponent_formation.current_formation_units != null))
					{
						foreach(Unit unit in opponents[i].opponent_formation.current_formation_units)
						{
							if(unit != null)
							{
								List<MBaseObject> dependentObjects = unit.GetAllMetaObjects();
								if(dependentObjects != null && dependentObjects.Count > 0)
								{
									foreach(MBaseObject baseObj in dependentObjects)
									{
										if(!objList.Contains(baseObj))
										{
											objList.Add(baseObj);
										}
									}
								}
							}
						}
					}
				}
			}
		}
		return objList;	
	}
	

	public static List<MBaseObject> GetObjectsToDownloadForDailyLogin()
	{
		List<MBaseObject> objList = new List<MBaseObject>();
		MetaTable<MDailyLoginReward> dailyLoginTable = GetMetaManager().GetMetaTable("daily_login_thirty_day") as MetaTable<MDailyLoginReward>;
		if(dailyLoginTable != null && dailyLoginTable.data != null)
		{
			List<MMasterLoot> masterLootList = new List<MMasterLoot>();
			foreach(KeyValuePair<string, MDailyLoginReward> entry in dailyLoginTable.data)
			{
				MDailyLoginReward thirtyDayRewardData = entry.Value;
				if(thirtyDayRewardData.RewardType == MDailyLoginReward.DailyLoginRewardType.Unit)
				{
					uint rewardId = thirtyDayRewardData.RewardAmount;
					MPlayerUnitData metaUnit = GetPlayerUnitData(rewardId);
					
					List<MBaseObject>unitRewardDependentObjects = metaUnit.GetAllMetaObjects();
					if(unitRewardDependentObjects != null && unitRewardDependentObjects.Count > 0)
					{
						foreach(MBaseObject metadataObject in unitRewardDependentObjects)
						{
							if(!objList.Contains(metadataObject))
							{
								objList.Add(metadataObject);
							}
						}
					}
				}
			}
		}
		return objList;
	}

	
	public static List<MBaseObject> GetObjectsToDownloadForInbox()
	{
		List<MBaseObject> objList = new List<MBaseObject>();
		List<InboxObject> inboxGiftList = EvbeDor.Service.Get<InboxService>().GetAllInboxObject();
		foreach(InboxObject inbox in inboxGiftList)
		{
			List<InboxGiftObject>inboxGiftObjectList = inbox.Gift;
			if(inboxGiftObjectList != null && inboxGiftObjectList.Count > 0)
			{
				foreach(InboxGiftObject giftObject in inboxGiftObjectList)
				{
					if(giftObject.type.Equals("unit") && giftObject.key > 0)
					{
						uint unitId = (uint)giftObject.key;
						//Fetch dependent data for unit
						MPlayerUnitData metaUnit = GetPlayerUnitData(unitId);
						List<MBaseObject>unitDependentDataList = metaUnit.GetAllMetaObjects();
						if(unitDependentDataList != null && unitDependentDataList.Count > 0)
						{
							foreach(MBaseObject dataObject in unitDependentDataList)
							{
								if(!objList.Contains(dataObject))
								{
									objList.Add(dataObject);
								}
							}
						}
					}
				}
			}
		}
		return objList;
	}
	

    public static List<MParentZone> GetAllZones(MParentZone.DungeonType type, int packId = -1)
    {
        EvbeDor.MetaTable<MParentZone> zoneTable = GetMetaManager().GetMetaTable("parent_zone") as EvbeDor.MetaTable<MParentZone>;
        if (zoneTable != null && zoneTable.data != null)
        {
            List<MParentZone> zoneList = new List<MParentZone>();
            foreach (KeyValuePair<string, MParentZone> data in zoneTable.data)
            {
                MParentZone zone = data.Value;
                if (zone.Dungeon == type)
                {
                    if (packId == -1)
                    {
                        zoneList.Add(zone);
                    }
                    else if (zone.Pack <= packId)
                    {
                        zoneList.Add(zone);
                    }
                }
            }
            return zoneList;
        }
        return null;
    }
	
    // Retruns the advance exp data of unit
	public static MSpecialUnit GetSpecialUnit(MUnit unit)
	{
		if (unit != null)
		{
			return GetMetaManager().GetMetaObject(unit.ID, "special_unit_xp") as MSpecialUnit;
		}
		return null;
	}

    //Returns the combo data for provided combination of elements
    public static MComboData GetComboForElements(ELEMENT_TYPE e1, ELEMENT_TYPE e2, ELEMENT_TYPE e3)
    {
        EvbeDor.MetaTable<MComboData> comboListTable = GetMetaManager().GetMetaTable("combo_master_list") as EvbeDor.MetaTable<MComboData>;
        if (comboListTable != null && comboListTable.data != null)
        {
            foreach (KeyValuePair<string, MComboData> entry in comboListTable.data)
            {
                MComboData combo = entry.Value;
                if (combo.ComboElement1 == e1 && combo.ComboElement2 == e2 && combo.ComboElement3 == e3)
                {
                    return combo;
                }

            }
        }
        return null;
    }

	public static int GetDiscountedAmountForEvolution(int originalAmount)
	{
		int finalAmount = originalAmount;
		int vipRank = GetGamePlayer().vip_rank + 1;
		MVIPData vipData = GetMetaManager().GetMetaObject(vipRank, "vip_info") as MVIPData;
		finalAmount = (int)(originalAmount * ((100.0f - vipData.EvolveCost) / 100.0f));
		return finalAmount;
	}
	
	public static int GetDiscountedAmountForEnhance(int originalAmount)
	{
		int finalAmount = originalAmount;
		int vipRank = GetGamePlayer().vip_rank + 1;
		MVIPData vipData = GetMetaManager().GetMetaObject(vipRank, "vip_info") as MVIPData;
		finalAmount = (int)(originalAmount * ((100.0f - vipData.EnhanceCost) / 100.0f));
		return finalAmount;
	}
	
	public static void AddAllEquipmentInInventory_DEBUG(EquipmentType type = EquipmentType.None)
	{
		EvbeDor.MetaTable<MItemEquipment> EquipmentTable = GetMetaManager().GetMetaTable("equipment_data") as EvbeDor.MetaTable<MItemEquipment>;
		if(EquipmentTable != null && EquipmentTable.data != null)
		{
			foreach(KeyValuePair<string, MItemEquipment> entry in EquipmentTable.data)
			{
				MItemEquipment meta = entry.Value;
				if(type == EquipmentType.None || (int)type == meta.Type)
				{
					GetGamePlayer().AddEquipment(meta.ID, meta.StackCount);
				}
			}
			GetGamePlayer().IsDirty = true;
		}
	}
	
	public static void AddAllItemsInInventory_DEBUG(MItemMaterial.ItemType type = MItemMaterial.ItemType.None)
	{
		EvbeDor.MetaTable<MItemMaterial> ItemTable = GetMetaManager().GetMetaTable("items_data") as EvbeDor.MetaTable<MItemMaterial>;
		if(ItemTable != null && ItemTable.data != null)
		{
			foreach(KeyValuePair<string, MItemMaterial> entry in ItemTable.data)
			{
				MItemMaterial meta = entry.Value;
				if(type == MItemMaterial.ItemType.None || (int)type == meta.Type)
				{
					GetGamePlayer().AddItem(meta.ID, meta.StackCount);
				}
			}
			GetGamePlayer().IsDirty = true;
		}
	}
	
	public static void AddAllUnitsInInventory_DEBUG()
	{
		EvbeDor.MetaTable<MUnit> unitTable = GetMetaManager().GetMetaTable("unit_stats") as EvbeDor.MetaTable<MUnit>;
		if(unitTable != null && unitTable.data != null)
		{
			foreach(KeyValuePair<string, MUnit> entry in unitTable.data)
			{
				MUnit meta = entry.Value;
				GetGamePlayer().AddUnit(meta.ID, true, true, true);
			}
			GetGamePlayer().IsDirty = true;
		}
	}
	
	public static void UnlockZonesAndQuests_DEBUG(bool enableSmallNode)
	{
        IsSmallNodeEnable = enableSmallNode;
        
		EvbeDor.MetaTable<MDungeonData> dungeonTable = GetMetaManager().GetMetaTable("dungeon_stats") as EvbeDor.MetaTable<MDungeonData>;
		if (dungeonTable != null)
        {
            int dungeonId = 0;
            foreach (KeyValuePair<string, MDungeonData> entry in dungeonTable.data)
            {
                MDungeonData meta = entry.Value;
                if (meta.DungeonType == DUNGEON_TYPE.Normal)
                {
                    if (meta.ID > dungeonId)
                    {
                        dungeonId = (int)meta.ID;
                    }
                }
            }

            GetGamePlayer().m_curNormalNode = dungeonId;
			GetGamePlayer().IsDirty = true;
        }
	}
	
	public static void AddAllEvolutionItemsInInventory_DEBUG()
	{
		EvbeDor.MetaTable<MEvolutionMaterial> evoTable = GetMetaManager().GetMetaTable("evo_material_list") as EvbeDor.MetaTable<MEvolutionMaterial>;
		if(evoTable != null && evoTable.data != null)
		{
			int stackCount = 99;
			foreach(KeyValuePair<string, MEvolutionMaterial> entry in evoTable.data)
			{
				MEvolutionMaterial meta = entry.Value;
				GetGamePlayer().AddEvolutionItem(meta.ID, stackCount);
			}
			GetGamePlayer().IsDirty = true;
		}
	}
	
	public static void UnlockZone_DEBUG(uint zoneId)
	{
		MParentZone zone = GetMetaManager().GetMetaObject((long)zoneId, "parent_zone") as MParentZone;
						
		ParentZone pZone = GetGamePlayer().GetParentZone( zone.ID );
		if( pZone == null )
		{
			pZone = GetGamePlayer().NewZoneUnlocked( zone.ID );
		}
		
		List<MLevelStats> quests = pZone.GetZoneQuests( true );
		MLevelStats lastQuest = null;
		
		foreach( MLevelStats quest in quests )
		{
			if( lastQuest == null )
			{
				lastQuest = quest;
			}
			else if( lastQuest.LevelId < quest.LevelId )
			{
				lastQuest = quest;
			}
			else if( lastQuest.LevelId == quest.LevelId && lastQuest.NodeId < quest.NodeId )
			{
				lastQuest = quest;
			}
		}

		pZone.reached_quest_id = lastQuest.ID;
		pZone.ChangeQuestID( lastQuest.ID);
		
		MLevelStats nextQuest = GameLoader.Instance.MetaDataManager.GetMetaObject( lastQuest.UnlockLocationId, "level_stats" ) as MLevelStats;
		if( nextQuest.ParentZoneId != lastQuest.ParentZoneId )
		{
			pZone = GetGamePlayer().GetParentZone( nextQuest.ParentZoneId );
			if( pZone != null )
			{
				pZone.ChangeQuestID( nextQuest.ID );
			}
			else
			{
				pZone = GetGamePlayer().NewZoneUnlocked( nextQuest.ParentZoneId );
				pZone.ChangeQuestID( nextQuest.ID );
			}
			
		}
	}
	
	public static bool IncreaseUnitLevel_DEBUG( uint unit_dbid, int newLevel )
	{
		if( unit_dbid > 0 )
		{
			Unit unit = GetGamePlayer().GetUnitByID( unit_dbid );
			if( unit != null && newLevel <= unit.getMetaUnit().MaxLevel )
			{
				unit.exp = Convert.ToInt32(unit.GetLevelXP( newLevel ));
				unit.recovery_gained = 0;
				unit.hp_gained = 0;
				unit.attack_gained = 0;
				unit.def_gained = 0;
				unit.dex_gained = 0;

                for (int i = 2; i <= newLevel; ++i)
                {
                    unit.recovery_gained += unit.GetRecAtLevel(i);
                    unit.hp_gained += unit.GetHPAtLevel(i);
                    unit.attack_gained += unit.GetAtkAtLevel(i);
                    unit.def_gained += unit.GetDefAtLevel(i);
                    unit.dex_gained += unit.GetDexAtLevel(i);
                }

				GetGamePlayer().IsDirty = true;
				return true;
			}
		}
		return false;
	}
	
	public static void SetPlayerLevel_DEBUG( int newLevel = 0 )
	{
		if( newLevel == 0 )
		{
			EvbeDor.MetaTable<MPlayerExp> playerXpTable = GetMetaManager().GetMetaTable( "player_xp_data" ) as EvbeDor.MetaTable<MPlayerExp>;
			if( playerXpTable != null && playerXpTable.data != null && playerXpTable.data.Count > 0 )
			{
				newLevel = playerXpTable.data.Count;
			}
		}
		
		GamePlayer player = GetGamePlayer();
		player.exp = player.GetExpAtLevel( newLevel );
		player.SetConfiguration();
		
		player.IsDirty = true;
	}
	
	public static void ClearDLCData_DEBUG()
	{
		if( Directory.Exists( LocalPath.DLCPath ) == true )
		{
			Directory.Delete( LocalPath.DLCPath, true );
		}
	}
	
	public static void ClearItemInventory_DEBUG()
	{
		GetGamePlayer().item_inventory = null;
		GetGamePlayer().IsDirty = true;
	}
	
	public static void ClearEvolutionItemInventory_DEBUG()
	{
		GetGamePlayer().evolve_item_inventory = null;
		GetGamePlayer().IsDirty = true;
	}

    public static Dictionary<string, object> GetDictData(Dictionary<string, EvbeDor.StateObject> dict)
    {
        if (dict != null)
        {
            Dictionary<string, object> newDict = new Dictionary<string, object>();
            foreach (KeyValuePair<string, EvbeDor.StateObject> data in dict)
            {
                newDict.Add(data.Key, data.Value.ToDict());
            }
            return newDict;
        }
        return null;
    }
    #endregion
	
	public static int CompareUnitElement(int a, int b)
	{
		return a.CompareTo(b);
	}
	
	public static GamePlayer GetGamePlayer()
	{
		return (GamePlayer)GameLoader.Instance.GameStateManager.GamePlayer;
	}
	
	public static GameMetaManager GetMetaManager()
	{
		return GameLoader.Instance.MetaDataManager;
	}
	
	public static GameStateManager GetGameStateManager()
	{
		return GameLoader.Instance.GameStateManager;
	}
	
	public static uint GetUniqueID()
	{
		return GetGamePlayer().GetUniqueID;
	}

    public static AchievementManager GetAchievementManager()
    {
        return GetGamePlayer().achievementMGR;
    }
	
	public static string GetUnitColorForPromotionLevel(int level)
	{
		switch( level )
		{
		  case 1:
              return "[FFFFFF]"; // white
		  case 2:
		  case 3:
              return  "[55FF00]"; // green
		  case 4:
		  case 5:
		  case 6:
              return "[00AAFF]"; // blue
		  case 7:
		  case 8:
		  case 9:
		  case 10:
              return "[EC19FF]"; // purple
		  case 11:
              return "[FF9500]"; // orange
		  default:
              return "[FFFFFF]"; // white
		}
	}

    public static void ProcessLink(InboxBroadcastLinkType link, InboxObject inbox_object = null)
    {
        switch (link)
        {
            case InboxBroadcastLinkType.Main:
				break;
            case InboxBroadcastLinkType.Event:

                break;
            case InboxBroadcastLinkType.Gacha:

                break;
            case InboxBroadcastLinkType.Bundle:

                break;
            case InboxBroadcastLinkType.Premium:

                break;
            case InboxBroadcastLinkType.UrlExternal:

                break;
        }
    }

    public static void CheckAndLaunchNewsPopup(bool bForce = false)
    {
        InboxService serviceInbox = EvbeDor.Service.Get<InboxService>();
        while (serviceInbox.IsFetchingData)
        {
            return;
        }
        List<InboxObject> listNews = serviceInbox.InboxBroadcastObjectList;
        if (listNews != null && listNews.Count > 0 && false == bForce)
        {
            bool isForceToShowPopup = false;
            foreach (InboxObject tmpData in listNews)
            {
                isForceToShowPopup = true;
                break;
            }

            if (isForceToShowPopup)
            {
            }
        }
    }

    public static BattleData GetFinalBossBattleForTutorial()
    {
        BattleData data = GetGamePlayer().GetBattleForQuest(GameConstant.TUTORIAL_START_BOSS_TERRAIN_ID, false /*dontProgress*/);
        D.Error( "[GameUtility.cs] getting boss data!: " + data, false );
        return data;
    }

    public static List<Unit> GetPlayerUnitsForStartBossBattle()
    {
        List<Unit> playerUnitList = new List<Unit>(6);
        playerUnitList.Add(new Unit(483));
        playerUnitList.Add(new Unit(283));
        playerUnitList.Add(new Unit(463));
        playerUnitList.Add(new Unit(375));
        playerUnitList.Add(new Unit(323));
        playerUnitList.Add(new Unit(301));
        return playerUnitList;
    }


    public static List<AppstoreItem> GetAppStoreItemListFromServerList(List<MShopPackInfo> packs, ShopState pack_type)
    {
        if (packs != null && packs.Count > 0)
        {
            List<AppstoreItem> PurchasePackList = new List<AppstoreItem>(packs.Count);
            foreach (MShopPackInfo pack in packs)
            {
                AppstoreItem entry = new AppstoreItem((int)pack.ID, (int)pack_type, pack.ProductId, pack.ID.ToString(), pack.Price.ToString(), Consumable.kConsumable, null, string.Empty, string.Empty);
                PurchasePackList.Add(entry);
            }
            return PurchasePackList;
        }
        return null;
    }

    public static int GetShardAmount(uint unit_id)
    {
        uint amount = 0;
        MPlayerUnitData meta_data = GetMetaManager().GetMetaObject(unit_id, "unit_data") as MPlayerUnitData;
        if(meta_data != null)
        {
            switch(meta_data.BaseRarity)
            {
                case 1:
                    amount = 7;
                    break;
                case 2:
                    amount = 18;
                    break;
                case 3:
                    amount = 30;
                    break;
                case 4:
                    amount = 30;
                    break;
                case 5:
                    amount = 30;
                    break;
                case 6:
                    amount = 30;
                    break;
            }
        }
        return (int)amount;
    }

    public static Dictionary<string, object> GetNextZoneData()
    {
        GamePlayer gamePlayer = GetGamePlayer();

        Dictionary<string, object> nextZoneInfo = gamePlayer.GetExtraInfo(GameConstant.KEY_NEXT_ZONE, GameConstant.KEY_NEXT_ZONE_ID);
        if (nextZoneInfo == null)
        {
            MLevelStats currentLevel = GetMetaManager().GetMetaObject(GameConstant.TUTORIAL_INCARNAM_NODE_3, "level_stats") as MLevelStats;
            MLevelStats nextLevel = GameLoader.Instance.MetaDataManager.GetMetaObject(currentLevel.UnlockLocationId, "level_stats") as MLevelStats;

            nextZoneInfo = new Dictionary<string,object>();
            nextZoneInfo.Add(GameConstant.KEY_NEXT_ZONE_ID, nextLevel.ParentZoneId);
            nextZoneInfo.Add(GameConstant.KEY_CURRENT_ZONE_ID, currentLevel.ParentZoneId);
            
            gamePlayer.SaveExtraInfo(GameConstant.KEY_NEXT_ZONE, GameConstant.KEY_NEXT_ZONE_ID, nextZoneInfo);
        }
        
        return nextZoneInfo;
    }

    public static void CheckNextZoneDLC()
    {
    }

    public static List<StageResult> FinishBattleByPass(BattleData data, int totalPass)
    {
        uint qid = data.qid;
        BattleData newBattleData = GetGamePlayer().GetBattleForQuest(qid, true);
        StageResult newStageResult = data.FinishBattleByPass();
        List<StageResult> stageResults = new List<StageResult>(totalPass);
        stageResults.Add(newStageResult);

        for (int i = 1; i < totalPass; i++)
        {
            newBattleData = GetGamePlayer().GetBattleForQuest(qid, true);
            newStageResult = newBattleData.FinishBattleByPass();
            stageResults.Add(newStageResult);
        }

        return stageResults;
    }

    public static int GetRandomTipIDForLoadingScreen()
    {
        MCustomVariable custom_value = GetMetaManager().GetMetaObject(GameConstant.LOADING_SCREEN_TIP_COUNT_ID, "game_variables") as MCustomVariable;
        int tip_id = 1;
        if (custom_value != null)
        {
            int total_count = 0;
            int.TryParse(custom_value.Value, out total_count);

            tip_id = UnityEngine.Random.Range(1, (total_count+1));
        }
        return tip_id;
    }

    public static void CopyAssetsForHDDevice()
    {
        #region bt folder
        //btn folder
        string srcPath = GetStreamingAssetPath() + ResourceService.GetLocalPathForKey("btn");
        string dataPath = LocalPath.DLCPath + ResourceService.GetPathForKey("btn");
        D.Warn("Terrain Asset Path =  " + Path.GetFullPath(srcPath) + " DLC path " + dataPath, false);

        string[] files = Directory.GetFiles(srcPath);
        if (!Directory.Exists(dataPath))
        {
            Directory.CreateDirectory(dataPath);
        }
        CopyFilesFromDir(files, dataPath);
        #endregion

        #region dp folder
        //dp folder
        srcPath = GetStreamingAssetPath() + ResourceService.GetLocalPathForKey("dp");
        dataPath = LocalPath.DLCPath + ResourceService.GetPathForKey("dp");
        D.Warn("DungeonSelect Asset Path =  " + Path.GetFullPath(srcPath) + " DLC path " + dataPath, false);

        files = Directory.GetFiles(srcPath);
        if (!Directory.Exists(dataPath))
        {
            Directory.CreateDirectory(dataPath);
        }
        CopyFilesFromDir(files, dataPath);
        #endregion

        #region bbb folder
        //sound folder
        srcPath = GetStreamingAssetPath() + ResourceService.GetLocalPathForKey("bbb");
        dataPath = LocalPath.DLCPath + ResourceService.GetPathForKey("bbb");
        D.Warn("Sound Asset Path =  " + Path.GetFullPath(srcPath) + " DLC path " + dataPath, false);

        files = Directory.GetFiles(srcPath);
        if (!Directory.Exists(dataPath))
        {
            Directory.CreateDirectory(dataPath);
        }
        CopyFilesFromDir(files, dataPath);
        #endregion
    }

    private static void CopyFilesFromDir(string[] files, string dataPath)
    {
        List<string> exceptionList = new List<string>() { ".DS_Store", ".meta", ".txt", ".tps" };

        foreach (string file in files)
        {
            FileInfo fileInfo = new FileInfo(file);
            string currentDataPath = dataPath + fileInfo.Name;
            if (exceptionList.Contains(fileInfo.Extension) == false && File.Exists(currentDataPath) == false)
            {
                File.Copy(file, currentDataPath);
            }
        }
    }
    
    /// <summary>
    /// Get the list of storytelling content associated with the given levelId
    /// </summary>
    /// <returns>
    /// The list retured will always be ordered in the sequence in which the storytelling needs to be shown
    /// </returns>
    public static List<MStoryTellingData> GetStoryTellingData(uint levelId)
    {
        EvbeDor.MetaTable<MStoryTellingData> storyTellingTable = GetMetaManager().GetMetaTable("npc_dialog") as MetaTable<MStoryTellingData>;
        if (storyTellingTable != null && storyTellingTable.data != null)
        {
            List<MStoryTellingData> storyTellingList = new List<MStoryTellingData>();
            foreach (KeyValuePair<string, MStoryTellingData> entry in storyTellingTable.data)
            {
                MStoryTellingData storyData = entry.Value;
                if (storyData.DialogLocationId == levelId)
                {
                    storyTellingList.Add(storyData);
                }
            }
            
            if(storyTellingList.Count > 0)
            {
                // Sorting the storytelling in ascending, because we need to present the storytelling information in the same order as they appear in Metadata
                storyTellingList.Sort((MStoryTellingData d1, MStoryTellingData d2) => { return d1.ID.CompareTo(d2.ID); });
            }

            return storyTellingList;
        }
        return null;
    }

    public static List<MComboData> GetAllPossibleCombos(List<Unit> units)
    {
       List<int> eCombo = new List<int>(3) { 0, 0, 0 };
        List<Unit> sortedUnits = new List<Unit>(units);
        sortedUnits.RemoveAll(unit => unit == null);
        if (sortedUnits.Count < 3)
        {
            return null;
        }

        GamePlayer playerData = GetGamePlayer();
        Dictionary<string, ComboData> comboMap = new Dictionary<string, ComboData>();
        List<MComboData> matchingCombos = new List<MComboData>();

        for (int i = 0; i < sortedUnits.Count; ++i)
        {
            eCombo[0] = sortedUnits[i].getMetaUnit().UnitElement; 
            for (int j = 0; j < sortedUnits.Count; ++j)
            {
                if (j == i)
                {
                    continue;
                }
                eCombo[1] = sortedUnits[j].getMetaUnit().UnitElement;
                for (int k = 0; k < sortedUnits.Count; ++k)
                {
                    if (k == i || k == j)
                    {
                        continue;
                    }
                    eCombo[2] = sortedUnits[k].getMetaUnit().UnitElement;
                    string id = string.Format("{0},{1},{2}", eCombo[0], eCombo[1], eCombo[2]);
                    if (!(comboMap.ContainsKey(id)))
                    {
                        ComboData combo = playerData.GetCombo((ELEMENT_TYPE)eCombo[0], (ELEMENT_TYPE)eCombo[1], (ELEMENT_TYPE)eCombo[2]);
                        if (combo != null)
                        {
                            Debug.Log("Possible Combo Elements are " + id);
                            comboMap.Add(id, combo);
                            matchingCombos.Add(combo.GetComboMeta());
                        }
                    }
                }
            }
        }
        return matchingCombos.Count > 0 ? matchingCombos : null;
    }
    
    public static void CheckAchievementForBuildingUpgrade()
    {
        int totalBuildingLevel = -1;
         EvbeDor.MetaTable<MCraftingBuilding> craftBuildingTable = GetMetaManager().GetMetaTable( "buildings") as EvbeDor.MetaTable<MCraftingBuilding>;
         if( craftBuildingTable != null && craftBuildingTable.data.Count > 0)
         {
             foreach( KeyValuePair<string, MCraftingBuilding> entry in craftBuildingTable.data )
             {
                 MCraftingBuilding mClass = entry.Value;
                 CraftingBuilding cBuilding = GetGamePlayer().GetCraftingBuilding(mClass);
                 if( cBuilding != null )
                 {
                     if( cBuilding.buildingId == 1 || cBuilding.buildingId == 2 )
                     {
                         if( totalBuildingLevel == -1 || cBuilding.buildingLevel < totalBuildingLevel )
                         {
                             totalBuildingLevel = cBuilding.buildingLevel;
                         }
                     }             
                 }
             }
         }
        
        if (totalBuildingLevel != -1)
        {
            GetAchievementManager().AchievementActionCompleted(MAchievementData.AchievementType.UpgradeAllVillageBuilding ,0 ,totalBuildingLevel);
        }      
    }

    
    public static List<HowToGetData> GetDungeonListByUnitId(uint unitId)
    {
        List<HowToGetData> returnList = new List<HowToGetData>();
        List<MItemLoot> tempItemLootList = new List<MItemLoot>();
        EvbeDor.MetaTable<MItemLoot> itemLootTable = GetMetaManager().GetMetaTable("loot_data") as EvbeDor.MetaTable<MItemLoot>;
        foreach(MItemLoot item in itemLootTable.data.Values)
        {
            if(item.ItemId == (long)unitId)
            {
                tempItemLootList.Add(item);
            }
        }

        EvbeDor.MetaTable<MDungeonData> dungeonTable = GetMetaManager().GetMetaTable( "dungeon_stats") as EvbeDor.MetaTable<MDungeonData>;
        List<MDungeonData> tempDungeonList = new List<MDungeonData>();
        foreach(MDungeonData dungeon in dungeonTable.data.Values)
        {
            foreach(MItemLoot lootItem in tempItemLootList)
            {
                if(lootItem.GroupId == dungeon.LootTableRefId)
                {
                    tempDungeonList.Add(dungeon);
                    break;
                }
            }
        }
        
        
        foreach(MDungeonData data in tempDungeonList)
        {
            HowToGetData howToGetData = new HowToGetData(data.ID, IsDungeonUnlock(data), data.IsElite(), GetDungeonClearedStars(data.ID));
            returnList.Add(howToGetData);
        }
        
        return returnList;
    }
    
    public static MDungeonData GetDungeonData( uint id )
	{
		return GetMetaManager().GetMetaObject((long)id, "dungeon_stats") as MDungeonData;
	}

    /// <summary>
    /// gets the meta dungeon data from the list of dungeons having DungeonType as 'type' for given chapter
    /// this function gives the normal dungeon node list, if type property set to Elite
    /// it will give you the Elite dungeon node list for given chapter
    /// </summary>
    /// <param name="chapterId">
    /// A <see cref="System.Int32"/>
    /// </param>
    /// <param name="type">
    /// A <see cref="DUNGEON_TYPE"/>
    /// </param>
    /// <returns>
    /// A <see cref="List<MDungeonData>"/>
    /// </returns>
    public static List<MDungeonData> GetDungeonNodeList(int chapterId, DUNGEON_TYPE type = DUNGEON_TYPE.Normal)
    {
        List<MDungeonData> dungeonNodeList = new List<MDungeonData>();
        EvbeDor.MetaTable<MDungeonData> dungeonTable = GetMetaManager().GetMetaTable( "dungeon_stats") as EvbeDor.MetaTable<MDungeonData>;
        foreach(KeyValuePair<string, MDungeonData> entry in dungeonTable.data)
        {   
            MDungeonData dungeonData = entry.Value;
            if(dungeonData.DungeonType == type && dungeonData.Chapter == chapterId )
            {
                dungeonNodeList.Add(dungeonData);
            }
        }
        return dungeonNodeList;
    }

    /// <summary>
    /// gets the meta dungeon data from the list of dungeons having DungeonType as Normal and Elite for given chapter
    /// whichever Normal or Elite, dungeon data is added into the list
    /// </summary>
    /// <param name="chapterId">
    /// A <see cref="System.Int32"/>
    /// </param>
    /// <returns>
    /// A <see cref="List<MDungeonData>"/>
    /// </returns>
    public static List<MDungeonData> GetDungeonNodeListNormalAndElite(int chapterId)
    {
        List<MDungeonData> dungeonNodeList = new List<MDungeonData>();
        EvbeDor.MetaTable<MDungeonData> dungeonTable = GetMetaManager().GetMetaTable( "dungeon_stats") as EvbeDor.MetaTable<MDungeonData>;
        foreach(KeyValuePair<string, MDungeonData> entry in dungeonTable.data)
        {   
            MDungeonData dungeonData = entry.Value;
            if (dungeonData.DungeonType == DUNGEON_TYPE.Normal || dungeonData.DungeonType == DUNGEON_TYPE.Elite)
            {
                if (dungeonData.Chapter == chapterId)
                {
                    dungeonNodeList.Add(dungeonData);
                }
            }
        }
        return dungeonNodeList;
    }
    
    public static bool IsDungeonUnlock(uint id)
	{
		MDungeonData dungeonData = GetDungeonData(id);
		return IsDungeonUnlock(dungeonData);
	}
    
    public static bool IsDungeonUnlock(MDungeonData dungeonData)
    {
        if( dungeonData != null )
        {
            if(dungeonData.IsElite())
            {
				return IsEliteDungeonUnlocked(dungeonData);
            }
            else
            {
                return GetGamePlayer().m_curNormalNode >= dungeonData.ID;
            }
        }
        return false;
    }

    public static bool IsEliteDungeonUnlocked (MDungeonData dungeonData)
    {
        if (!IsChapterComplete(1))
        {
            return false;
        }
        if (dungeonData.IsElite())
        {
            return IsNodeComplete(GetNormalDungeonData(dungeonData));
        }
        return IsNodeComplete(dungeonData);
    }



    /// <summary>
    /// gets the first node of the chapter 'chapter'
    /// </summary>
    /// <param name="chapter">
    /// A <see cref="System.Int32"/>
    /// </param>
    /// <returns>
    /// A <see cref="MDungeonData"/>
    /// </returns>
    public static MDungeonData GetFirstNode(int chapter)
    {
        EvbeDor.MetaTable<MDungeonData> dungeonTable = GetMetaManager().GetMetaTable( "dungeon_stats") as EvbeDor.MetaTable<MDungeonData>;
        foreach(KeyValuePair<string, MDungeonData> entry in dungeonTable.data)
        {   
            MDungeonData dungeonData = entry.Value;
            if(dungeonData.Chapter == chapter && dungeonData.IsNormal() && dungeonData.Node == 1 )
            {
                return dungeonData;
            }
        }
        return null;
    }

    /// <summary>
    /// gets the last node of the chapter 'chapter'
    /// As of now async normal dungeon has only 15 nodes out of 18 nodes in sync, remaining 3 nodes will be made async
    /// 15th node here is the just before boss node or final node of this chapter, respective for each chapter
    /// </summary>
    /// <param name="chapter">
    /// A <see cref="System.Int32"/>
    /// </param>
    /// <returns>
    /// A <see cref="MDungeonData"/>
    /// </returns>
    public static MDungeonData GetLastNode(int chapter)
    {
        EvbeDor.MetaTable<MDungeonData> dungeonTable = GetMetaManager().GetMetaTable( "dungeon_stats") as EvbeDor.MetaTable<MDungeonData>;
        foreach(KeyValuePair<string, MDungeonData> entry in dungeonTable.data)
        {   
            MDungeonData dungeonData = entry.Value;
            if( dungeonData.Chapter == chapter && dungeonData.IsNormal() && dungeonData.Node == 15)
            {
                return dungeonData;
            }
        }
        return null;
    }

    /// <summary>
    /// returns true/false depending on whether the last node of chapter is finished/completed by the player
    /// </summary>
    /// <param name="chapter">
    /// A <see cref="System.Int32"/>
    /// </param>
    /// <returns>
    /// A <see cref="System.Boolean"/>
    /// </returns>
    public static bool IsChapterComplete(int chapter)
    {
        MDungeonData dungeonData = GetLastNode(chapter);
        if(dungeonData == null)
        {
            return false;
        }
        return IsNodeComplete(dungeonData);
    }
    public static bool IsNodeComplete(MDungeonData dungeonData)
    {
        Dictionary<string, object> playerHistory = GameUtility.GetGamePlayer().GetPlayerHistory("level_stats", dungeonData.ID);
        if(playerHistory != null)
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Gets the highest chapter unlocked by the player
    /// </summary>
    /// <returns>
    /// A <see cref="System.Int32"/>
    /// </returns>
    public static int GetUnlockedChapter()
    {
        MDungeonData dungeonData = GetDungeonData((uint)GetGamePlayer().m_curNormalNode);
        if (dungeonData == null)
        {
            return 0;
        }
        return dungeonData.Chapter;
    }

    public static int GetEliteDungeonID (MDungeonData dungeonData)
    {
        EvbeDor.MetaTable<MDungeonData> dungeonTable = GetMetaManager().GetMetaTable("dungeon_stats") as EvbeDor.MetaTable<MDungeonData>;
        foreach(KeyValuePair<string, MDungeonData> entry in dungeonTable.data)
        {   
            MDungeonData data = entry.Value;
            if(data.IsElite() && data.Chapter == dungeonData.Chapter && data.Node == dungeonData.Node )
            {
                return (int)data.ID;
            }
        }
        return 0;
    }
    
    public static MDungeonData GetEliteDungeonData(MDungeonData dungeonData)
    {
        EvbeDor.MetaTable<MDungeonData> dungeonTable = GetMetaManager().GetMetaTable("dungeon_stats") as EvbeDor.MetaTable<MDungeonData>;
        foreach(KeyValuePair<string, MDungeonData> entry in dungeonTable.data)
        {   
            MDungeonData data = entry.Value;
            if(data.IsElite() && data.Chapter == dungeonData.Chapter && data.Node == dungeonData.Node )
            {
                return data;
            }
        }
        return null;
    }

    public static MDungeonData GetNormalDungeonData(MDungeonData dungeonData)
    {
        EvbeDor.MetaTable<MDungeonData> dungeonTable = GetMetaManager().GetMetaTable("dungeon_stats") as EvbeDor.MetaTable<MDungeonData>;
        foreach(KeyValuePair<string, MDungeonData> entry in dungeonTable.data)
        {   
            MDungeonData data = entry.Value;
            if(!data.IsElite() && data.Chapter == dungeonData.Chapter && data.Node == dungeonData.Node )
            {
                return data;
            }
        }
        return null;
    }

	public static MUnitData GetUnitData( uint id )
	{
		MUnitData unitData = null;
		
		unitData = GetMobUnitData( id );
		
		if( unitData == null )
		{
			unitData = GetPlayerUnitData( id );
		}
		
		return unitData;
	}
	
	public static MPlayerUnitData GetPlayerUnitData( uint id )
	{
		return GetMetaManager().GetMetaObject( (long)id, "unit_data" ) as MPlayerUnitData;
	}
	
	public static MMobUnitData GetMobUnitData( uint id )
	{
		return GetMetaManager().GetMetaObject( (long)id, "monster_data" ) as MMobUnitData;
	}

    public static int GetDungeonClearedStars(uint dungeonId)
    {
        Dictionary<string, object> playerHistory = GameUtility.GetGamePlayer().GetPlayerHistory("level_stats", dungeonId);
        int stars = 0;
        if (playerHistory != null)
        {
            stars = (playerHistory.ContainsKey(GameConstant.KEY_LEVEL_STARS_GAINED)) ? Convert.ToInt32(playerHistory[GameConstant.KEY_LEVEL_STARS_GAINED]) : 1;
        }
        return stars;
    }

    // Returns meta contents of NON-Unit item
    public static MItemMaterial GetItemData(int itemId)
    {
        return GetMetaManager().GetMetaObject((long)itemId, "items_data") as MItemMaterial;
    }

    // Returns meta contents of NON-Unit item
    public static MItemEquipment GetEquipmentData(int equipmentId)
    {
        return GetMetaManager().GetMetaObject((long)equipmentId, "equipment_data") as MItemEquipment;
    }
    
    /*
    ///Player's Village Level management
    */
    
    /*Get village level at which a particular vortex will be unlocked*/
    public static int GetUnlockVortexEvolveLevel(VortexType type)
    {
        MCustomVariable custom_value = GetMetaManager().GetMetaObject((long)GameConstant.CUSTOM_VARIABLE_UNLOCK_VORTEX_EVOLVE, "game_variables") as MCustomVariable;
        if (custom_value == null)
        {
            return 0;
        }

        int i = (int)type;
        int value = 0;
        
        string[] levels = custom_value.Value.Split(';');
        if(levels == null || i >= levels.Length)
        {
            return 0;
        }
        
        int.TryParse(levels[i], out value);
        return value;
    }
    
    /*Get village level at which a particular vortex will be unlocked*/
    public static int GetUnlockVortexExpLevel(VortexType type)
    {
        MCustomVariable custom_value = GetMetaManager().GetMetaObject((long)GameConstant.CUSTOM_VARIABLE_UNLOCK_VORTEX_EXP, "game_variables") as MCustomVariable;
        if (custom_value == null)
        {
            return 0;
        }

        int i = (int)type;
        int value = 0;
        
        string[] levels = custom_value.Value.Split(';');
        if(levels == null || i >= levels.Length)
        {
            return 0;
        }
        
        int.TryParse(levels[i], out value);
        return value;
    }
    
    /*Get village level at which a particular vortex will be unlocked*/
    public static int GetUnlockVortexGoldLevel(VortexType type)
    {
        MCustomVariable custom_value = GetMetaManager().GetMetaObject((long)GameConstant.CUSTOM_VARIABLE_UNLOCK_VORTEX_GOLD, "game_variables") as MCustomVariable;
        if (custom_value == null)
        {
            return 0;
        }

        int i = (int)type;
        int value = 0;
        
        string[] levels = custom_value.Value.Split(';');
        if(levels == null || i >= levels.Length)
        {
            return 0;
        }
        
        int.TryParse(levels[i], out value);
        return value;
    }

    /*Get village level at which Skill will be unlocked*/
    public static int GetUnlockSkillLevel()
    {
        MCustomVariable custom_value = GetMetaManager().GetMetaObject((long)GameConstant.CUSTOM_VARIABLE_UNLOCK_SKILL, "game_variables") as MCustomVariable;
        if (custom_value == null)
        {
            return 0;
        }
        int value = 0;
        int.TryParse(custom_value.Value, out value);
        return value;
    }

    /*Get village level at which Arena will be unlocked*/
    public static int GetUnlockArenaLevel()
    {
        MCustomVariable custom_value = GetMetaManager().GetMetaObject((long)GameConstant.CUSTOM_VARIABLE_UNLOCK_ARENA, "game_variables") as MCustomVariable;
        if (custom_value == null)
        {
            return 0;
        }
        int value = 0;
        int.TryParse(custom_value.Value, out value);
        return value;
    }

    /*Get village level at which GoldConverter will be unlocked*/
    public static int GetUnlockGoldConverterLevel()
    {
        MCustomVariable custom_value = GetMetaManager().GetMetaObject((long)GameConstant.CUSTOM_VARIABLE_UNLOCK_GOLD_CONVERTER, "game_variables") as MCustomVariable;
        if (custom_value == null)
        {
            return 0;
        }
        int value = 0;
        int.TryParse(custom_value.Value, out value);
        return value;
    }

    /*Get village level at which Merchant will be unlocked*/
    public static int GetUnlockMerchantLevel()
    {
        MCustomVariable custom_value = GetMetaManager().GetMetaObject((long)GameConstant.CUSTOM_VARIABLE_UNLOCK_MERCHANT, "game_variables") as MCustomVariable;
        if (custom_value == null)
        {
            return 0;
        }
        int value = 0;
        int.TryParse(custom_value.Value, out value);
        return value;
    }

    /*Get village level at which BlackSmith will be unlocked*/
    public static int GetUnlockBlacksmithLevel()
    {
        return 0;
    }

    /*Get village level at which Bounty will be unlocked*/
    public static int GetUnlockBountyLevel()
    {
        return 0;
    }
}
