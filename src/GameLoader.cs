using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using JsonFx.Json;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// The game's boot, the MonoBehaviour that the player starts first: the services, the texts, the meta data shipped
/// with the game and the server's updates kept with their version, the asset quality chosen, then the player (saved
/// or new). The player is saved when it changes, and when the application pauses or quits, when the notifications
/// are scheduled anew.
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
        AnalyticsManager.Init();
        Text.LoadBasicLocalizedTextFromDisk();
        MetaDataManager = new GameMetaManager();
        TextAsset metaData = (TextAsset)Resources.Load("meta_data");
        MetaDataManager.FromDict(new DictionaryExtended(JsonReader.Deserialize<Dictionary<string, object>>(metaData.text)));
        MetaDataManager.LoadKeptUpdates();
        GameStatus.LoadVersionInfo();
        EvbeDorUtilities.ResetDeviceTypeKey();
        bool saved = EvbeDorUtilities.CheckForExists(LocalPath.GameStatePath, EvbeDorUtilities.GameStateFileName());
        GameStateManager = new GameStateManager(new GamePlayerHandler());
        GameStateManager.Load();
        if (GameStateManager.GamePlayer == null)
        {
            // An empty player file holds no saved player: the player starts new.
            saved = false;
            System.IO.File.Delete(LocalPath.GameStatePath + EvbeDorUtilities.GameStateFileName());
            GameStateManager.Load();
        }
        GamePlayer player = GameUtility.GetGamePlayer();
        D.Log(string.Format("[GameLoader] {0} player: level {1}, units {2}, resources {3}, gems {4}", saved ? "saved" : "new", player.GetCurrentLevel(),
            string.Join(" ", player.GetAllUnits().Values.Select(u => u.unit_id)),
            string.Join(" ", player.resources.Select(r => r.Key + "=" + r.Value)), player.premium_currency));
    }

    void Start()
    {
        GameUtility.RegisterForPushNotification();
        EnterGame();
    }

    /// <summary>
    /// The player's place, at boot and at a restart: the start scene, whose sequence logs in, for a player who has
    /// not left it (step 0 or none); else the boss fight that its checkpoint loads or the main screen, and a login.
    /// The tutorial enters the player's checkpoint once the scene is loaded.
    /// </summary>
    public void EnterGame()
    {
        int step = GameUtility.GetGamePlayer().GetLastCompletedTutorialStep();
        if (step <= (int)TutorialCPStateID.SettingUp)
        {
            Service.Get<SceneService>().LoadScene(Service.Get<SceneService>().StartScene);
        }
        else if (step != (int)TutorialCPStateID.HardTutorialCheckpoint)
        {
            Service.Get<SceneService>().EnterMainScreen(false);
        }
        Service.Get<TutorialService>().StartTutorial();
        if (step > (int)TutorialCPStateID.SettingUp)
        {
            Service.Get<GameServerService>().StartTask(Service.Get<GameServerService>().LoginFlow());
        }
    }

    /// <summary>Links the player to a social account, on the server and in the saved player.</summary>
    public void MapSocial(string name, string socialId, TYPE_SOCIAL socialType)
    {
        MapSocialRequest request = new MapSocialRequest { name = name, social_id = socialId, social_type = socialType };
        this.StartTask(MapSocialFlow(Service.Get<GameServerService>().MapSocial(request), request));
    }

    private IEnumerator MapSocialFlow(HttpTask task, MapSocialRequest request)
    {
        yield return task.UntilDone;
        if (task.Response.IsSuccess())
        {
            GamePlayer player = GameUtility.GetGamePlayer();
            player.social_id = request.social_id;
            player.social_type = request.social_type;
            player.IsDirty = true;
            FacebookHelper.SaveSocialDetails();
        }
    }

    void Update()
    {
        GameStateManager.SaveIfDirty();
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            KeepQuestToResume();
            GameStateManager.Save();
            RescheduleNotifications();
        }
    }

    void OnApplicationQuit()
    {
        KeepQuestToResume();
        GameStateManager.Save();
        RescheduleNotifications();
    }

    /// <summary>A quest left with the application is kept to resume, as the pause menu's Quit quest keeps it.</summary>
    private void KeepQuestToResume()
    {
        PVEControl quest = FindObjectOfType<PVEControl>();
        if (quest != null && !Service.Get<BattleService>().isBossFight && GameUtility.GetGamePlayer().GetBattleData().result == null)
        {
            quest.RecordResumeData();
        }
    }

    /// <summary>The reminders of the player's energy and of coming back, anew: through the plug-in on Android, else the log.</summary>
    private void RescheduleNotifications()
    {
        NotificationHandler notifications = Application.platform == RuntimePlatform.Android ? new AndroidNotification() : new NotificationHandler();
        notifications.ClearAllLocalNotifications();
        notifications.ReschedAllLocalNotifications();
    }
}
