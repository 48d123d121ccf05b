using EvbeDor;

/// <summary>Where the game's downloadable assets lie: in the streaming assets shipped with it, and in the DLC folder.</summary>
public class ResourceService : Service
{
    /// <summary>The folder of an asset kind under the streaming assets.</summary>
    public static string GetLocalPathForKey(string key)
    {
        return "/" + key + "/";
    }

    /// <summary>The folder of an asset kind under the DLC folder.</summary>
    public static string GetPathForKey(string key)
    {
        return key + "/";
    }
}
