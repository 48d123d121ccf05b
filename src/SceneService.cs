using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// Loads the game's scenes. A scene is the handler components that its code looks up: loading one makes its root
/// object with those handlers, which build their screens. OnPreSceneLoaded is raised before a load;
/// OnPostSceneLoaded the frame after it.
/// </summary>
public class SceneService : Service
{
    public const string MAIN_SCENE = "MainScreen";
    public const string GACHA_SCENE = "GachaScene";
    public const string BATTLE_SCENE = "Battle";
    public const string ARENA_SCENE = "Arena";
    public const string BATTLE_REWARD_SCENE = "BattleReward";

    public static GalnovoAction OnPreSceneLoaded;
    public static GalnovoAction OnPostSceneLoaded;

    private static readonly Dictionary<string, Type[]> s_scenes = new Dictionary<string, Type[]>
    {
        { "StartScene", new[] { typeof(StartScene) } },
        { MAIN_SCENE, new[] { typeof(MainScreenSceneHandler), typeof(StatusLayerHandler), typeof(UISideMenu), typeof(UIMapHandler), typeof(DebugConsoleHandler) } },
        { GACHA_SCENE, new[] { typeof(GachaScreenSceneHandler), typeof(StatusLayerHandler) } },
        { "Village", new[] { typeof(VillageUIHandler), typeof(StatusLayerHandler) } },
        { BATTLE_REWARD_SCENE, new[] { typeof(BattleRewardSceneNewHandler) } },
        { BATTLE_SCENE, new[] { typeof(PVEControl), typeof(PVEUnitHandler), typeof(StageHandler), typeof(TerrainHandler), typeof(CameraHandler),
            typeof(BattlePrefabPool), typeof(HeroicRushCameraHandler), typeof(PVEAutoBattleHandler), typeof(TreasureBoxHandler),
            typeof(ShopPeddlerHandler), typeof(PlayerStatisticData), typeof(BattleMenuHandler) } },
        { ARENA_SCENE, new[] { typeof(PVPControl), typeof(BattleUnitHandler), typeof(StageHandler), typeof(TerrainHandler), typeof(CameraHandler),
            typeof(BattlePrefabPool), typeof(HeroicRushCameraHandler), typeof(PVPAutoBattleHandler), typeof(TreasureBoxHandler),
            typeof(PlayerStatisticData), typeof(BattleMenuHandler) } },
    };

    public string StartScene
    {
        get { return "StartScene"; }
    }

    public string CurrentScene { get; private set; }

    public void LoadScene(string sceneName)
    {
        if (OnPreSceneLoaded != null)
        {
            OnPreSceneLoaded.InvokeEvent(sceneName);
        }
        Application.LoadLevel(sceneName);
        CurrentScene = sceneName;
        new GameObject(sceneName, s_scenes[sceneName]);
        D.Log("[SceneService] loaded " + sceneName);
        AnalyticsManager.trackViewCount(sceneName);
        StartCoroutine(RaisePostSceneLoaded(sceneName));
    }

    private IEnumerator RaisePostSceneLoaded(string sceneName)
    {
        yield return null;
        if (OnPostSceneLoaded != null)
        {
            OnPostSceneLoaded.InvokeEvent(sceneName);
        }
    }

    /// <summary>Loads a scene anew; when none is named, the game comes back up as at boot, with a new login.</summary>
    public void Restart(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            GameLoader.Instance.EnterGame();
            return;
        }
        LoadScene(sceneName);
    }

    /// <summary>The main screen; saving the player on the way when asked.</summary>
    public void EnterMainScreen(bool save)
    {
        if (save)
        {
            GameUtility.GetGameStateManager().Save();
        }
        LoadScene(MAIN_SCENE);
    }

    /// <summary>The battle of the player's current quest; resume takes up the quest saved when the player left it.</summary>
    public void EnterBattleScene(bool resume)
    {
        Get<BattleService>().isResume = resume;
        Time.timeScale = 1;
        LoadScene(BATTLE_SCENE);
    }

    public bool IsMainScene()
    {
        return CurrentScene == MAIN_SCENE;
    }

    public bool IsGachaScene()
    {
        return CurrentScene == GACHA_SCENE;
    }
}
