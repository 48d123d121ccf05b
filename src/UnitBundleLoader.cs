/*
 * Loads one unit's asset bundle and moves its prefab, thumbnail and portrait into a
 * UnitAssetCollection indexed by display unit id. Each load flow first sets m_unitID and m_url. It
 * skips the work when the collection already holds a full set for that id, then runs the base
 * loadBundleFlow. After that it queues one loadAssetFlow per requested, missing asset in a
 * ParallelTasks group and ends with unloadAssetFlow. Every loaded asset comes back through
 * saveResource, which reads m_unitID at that moment, so one flow must finish before another starts
 * on the same loader.
 */
using System.Collections;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class UnitBundleLoader : BundlerLoader
{
    /// <summary>
    /// The second constructor can hand in a collection other code also holds, and clear() empties
    /// it for all of them.
    /// </summary>
    protected UnitAssetCollection m_unitAssets = null;
    /// <summary>
    /// Set by each load flow and read later by saveResource and getUnitResource, so it always names
    /// the most recent flow's unit.
    /// </summary>
    protected uint m_unitID = 0;
    public UnitBundleLoader()
    {
        this.m_unitAssets = new UnitAssetCollection();
    }

    public UnitBundleLoader(UnitAssetCollection unitAssets)
    {
        this.m_unitAssets = unitAssets;
    }


    /// <summary>
    /// Called back per loaded asset. The key's first letter picks the slot, and the asset is stored
    /// under the current m_unitID.
    /// </summary>
    override protected void saveResource(string key, Object asset)
    {
        this.m_unitAssets.setAsset(this.m_unitID, this.getTypeFromKey(key), asset);
    }

    /// <summary>
    /// Resets the id to 0 and the url to empty, and also clears the collection, including one
    /// passed in from outside.
    /// </summary>
    override public void clear()
    {
        this.m_unitID = 0;
        this.m_url = string.Empty;
        this.m_unitAssets.clear();
    }
    
    /// <summary>
    /// Keys are built in the flows as a letter plus the id, e.g. "t1203" gives THUMB and "o1203"
    /// gives PORTRAIT. Any other first letter falls back to PREFAB, and an empty key fails on
    /// key[0].
    /// </summary>
    private UNIT_ASSET_TYPE getTypeFromKey(string key)
    {
        UNIT_ASSET_TYPE type = UNIT_ASSET_TYPE.PREFAB;
        switch (key[0])
        {
            case 'p': type = UNIT_ASSET_TYPE.PREFAB; break;
            case 't': type = UNIT_ASSET_TYPE.THUMB; break;
            case 'o': type = UNIT_ASSET_TYPE.PORTRAIT; break;
            case 'q': 
            case 's': 
            default: type = UNIT_ASSET_TYPE.PREFAB; break;
        }
        return type;
    }   

    /// <summary>
    /// Only looks up the unit of the last flow. Before any flow this is id 0.
    /// </summary>
    public Object getUnitResource(UNIT_ASSET_TYPE type)
    {
        if (this.m_unitAssets == null)
        {
            return null;
        }

        return this.m_unitAssets.getAsset(this.m_unitID, type);        
    }

    public IEnumerator loadUnitResourceFlow(MUnit metaUnit, int unitBundleOption = (int)UNIT_RESOURCE_OPTION.ALL, bool overWrite = false)
    {
        // The PREFAB bit gates the whole flow, so an option with only the thumbnail or portrait
        // bit loads nothing.
        if ((unitBundleOption & (int)UNIT_RESOURCE_OPTION.PREFAB) == 0)
        {
            yield break;
        }

        this.m_unitID = metaUnit.DisplayUnit;
        this.m_url = Service.Get<ResourceService>().GetAssetPathForObject(metaUnit, "du", "k");
        TaskManager taskManager = Service.Get<TaskManager>();
        D.Warn("[INFO]UnitBundleLoader->loadUnitResourceFlow: resource url is " + this.m_url + " for unit id " + metaUnit.DisplayUnit, false);

        // COUNT serves as the number of asset types. Once that many are stored for the id, the
        // bundle is not opened even when overWrite is true.
        if (this.m_unitAssets.getAssetCnt(this.m_unitID) >= (int)UNIT_ASSET_TYPE.COUNT)
        {
            yield break;
        }

        yield return taskManager.StartTask(loadBundleFlow()).UntilDone;

        // isBundleLoadedSuccess is set by the base loader during loadBundleFlow, so it must be
        // read only after that task is done.
        if (!this.isBundleLoadedSuccess)
        {
            yield break;
        }

        ParallelTasks mainTask = new ParallelTasks(taskManager);
        if ((unitBundleOption & (int)UNIT_RESOURCE_OPTION.PREFAB) != 0)
        {
            // overWrite reloads an asset that is already stored. Without it, only missing types
            // are queued.
            if (overWrite || !this.m_unitAssets.doesExist(this.m_unitID, UNIT_ASSET_TYPE.PREFAB))
            { 
                D.Warn("====load " + this.m_unitID + " prefab====", false);
                mainTask.addTask(loadAssetFlow("p" + this.m_unitID.ToString()));
            }
        }                     

        if ((unitBundleOption & (int)UNIT_RESOURCE_OPTION.THUMNAIL) != 0)
        {
            if (overWrite || !this.m_unitAssets.doesExist(this.m_unitID, UNIT_ASSET_TYPE.THUMB))
            {
                D.Warn("====load " + this.m_unitID + " thumbnail====", false);
                mainTask.addTask(loadAssetFlow("t" + this.m_unitID.ToString(), false));
            }
        }                     

        if ((unitBundleOption & (int)UNIT_RESOURCE_OPTION.PORATRAIT) != 0)
        {
            if (overWrite || !this.m_unitAssets.doesExist(this.m_unitID, UNIT_ASSET_TYPE.PORTRAIT))
            {
                D.Warn("====load " + this.m_unitID + " portrait====", false);
                mainTask.addTask(loadAssetFlow("o" + this.m_unitID.ToString()));
            }
        }                     
        mainTask.Start();

        yield return mainTask.UntilDone;
        // Unloading runs only after every queued asset load has finished and been saved.
        yield return taskManager.StartTask(unloadAssetFlow()).UntilDone;
    }

    /// <summary>
    /// Same steps as the MUnit overload, but it adds a null guard and passes "ad" instead of "du"
    /// to the path lookup.
    /// </summary>
    public IEnumerator loadUnitResourceFlow(MUnitData metaUnit, int unitBundleOption = (int)UNIT_RESOURCE_OPTION.ALL, bool overWrite = false)
    {
        if ((unitBundleOption & (int)UNIT_RESOURCE_OPTION.PREFAB) == 0)
        {
            yield break;
        }
        if(metaUnit == null)
        {
            yield break;
        }
        this.m_unitID = metaUnit.DisplayUnit;
        this.m_url = Service.Get<ResourceService>().GetAssetPathForObject(metaUnit, "ad", "k");
        TaskManager taskManager = Service.Get<TaskManager>();
        D.Warn("[INFO]UnitBundleLoader->loadUnitResourceFlow: resource url is " + this.m_url + " for unit id " + metaUnit.DisplayUnit, false);

        if (this.m_unitAssets.getAssetCnt(this.m_unitID) >= (int)UNIT_ASSET_TYPE.COUNT)
        {
            yield break;
        }

        yield return taskManager.StartTask(loadBundleFlow()).UntilDone;

        if (!this.isBundleLoadedSuccess)
        {
            yield break;
        }

        ParallelTasks mainTask = new ParallelTasks(taskManager);
        if ((unitBundleOption & (int)UNIT_RESOURCE_OPTION.PREFAB) != 0)
        {
            if (overWrite || !this.m_unitAssets.doesExist(this.m_unitID, UNIT_ASSET_TYPE.PREFAB))
            { 
                D.Warn("====load " + this.m_unitID + " prefab====", false);
                mainTask.addTask(loadAssetFlow("p" + this.m_unitID.ToString()));
            }
        }                     

        if ((unitBundleOption & (int)UNIT_RESOURCE_OPTION.THUMNAIL) != 0)
        {
            if (overWrite || !this.m_unitAssets.doesExist(this.m_unitID, UNIT_ASSET_TYPE.THUMB))
            {
                D.Warn("====load " + this.m_unitID + " thumbnail====", false);
                mainTask.addTask(loadAssetFlow("t" + this.m_unitID.ToString(), false));
            }
        }                     

        if ((unitBundleOption & (int)UNIT_RESOURCE_OPTION.PORATRAIT) != 0)
        {
            if (overWrite || !this.m_unitAssets.doesExist(this.m_unitID, UNIT_ASSET_TYPE.PORTRAIT))
            {
                D.Warn("====load " + this.m_unitID + " portrait====", false);
                mainTask.addTask(loadAssetFlow("o" + this.m_unitID.ToString()));
            }
        }                     
        mainTask.Start();

        yield return mainTask.UntilDone;
        yield return taskManager.StartTask(unloadAssetFlow()).UntilDone;
    }
}
