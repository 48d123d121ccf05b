/*
 * Builds the village screen at Awake: four resource-building buttons, each with its own
 * ResourceBuildingHandler, and forge and apothecary buttons that open a crafting popup. A resource
 * building saves its last collection time in the player's extra info under "village" and pays 50
 * units for each full 60 seconds since then, or one batch if it was never collected. The crafting
 * popup is rebuilt after each successful craft or upgrade so that it follows the player's data.
 * Start launches the village tutorial if that tutorial is not completed and the tutorial is idle.
 */
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// The village: the resource buildings to collect from, and the crafting buildings (the forge and the apothecary).
/// The first visit starts the village's tutorial.
/// </summary>
public class VillageUIHandler : MonoBehaviour
{
    public GameObject GetResourceFarmButton { get; private set; }
    public GameObject GetResourceForestButton { get; private set; }
    public GameObject GetResourceMineButton { get; private set; }
    public GameObject GetResourceRiverButton { get; private set; }
    public GameObject GetApothecaryButton { get; private set; }

    void Awake()
    {
        // These are building ids: 3 to 6 key the resource buildings' saved times and resource
        // slots, while 1 and 2 below are looked up in the "buildings" meta table.
        GetResourceFarmButton = ResourceBuildingHandler.Add(gameObject, "FarmButton", 3);
        GetResourceForestButton = ResourceBuildingHandler.Add(gameObject, "ForestButton", 4);
        GetResourceMineButton = ResourceBuildingHandler.Add(gameObject, "MineButton", 5);
        GetResourceRiverButton = ResourceBuildingHandler.Add(gameObject, "RiverButton", 6);
        gameObject.AddButton("ForgeButton", "Forge", go => ShowCraftingBuilding(1));
        GetApothecaryButton = gameObject.AddButton("ApothecaryButton", "Apothecary", go => ShowCraftingBuilding(2));
        gameObject.AddComponent<NavigationLayerHandler>();
    }

    void Start()
    {
        TutorialService tutorial = Service.Get<TutorialService>();
        // If another tutorial step is running, the village tutorial is not started on this visit.
        if (!tutorial.IsTriggerPointCompleted((int)TutorialCPStateID.Village) && tutorial.IsIdle)
        {
            tutorial.changeCPState((int)TutorialCPStateID.Village);
        }
    }

    /// <summary>A crafting building's recipes, to craft from the materials held, and its upgrade.</summary>
    private void ShowCraftingBuilding(uint buildingId)
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        CraftingBuilding building = player.GetCraftingBuilding((MCraftingBuilding)GameUtility.GetMetaManager().GetMetaObject(buildingId, "buildings"));
        GameObject popup = gameObject.ReplaceChild("CraftingPopup");
        popup.AddLabel("Building", "Level " + building.buildingLevel);
        foreach (MItemRecipe recipe in building.GetRecipes().Values)
        {
            // Each button's handler captures its own copy, so a tap crafts that button's recipe.
            MItemRecipe chosen = recipe;
            popup.AddButton("Craft" + recipe.ID, "Craft " + recipe.ItemId + " (" + recipe.GetNotifType() + ")", go =>
            {
                if (player.Craft(chosen))
                {
                    // Only a successful craft rebuilds the popup; a failed one leaves it
                    // unchanged.
                    ShowCraftingBuilding(buildingId);
                }
            });
        }
        popup.AddButton("UpgradeButton", "Upgrade", go =>
        {
            if (building.UpgradeBuilding())
            {
                player.IsDirty = true;
                AnalyticsManager.trackBuildingUpgraded(building.buildingType.ToString(), building.buildingId, building.buildingLevel);
                ShowCraftingBuilding(buildingId);
            }
        });
        popup.AddButton("CloseButton", "Close", go => Destroy(popup));
    }
}

/// <summary>A resource building: it makes resources over time, which a tap collects.</summary>
public class ResourceBuildingHandler : MonoBehaviour
{
    /// <summary>Seconds for a building to make one batch of its resource.</summary>
    public const int PRODUCTION_SECONDS = 60;
    public const int BATCH = 50;

    private uint m_buildingId;

    public static GameObject Add(GameObject village, string name, uint buildingId)
    {
        // The label drops "Button", so "MineButton" shows "Mine"; the click goes to Collect
        // through the listener set below.
        GameObject button = village.AddButton(name, name.Replace("Button", string.Empty), null);
        ResourceBuildingHandler handler = button.AddComponent<ResourceBuildingHandler>();
        handler.m_buildingId = buildingId;
        UIEventListener.Get(button).onClick = go => handler.Collect();
        return button;
    }

    private string ResourceKey
    {
        // Ids 3 to 6 give the keys resource2 to resource5.
        get { return "resource" + (m_buildingId - 1); }
    }

    private long LastCollected
    {
        get
        {
            var info = GameUtility.GetGamePlayer().GetExtraInfo("village", m_buildingId.ToString());
            return info == null ? 0 : new DictionaryExtended(info).Get<long>("collected");
        }
    }

    /// <summary>True once a batch is made since the last collection (a building never collected has one).</summary>
    public bool isResourceAvailable
    {
        get { return EvbeDorUtilities.CurrentTimeStamp() - LastCollected >= PRODUCTION_SECONDS; }
    }

    private void Collect()
    {
        if (!isResourceAvailable)
        {
            return;
        }
        GamePlayer player = GameUtility.GetGamePlayer();
        // If 150 seconds have passed since the saved time, this gives 2 batches, or 100 units, and
        // the availability check above guarantees at least one; a building never collected gets
        // exactly one batch.
        int batches = LastCollected == 0 ? 1 : (int)((EvbeDorUtilities.CurrentTimeStamp() - LastCollected) / PRODUCTION_SECONDS);
        int held;
        player.resources.TryGetValue(ResourceKey, out held);
        player.resources[ResourceKey] = held + batches * BATCH;
        // Saving the current time as the stamp restarts production from this collection.
        player.SaveExtraInfo("village", m_buildingId.ToString(), new Dictionary<string, object> { { "collected", EvbeDorUtilities.CurrentTimeStamp() } });
        D.Log("[Village] collected " + batches * BATCH + " " + ResourceKey);
    }
}
