using System.Collections;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// The main screen: the way to the gacha, the village, the arena and the vortex; the tutorial's arrow; the daily
/// login and early bird rewards. On load it lets the tutorial see whether a feature has opened.
/// </summary>
public class MainScreenSceneHandler : MonoBehaviour
{
    private GameObject m_arrow;

    public GameObject GetGachaButton { get; private set; }
    public GameObject GetArenaButton { get; private set; }
    public GameObject GetVortexButton { get; private set; }

    void Awake()
    {
        SceneService scenes = Service.Get<SceneService>();
        GetGachaButton = gameObject.AddButton("GachaButton", "Gacha", go => scenes.LoadScene(SceneService.GACHA_SCENE));
        gameObject.AddButton("VillageButton", "Village", go => scenes.LoadScene("Village"));
        GetArenaButton = gameObject.AddButton("ArenaButton", "Arena", go => Service.Get<BattleService>().EnterArena());
        GetVortexButton = gameObject.AddButton("VortexButton", "Vortex", go => ShowVortexPopup());
        m_arrow = gameObject.AddLabel("TutorialArrow", Service.Get<SqlText>().LoadSqlText("MAIN_SCREEN_ARROW_TEXT", gameObject)).gameObject;
    }

    IEnumerator Start()
    {
        RefreshArrow();
        Service.Get<TutorialService>().CheckFeatureTriggers();
        // The first main screen of a later day gives that day's reward, as the end of the tutorial gave the first,
        // once the player is logged in to the server, which keeps the reward's gems.
        while (!Service.Get<GameServerService>().IsLoggedIn)
        {
            yield return null;
        }
        var info = GameUtility.GetGamePlayer().GetExtraInfo("daily_login", "claims");
        if (info != null && new DictionaryExtended(info).Get<string>("last") != EvbeDor.Analytics.AnalyticsFileManager.getStringForDate())
        {
            InitDailyLogin();
            OnDailyLoginClicked();
        }
    }

    /// <summary>The tutorial's arrow shows until the tutorial is done, unless a sequence hides it.</summary>
    public void RefreshArrow()
    {
        TutorialService tutorial = Service.Get<TutorialService>();
        m_arrow.SetActive(!tutorial.isTutorialCompleted && !tutorial.IsArrowInMainScreenHidden);
    }

    /// <summary>The vortexes: each one that the player's level has opened is entered as a quest with its ally, the others say at what level they open.</summary>
    private void ShowVortexPopup()
    {
        GameObject popup = gameObject.ReplaceChild("VortexPopup");
        int level = GameUtility.GetGamePlayer().GetCurrentLevel();
        foreach (MVortexData vortex in (GameUtility.GetMetaManager().GetMetaTable("vortex_data") as MetaTable<MVortexData>).data.Values)
        {
            MVortexData chosen = vortex;
            if (level >= vortex.UnlockLevel)
            {
                popup.AddButton("Vortex" + vortex.VortexType + "Button", vortex.VortexType + " (" + vortex.Difficulty + ")", go => EnterVortex(chosen));
            }
            else
            {
                popup.AddLabel("Vortex" + vortex.VortexType, vortex.VortexType + " opens at level " + vortex.UnlockLevel);
            }
        }
        popup.AddButton("CloseButton", "Close", go => Destroy(popup));
    }

    private void EnterVortex(MVortexData vortex)
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        AnalyticsManager.TrackVortex(vortex.VortexType.ToString(), vortex.Difficulty, player.GetCurrentLevel());
        player.GetBattleForQuest(vortex.ID, false);
        player.SelectAlly();
        Service.Get<SceneService>().EnterBattleScene(false);
    }

    private int DailyLoginDay
    {
        get
        {
            var info = GameUtility.GetGamePlayer().GetExtraInfo("daily_login", "claims");
            return info == null ? 0 : new DictionaryExtended(info).Get<int>("count");
        }
    }

    /// <summary>Shows today's daily login reward.</summary>
    public void InitDailyLogin()
    {
        MDailyLoginReward reward = GameUtility.GetMetaManager().GetMetaObject(DailyLoginDay % 30 + 1, "daily_login_thirty_day") as MDailyLoginReward;
        GameObject popup = gameObject.AddChild("DailyLoginPopup");
        popup.AddLabel("Reward", reward != null ? reward.RewardType + " " + reward.RewardAmount : string.Empty);
        popup.AddButton("DailyLoginButton", "Claim", go => OnDailyLoginClicked());
    }

    /// <summary>Claims today's daily login reward, once a day.</summary>
    public void OnDailyLoginClicked()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        var info = player.GetExtraInfo("daily_login", "claims");
        string today = EvbeDor.Analytics.AnalyticsFileManager.getStringForDate();
        if (info == null || new DictionaryExtended(info).Get<string>("last") != today)
        {
            MDailyLoginReward reward = GameUtility.GetMetaManager().GetMetaObject(DailyLoginDay % 30 + 1, "daily_login_thirty_day") as MDailyLoginReward;
            if (reward != null)
            {
                player.GiveReward(reward.RewardType, reward.RewardAmount);
            }
            player.SaveExtraInfo("daily_login", "claims", new System.Collections.Generic.Dictionary<string, object> { { "count", DailyLoginDay + 1 }, { "last", today } });
        }
        Transform popup = transform.Find("DailyLoginPopup");
        if (popup != null)
        {
            Destroy(popup.gameObject);
        }
    }

    /// <summary>Welcomes the new player, who has come through the first quests.</summary>
    public void InitEarlyBird(bool show)
    {
        if (show)
        {
            Service.Get<PopupService>().ShowGeneralInfoPopup("EARLY_BIRD_TITLE", "EARLY_BIRD_TEXT", string.Empty, true, null, false);
        }
    }
}
