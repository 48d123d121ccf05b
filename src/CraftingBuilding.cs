/*
 * Extends Building with per-level crafting data, recipe lists and a notification state, all read
 * through GameUtility metadata. The level methods fetch this building's level list and treat its
 * count as the level ceiling. They sort the list with CompareBuildings so that the 1-based
 * buildingLevel can index it: the current level is at buildingLevel-1 and the next level is at
 * buildingLevel. The recipe methods read the "recipe_list_data" table and copy the entries they
 * keep into a new dictionary. Adding or removing keys in a result leaves the table's dictionary
 * unchanged.
 */
using System.Collections.Generic;
using EvbeDor;

public class CraftingBuilding : Building
{

	public CraftingBuilding()
	{
		buildingType = BuildingType.BuildingTypeCrafting;
	}

	public CraftingBuilding (uint b_id)
	: base(b_id)
	{
		buildingType=BuildingType.BuildingTypeCrafting;
	}
	/// <summary>
	/// Raises the level by one only while it is below the number of level entries. With 5 entries,
	/// a level-5 building stays at 5 and the method returns false. It also returns false when there
	/// is no data list. A successful upgrade reports two achievement actions and then runs the
	/// building-upgrade achievement check.
	/// </summary>
	public bool UpgradeBuilding()
	{
		List<MCraftingBuildingData> bData=GameUtility.GetCraftingBuildingData(buildingId, -1);
		if (bData!=null)
		{
			int maxLevel=bData.Count;
			if(buildingLevel<maxLevel)
			{
				buildingLevel++;
				GameUtility.GetAchievementManager().AchievementActionCompleted(MAchievementData.AchievementType.UpgradeCraftingBuilding, buildingId, buildingLevel);
				GameUtility.GetAchievementManager().AchievementActionCompleted(MAchievementData.AchievementType.UpgradeAnyVillageBuilding, 0, buildingLevel);
				GameUtility.CheckAchievementForBuildingUpgrade();
				return true;
			}			
		}
		return false;
	}	

	public MCraftingBuildingData GetNextLevelData()
	{
		List<MCraftingBuildingData> bData=GameUtility.GetCraftingBuildingData(buildingId, -1);
		
		if (bData!=null)
		{
			int maxLevel=bData.Count;
			// The ceiling is capped at 10 here, so with 12 entries a level-10 building gets null.
			maxLevel = (maxLevel > 10) ?10:maxLevel;
			
			if(buildingLevel<maxLevel)
			{
				// After sorting, index buildingLevel is the next level, so a level-3 building
				// reads bData[3], the fourth entry.
				bData.Sort(MCraftingBuildingData.CompareBuildings);
				return bData[buildingLevel];
			}
		}
		return null;
	}

	public MCraftingBuildingData GetCurrentLevelData()
	{
		List<MCraftingBuildingData> bData=GameUtility.GetCraftingBuildingData(buildingId, -1);
		if (bData!=null)
		{
			bData.Sort(MCraftingBuildingData.CompareBuildings);
			// A level-3 building reads bData[2].
			return bData[buildingLevel-1];
		}
		return null;
	}

	/// <summary>
	/// Copies every recipe in the table without checking the building or its level.
	/// </summary>
	public Dictionary<string,MItemRecipe>  GetRecipes()
	{
		Dictionary<string, MItemRecipe> recipeList=((MetaTable<MItemRecipe>)GameUtility.GetMetaManager().GetMetaTable("recipe_list_data")).data;
		Dictionary<string,MItemRecipe> usableRecipe= new Dictionary<string,MItemRecipe>();
		foreach(KeyValuePair<string, MItemRecipe> recipe in recipeList)
		{
			usableRecipe.Add(recipe.Key,recipe.Value);
		}		
		return usableRecipe;
	}
	
	public MItemRecipe GetRecipeByID(uint id,bool byPassLevelReq=false)
	{
		Dictionary<string, MItemRecipe> recipeList=((MetaTable<MItemRecipe>)GameUtility.GetMetaManager().GetMetaTable("recipe_list_data")).data;
		// Matches on each recipe's ID rather than the dictionary key and returns the first match,
		// or null if none matches.
		foreach(KeyValuePair<string, MItemRecipe> recipe in recipeList)
		{
			MItemRecipe recipeObj=recipe.Value;
			
			// Without the bypass, the recipe must be one that the building offers (GetRecipes).
			if(recipeObj.ID==id && (byPassLevelReq || GetRecipes().ContainsKey(recipe.Key)))
			{
				return recipeObj;
			}
		}		
		return null;
	}

	/// <summary>
	/// The result depends only on buildingId. Ids 1 and 2 copy every recipe, and any other id gets
	/// an empty dictionary.
	/// </summary>
	public Dictionary<string,MItemRecipe> GetFilterRecipeItems(FILTER_TYPE filterType)
	{
		Dictionary<string, MItemRecipe> recipeList=((MetaTable<MItemRecipe>)GameUtility.GetMetaManager().GetMetaTable("recipe_list_data")).data;
		Dictionary<string,MItemRecipe> filteredRecipes= new Dictionary<string,MItemRecipe>();
		
		foreach(KeyValuePair<string, MItemRecipe> recipe in recipeList)
		{
			if(buildingId==2u)
			{
				filteredRecipes.Add(recipe.Key,recipe.Value);
			}
			else if(buildingId==1u)
			{
				filteredRecipes.Add(recipe.Key,recipe.Value);
			}
		}		
		return filteredRecipes;
		
	}
	
	/// <summary>
	/// ALL keeps every recipe. Otherwise a recipe is kept when its crafted equipment's Type is 1
	/// for WEAPON, 2 for ARMOR or 3 for ACCESSORY.
	/// </summary>
	public Dictionary<string,MItemRecipe> GetFilterRecipeItems(EQUIP_TYPE type)
	{
		Dictionary<string, MItemRecipe> recipeList=((MetaTable<MItemRecipe>)GameUtility.GetMetaManager().GetMetaTable("recipe_list_data")).data;
		Dictionary<string,MItemRecipe> filteredRecipes= new Dictionary<string,MItemRecipe>();
		
		foreach(KeyValuePair<string, MItemRecipe> recipe in recipeList)
		{
			MItemRecipe recipeObj=recipe.Value;
			MItemEquipment itemObj=GameUtility.GetGamePlayer().GetCraftedEquipmentByRecipeID(recipeObj.ItemId);
			
			if(type==EQUIP_TYPE.ALL)
			{
				filteredRecipes.Add(recipe.Key,recipe.Value);
			}
			else if(type==EQUIP_TYPE.WEAPON && itemObj.Type==1)
			{
				filteredRecipes.Add(recipe.Key,recipe.Value);
			}
			else if(type==EQUIP_TYPE.ARMOR && itemObj.Type==2)
			{
				filteredRecipes.Add(recipe.Key,recipe.Value);
			}
			else if(type==EQUIP_TYPE.ACCESSORY && itemObj.Type==3)
			{
				filteredRecipes.Add(recipe.Key,recipe.Value);
			}
		}		
		return filteredRecipes;
	}
	
	/// <summary>
	/// Returns Green at the first Green recipe, otherwise Red if any recipe was Red, else None.
	/// [Red, None, Green] gives Green, and [None, Red] gives Red.
	/// </summary>
	public NotifType getBuildingNotification()
	{
		NotifType notif = NotifType.None;
		Dictionary<string, MItemRecipe> recipeList=((MetaTable<MItemRecipe>)GameUtility.GetMetaManager().GetMetaTable("recipe_list_data")).data;
		foreach(KeyValuePair<string, MItemRecipe> recipe in recipeList)
		{
			MItemRecipe recipeObj=recipe.Value;
			NotifType notifType = recipeObj.GetNotifType();
			
			if(notifType == NotifType.Green)
				return notifType;
			
			if(notifType == NotifType.Red)
				notif = notifType;
		}		
		return notif;
	}
}  
