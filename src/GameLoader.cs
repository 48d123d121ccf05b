using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// The game's boot, the MonoBehaviour that the player starts first: the services, the texts, the meta data shipped
/// with the game, then the player (saved or new). The player is saved when it changes, and when the application
/// pauses or quits.
/// </summary>
public class GameLoader : MonoBehaviour
{
    public static GameLoader Instance;

    public GameMetaManager MetaDataManager;
    public GameStateManager GameStateManager;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        GameUtility.InitializeGameServices();
        Text.LoadBasicLocalizedTextFromDisk();
        MetaDataManager = new GameMetaManager();
        TextAsset metaData = (TextAsset)Resources.Load("meta_data");
        MetaDataManager.FromDict(new DictionaryExtended(JsonReader.Deserialize<Dictionary<string, object>>(metaData.text)));
        bool saved = EvbeDorUtilities.CheckForExists(LocalPath.GameStatePath, EvbeDorUtilities.GameStateFileName());
        GameStateManager = new GameStateManager(new GamePlayerHandler());
        GameStateManager.Load();
        GamePlayer player = GameUtility.GetGamePlayer();
        D.Log(string.Format("[GameLoader] {0} player: level {1}, units {2}, resources {3}, gems {4}", saved ? "saved" : "new", player.GetCurrentLevel(),
            string.Join(" ", player.GetAllUnits().Values.Select(u => u.unit_id)),
            string.Join(" ", player.resources.Select(r => r.Key + "=" + r.Value)), player.premium_currency));
    }

    void Update()
    {
        GameStateManager.SaveIfDirty();
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            GameStateManager.Save();
        }
    }

    void OnApplicationQuit()
    {
        GameStateManager.Save();
    }
}
