/*
 * Holds the player's account values and turns them into and out of a dictionary for saving.
 * processSyncData takes the values the server keeps from a PlayerSyncInfo, and IGameState supplies
 * the Player to use.
 */
using System.Collections.Generic;
using EvbeDor;

/// <summary>The player's account: name, level, currencies and social account.</summary>
public class Player : StateObject
{
    public string name = string.Empty;
    public int level = 1;
    public int exp;
    public int account_type;
    public string social_id = string.Empty;
    public TYPE_SOCIAL social_type;
    public string galnovoLiveUserID = string.Empty;
    public int premium_currency;
    public Dictionary<string, int> resources = new Dictionary<string, int>();

    /// <summary>Takes the values that the server keeps for the player.</summary>
    public virtual void processSyncData(PlayerSyncInfo playerInfo)
    {
        // Only the premium currency is taken from the sync data.
        premium_currency = playerInfo.premium_currency;
    }

    public override Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> info = base.ToDict();
        info.Add("name", name);
        info.Add("level", level);
        info.Add("exp", exp);
        info.Add("account_type", account_type);
        info.Add("social_id", social_id);
        // The social type is saved as its int value.
        info.Add("social_type", (int)social_type);
        info.Add("galnovoLiveUserID", galnovoLiveUserID);
        info.Add("premium_currency", premium_currency);
        // Saved as a copy, so later changes to resources don't reach the returned dictionary.
        info.Add("resources", new Dictionary<string, int>(resources));
        return info;
    }

    public override void FromDict(DictionaryExtended info)
    {
        base.FromDict(info);
        name = info.Get<string>("name");
        level = info.Get<int>("level");
        exp = info.Get<int>("exp");
        account_type = info.Get<int>("account_type");
        social_id = info.Get<string>("social_id");
        social_type = info.Get<TYPE_SOCIAL>("social_type");
        galnovoLiveUserID = info.Get<string>("galnovoLiveUserID");
        premium_currency = info.Get<int>("premium_currency");
        // The resources come back as a dictionary of objects; each value is read through Get<int>
        // into a new dictionary, which replaces the old one rather than merging with it.
        DictionaryExtended saved = new DictionaryExtended(info.Get<Dictionary<string, object>>("resources"));
        resources = new Dictionary<string, int>();
        foreach (string key in saved.Keys)
        {
            resources[key] = saved.Get<int>(key);
        }
    }
}

/// <summary>The player's values that the server keeps and sends with its answers (sync_data).</summary>
public class PlayerSyncInfo
{
    public int premium_currency;
    public int vip_rank;
}

/// <summary>Loads a saved player, or makes a new one.</summary>
public interface IGameState
{
    Player GetPlayer();

    Dictionary<string, string> GetFilesToLoad();
}
