using System.IO;
using EvbeDor;
using UnityEngine;

/// <summary>Loads the assets shipped with the game.</summary>
public class AssetService : Service
{
    public Object LoadFromResource(string path, string name)
    {
        return Resources.Load(Path.Combine(path, name));
    }
}
