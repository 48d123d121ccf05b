/*
 * Caches loaded unit assets in a map from unit id to a map from asset type to asset, creating the
 * inner map on the first set for a unit. Lookups give null or 0 for anything not yet set, and
 * clear drops every entry.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// COUNT has the value 3, the number of asset types listed before it.
/// </summary>
public enum UNIT_ASSET_TYPE { PREFAB, THUMB, PORTRAIT, COUNT }

/// <summary>Which parts of a unit's bundle to load: bit flags.</summary>
public enum UNIT_RESOURCE_OPTION { PREFAB = 1, THUMNAIL = 2, PORATRAIT = 4, ALL = 7 }

/// <summary>The loaded assets of units, by unit id and asset type.</summary>
public class UnitAssetCollection
{
    private readonly Dictionary<uint, Dictionary<UNIT_ASSET_TYPE, Object>> m_assets = new Dictionary<uint, Dictionary<UNIT_ASSET_TYPE, Object>>();

    public void setAsset(uint unitID, UNIT_ASSET_TYPE type, Object asset)
    {
        if (!m_assets.ContainsKey(unitID))
        {
            m_assets[unitID] = new Dictionary<UNIT_ASSET_TYPE, Object>();
        }
        // Setting the same unit and type again replaces the earlier asset.
        m_assets[unitID][type] = asset;
    }

    public Object getAsset(uint unitID, UNIT_ASSET_TYPE type)
    {
        return doesExist(unitID, type) ? m_assets[unitID][type] : null;
    }

    public bool doesExist(uint unitID, UNIT_ASSET_TYPE type)
    {
        return m_assets.ContainsKey(unitID) && m_assets[unitID].ContainsKey(type);
    }

    public int getAssetCnt(uint unitID)
    {
        return m_assets.ContainsKey(unitID) ? m_assets[unitID].Count : 0;
    }

    public void clear()
    {
        m_assets.Clear();
    }
}
