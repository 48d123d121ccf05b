using System.Collections.Generic;
using EvbeDor;

/// <summary>Another player as the social screens show them: name, level and leader unit.</summary>
public class SocialPlayer
{
    /// <summary>Seconds before an ally that was taken into battle can be taken again.</summary>
    public const long ALLY_COOLDOWN = 3600;

    public string playerKey;
    public string name;
    public int level;
    public Unit leaderCard;
    public long lastLoginTime;
    public long lastUsedTime;
    public bool isFavourite;
    public bool isBot;

    /// <summary>The leader unit; the same value as leaderCard.</summary>
    public Unit leader
    {
        get { return leaderCard; }
        set { leaderCard = value; }
    }

    public SocialPlayer()
    {
    }

    public SocialPlayer(SocialPlayer other)
    {
        playerKey = other.playerKey;
        name = other.name;
        level = other.level;
        leaderCard = other.leaderCard;
        lastLoginTime = other.lastLoginTime;
        lastUsedTime = other.lastUsedTime;
        isFavourite = other.isFavourite;
        isBot = other.isBot;
    }

    /// <summary>A player with a leader unit, given as a Unit or, when that is null, in its saved form.</summary>
    public SocialPlayer(string playerKey, string name, int level, Unit leader, long lastLoginTime, Dictionary<string, object> leaderInfo, long lastUsedTime)
    {
        this.playerKey = playerKey;
        this.name = name;
        this.level = level;
        leaderCard = leader ?? ReadUnit(leaderInfo);
        this.lastLoginTime = lastLoginTime;
        this.lastUsedTime = lastUsedTime;
    }

    public SocialPlayer(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary))
    {
    }

    public SocialPlayer(DictionaryExtended info)
    {
        playerKey = info.Get<string>("playerKey");
        name = info.Get<string>("name");
        level = info.Get<int>("level");
        leaderCard = ReadUnit(info.Get<Dictionary<string, object>>("leader"));
        lastLoginTime = info.Get<long>("lastLoginTime");
        lastUsedTime = info.Get<long>("lastUsedTime");
        isFavourite = info.Get<bool>("isFavourite");
        isBot = info.Get<bool>("isBot");
    }

    private static Unit ReadUnit(Dictionary<string, object> info)
    {
        if (info == null)
        {
            return null;
        }
        Unit unit = new Unit();
        unit.FromDict(new DictionaryExtended(info));
        return unit;
    }

    /// <summary>An ally can fight once its leader is known and its cooldown since the last use is over.</summary>
    public bool CanUseForBattle()
    {
        return leaderCard != null && EvbeDorUtilities.CurrentTimeStamp() - lastUsedTime >= ALLY_COOLDOWN;
    }

    public virtual Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> info = new Dictionary<string, object>();
        info.Add("playerKey", playerKey);
        info.Add("name", name);
        info.Add("level", level);
        info.Add("leader", leaderCard != null ? leaderCard.ToDict() : null);
        info.Add("lastLoginTime", lastLoginTime);
        info.Add("lastUsedTime", lastUsedTime);
        info.Add("isFavourite", isFavourite);
        info.Add("isBot", isBot);
        return info;
    }
}
