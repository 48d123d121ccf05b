using System.Collections;
using System.Linq;
using EvbeDor;
using EvbeDor.Analytics;
using UnityEngine;
using UnityExtensions;

public enum GameErrorType { OtherErrors }

/// <summary>
/// The popups and the tutorial's layers, on a layer that lives across scenes, under the UI's event camera. A popup
/// shows its texts as labels and its buttons as named children; a button closes its popup and calls back. Texts
/// given as localization keys are looked up first. The arrow layers point at a target, whose taps then reach the
/// tutorial through ProjectCollisionBox while the blocker under the arrow keeps the other taps off.
/// </summary>
public class PopupService : Service
{
    private GameObject m_layer;
    private GameObject m_polling;
    private int m_pollingCount;

    public GameObject Blocking { get; private set; }

    public GameObject Fade { get; private set; }

    public Fade FadePopup
    {
        get { return Fade.GetComponent<Fade>(); }
    }

    void Awake()
    {
        gameObject.AddComponent<UICamera>();
        m_layer = gameObject.AddChild("Popups");
        m_polling = m_layer.AddChild("Polling");
        m_polling.AddLabel("Label", "Connecting...");
        m_polling.SetActive(false);
        Blocking = m_layer.AddChild("Blocking");
        Blocking.AddComponent<BoxCollider>();
        Blocking.SetActive(false);
        Fade = m_layer.AddChild("Fade");
        Fade.AddComponent<Fade>();
        HttpTask.OnHttpRequestStarted += OnRequestStarted;
        HttpTask.OnHttpRequestSucceed += OnRequestEnded;
        HttpTask.OnHttpRequestFailed += OnRequestEnded;
        HttpTask.OnForceUpdateRequired += OnForceUpdateRequired;
        SceneService.OnPreSceneLoaded += OnPreSceneLoaded;
    }

    /// <summary>The tutorial's arrow and instruction belong to the scene that is left.</summary>
    private void OnPreSceneLoaded(object[] param)
    {
        CloseLayer("TutorialArrowLayer");
        CloseLayer("TutorialInstructionBox");
        Blocking.SetActive(false);
    }

    void OnDestroy()
    {
        HttpTask.OnHttpRequestStarted -= OnRequestStarted;
        HttpTask.OnHttpRequestSucceed -= OnRequestEnded;
        HttpTask.OnHttpRequestFailed -= OnRequestEnded;
        HttpTask.OnForceUpdateRequired -= OnForceUpdateRequired;
        SceneService.OnPreSceneLoaded -= OnPreSceneLoaded;
    }

    private void OnRequestStarted(object[] param)
    {
        ShowPolling();
    }

    private void OnRequestEnded(object[] param)
    {
        HidePolling();
    }

    /// <summary>A client below the server's version stops at its request and says it must be updated.</summary>
    private void OnForceUpdateRequired(object[] param)
    {
        HidePolling();
        ShowErrorPopup(Text.Get("ERRORMSG_UPDATETITLE_01"), Text.Get("ERRORMSG_UPDATEBODY_01"), GameErrorType.OtherErrors, Text.Get("BUTTON_OK"), null, false);
    }

    /// <summary>
    /// Whether a tap on the object reaches it, as NGUI's camera sends it to the nearest collider: while the blocker or
    /// the action collider is up, it takes the screen's taps, save the arrow's target's; the popups and the tutorial's
    /// layers lie over it.
    /// </summary>
    public bool IsOverBlocking(GameObject target)
    {
        bool screenCovered = Blocking.activeSelf || m_layer.transform.Find("ActionCollider") != null;
        return !screenCovered || target.GetComponent<ProjectCollisionBox>() != null || target.transform.IsChildOf(m_layer.transform);
    }

    /// <summary>Shows that a request is under way, until as many HidePolling calls as ShowPolling calls.</summary>
    public void ShowPolling()
    {
        m_pollingCount++;
        m_polling.SetActive(true);
    }

    public void HidePolling()
    {
        m_pollingCount = Mathf.Max(0, m_pollingCount - 1);
        m_polling.SetActive(m_pollingCount > 0);
    }

    #region Popups

    private string Localize(string text, bool isLocalizationKey)
    {
        return isLocalizationKey ? Get<SqlText>().LoadSqlText(text, m_layer) : text;
    }

    /// <summary>The popups now open, the layers that are always there left aside.</summary>
    private GameObject[] OpenPopups()
    {
        return m_layer.transform.Cast<Transform>().Select(t => t.gameObject)
            .Where(go => go != m_polling && go != Blocking && go != Fade).ToArray();
    }

    private GameObject NewPopup(string name, string title, string message, bool isLocalizationKey, bool closeOtherPopups = false)
    {
        if (closeOtherPopups)
        {
            CloseAllPopups();
        }
        GameObject popup = m_layer.AddChild(name);
        popup.AddLabel("Title", Localize(title, isLocalizationKey));
        popup.AddLabel("Message", Localize(message, isLocalizationKey));
        return popup;
    }

    private void AddPopupButton(GameObject popup, string name, string text, GalnovoAction callback, bool isLocalizationKey)
    {
        popup.AddButton(name, Localize(text, isLocalizationKey), go =>
        {
            Destroy(popup);
            if (callback != null)
            {
                callback.InvokeEvent();
            }
        });
    }

    public void ShowErrorPopup(string title, string message, GameErrorType errorType, string buttonText, GalnovoAction callback, bool isLocalizationKey)
    {
        D.Warn("[PopupService] " + errorType + ": " + title + " - " + message);
        AddPopupButton(NewPopup("ErrorPopup", title, message, isLocalizationKey), "ErrorPopupButton", buttonText, callback, isLocalizationKey);
    }

    public void ShowGeneralInfoPopup(string title, string message, string buttonText, bool isLocalizationKey, GalnovoAction callback, bool closeOtherPopups)
    {
        GameObject popup = NewPopup("InfoPopup", title, message, isLocalizationKey, closeOtherPopups);
        AddPopupButton(popup, "InfoPopupButton", string.IsNullOrEmpty(buttonText) ? LocalizationConstant.OK_TEXT : buttonText, callback, true);
    }

    /// <summary>An info popup above every other popup.</summary>
    public void ShowGeneralInfoTopestPopup(string title, string message, string buttonText, bool isLocalizationKey, GalnovoAction callback, bool closeOtherPopups)
    {
        ShowGeneralInfoPopup(title, message, buttonText, isLocalizationKey, callback, closeOtherPopups);
        OpenPopups().Last().transform.localPosition = new Vector3(0, 0, -100);
    }

    public void ShowGeneralConfirmPopup(string title, string message, string yesText, string noText, GalnovoAction onYes, GalnovoAction onNo, bool isLocalizationKey, bool closeOtherPopups)
    {
        GameObject popup = NewPopup("ConfirmPopup", title, message, isLocalizationKey, closeOtherPopups);
        AddPopupButton(popup, "YesButton", yesText, onYes, isLocalizationKey);
        AddPopupButton(popup, "NoButton", noText, onNo, isLocalizationKey);
    }

    /// <summary>Converts gems into gold, a gem at a time.</summary>
    public void ShowConvertGoldPopup()
    {
        GameObject popup = NewPopup("ConvertGoldPopup", "CONVERT_GOLD_TITLE", "CONVERT_GOLD_TEXT", true);
        popup.AddButton("ConvertButton", Localize("CONVERT_GOLD_BUTTON", true), go => this.StartTask(ConvertGem()));
        AddPopupButton(popup, "CloseButton", "BUTTON_CLOSE", null, true);
    }

    /// <summary>The server spends the gem; its gold comes once it has.</summary>
    private IEnumerator ConvertGem()
    {
        HttpTask convert = Get<GameServerService>().ConvertGem();
        yield return convert.UntilDone;
        if (convert.Response.IsSuccess())
        {
            GamePlayer player = GameUtility.GetGamePlayer();
            player.resources["resource1"] += GameConstant.GOLD_PER_GEM;
            player.IsDirty = true;
            AnalyticsManager.trackResourceSpending(TrackingConstants.SPEND_EVENT.GOLD, TrackingConstants.RESOURCE_TYPE.PREMIUM_CURRENCY, 1);
            AnalyticsManager.TrackGemWithCount("Convert", 1);
            AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.PURCHASE_PRISMS, TrackingConstants.RESOURCE_TYPE.GOLD, GameConstant.GOLD_PER_GEM, true, false, null);
        }
    }

    /// <summary>The class of the player's character, one button a class; the pick is passed on as a unit id.</summary>
    public void ShowClassSelectPopup(GalnovoAction onSelected)
    {
        GameObject popup = NewPopup("ClassSelectPopup", "CLASS_SELECT_TITLE", "CLASS_SELECT_TEXT", true);
        foreach (uint unitId in GameConstant.INIT_CHARACTER_UNIT_ID_LIST)
        {
            popup.AddButton("Class" + unitId, Localize(string.Format(LocalizationConstant.UNIT_NAME_TEXT, unitId), true), go =>
            {
                Destroy(popup);
                onSelected.InvokeEvent(unitId);
            });
        }
    }

    /// <summary>The party has fallen: try the quest again from its start, or give it up.</summary>
    public void ShowBattleRetryMenuLayer()
    {
        GameObject popup = NewPopup("BattleRetryMenuLayer", "BATTLE_DEFEAT_TITLE", "BATTLE_DEFEAT_TEXT", true, true);
        AddPopupButton(popup, "RetryButton", "BUTTON_RETRY", action =>
        {
            AnalyticsManager.trackMissionRetry(GameUtility.GetGamePlayer().GetBattleData().GetLevelStats());
            Get<SceneService>().EnterBattleScene(false);
        }, true);
        AddPopupButton(popup, "GiveUpButton", "BUTTON_GIVE_UP", action =>
        {
            BattleData battle = GameUtility.GetGamePlayer().GetBattleData();
            battle.result = new StageResult { qid = battle.qid, victory = false };
            AnalyticsManager.trackMissionExit(battle.qid, false, 0u);
            Time.timeScale = 1;
            Get<SceneService>().EnterMainScreen(true);
        }, true);
    }

    public void ShowPVPBattleResult(PVPResult result)
    {
        string outcome = Localize(result.isWin ? "ARENA_WIN_TEXT" : "ARENA_LOSS_TEXT", true);
        ShowGeneralInfoPopup(Localize("ARENA_RESULT_TITLE", true), string.Format("{0} {1:+0;-0;0} ({2})", outcome, result.pointsGained, result.totalPoints), string.Empty, false, null, true);
    }

    /// <summary>True for a failed request's status that is dealt with already: a lost session, which the request itself answers.</summary>
    public static bool HandleErrorMessage(ResponseStatus status)
    {
        return status != null && status.status_no == StatusCode.Forbidden;
    }

    public void CloseAllPopups()
    {
        foreach (GameObject popup in OpenPopups())
        {
            Destroy(popup);
        }
    }

    /// <summary>Closes the popup opened last; with closeAll, every popup.</summary>
    public void CloseTopestPopup(bool closeAll)
    {
        GameObject[] popups = OpenPopups();
        foreach (GameObject popup in closeAll ? popups : popups.Skip(popups.Length - 1))
        {
            Destroy(popup);
        }
    }

    public void CloseLayer(string layerName)
    {
        foreach (GameObject popup in OpenPopups().Where(p => p.name == layerName))
        {
            Destroy(popup);
        }
    }

    #endregion

    #region Tutorial layers

    public void ShowStoryTellingLayer(string npcKey, string textKey, bool isLeft = false)
    {
        ShowStoryTellingLayerWithNPCName(npcKey, npcKey, textKey, isLeft);
    }

    public void ShowStoryTellingLayerWithNPCName(string npcKey, string npcNameKey, string textKey, bool isLeft = false)
    {
        m_layer.AddChild("StoryTellingLayer").AddComponent<StoryTellingHandler>().Show(Localize(npcNameKey, true), Localize(textKey, true), isLeft);
    }

    public void ShowTutorialInstructionBox(string textKey, bool showBox = false, bool atTop = false)
    {
        CloseLayer("TutorialInstructionBox");
        GameObject box = m_layer.AddChild("TutorialInstructionBox");
        box.AddLabel("Instruction", Localize(textKey, true));
        box.AddComponent<UISprite>().enabled = showBox;
        box.transform.localPosition = new Vector3(0, atTop ? 300 : -300, 0);
    }

    public void ShowTutorialArrowLayer(GameObject target, ArrowDirection direction = ArrowDirection.DEFAULT, bool targetTakesTap = true)
    {
        ShowTutorialArrowOffsetLayer(target, Vector3.zero, direction, targetTakesTap);
    }

    /// <summary>
    /// An arrow on the target, moved by the offset; taps on the target reach the tutorial. Unless the target takes its
    /// tap too, its button does nothing of its own: the tutorial does that step itself.
    /// </summary>
    public void ShowTutorialArrowOffsetLayer(GameObject target, Vector3 offset, ArrowDirection direction = ArrowDirection.DEFAULT, bool targetTakesTap = true)
    {
        CloseLayer("TutorialArrowLayer");
        Blocking.SetActive(true);
        GameObject arrow = m_layer.AddChild("TutorialArrowLayer");
        arrow.AddLabel("Arrow", "tap " + target.name);
        arrow.transform.position = target.transform.position + offset;
        ProjectCollisionBox collisionBox = target.GetComponent<ProjectCollisionBox>() ?? target.AddComponent<ProjectCollisionBox>();
        collisionBox.blocksTarget = !targetTakesTap;
        D.Log("[Tutorial] arrow " + direction + " on " + target.name);
    }

    /// <summary>An arrow showing to swipe the target upward.</summary>
    public void ShowTutorialSwipeArrowLayer(GameObject target)
    {
        ShowTutorialArrowLayer(target);
        OpenPopups().Last().GetComponentInChildren<UILabel>().text = "swipe up " + target.name;
    }

    /// <summary>Takes the arrow and the blocker away, and the instruction box with it when asked; the targets take taps as before.</summary>
    public void DestroyTutorialArrowLayer(bool destroyInstructionBox = false)
    {
        CloseLayer("TutorialArrowLayer");
        Blocking.SetActive(false);
        if (destroyInstructionBox)
        {
            CloseLayer("TutorialInstructionBox");
        }
        foreach (ProjectCollisionBox box in FindObjectsOfType<ProjectCollisionBox>().Where(b => b.gameObject.name != "ActionCollider"))
        {
            Destroy(box);
        }
    }

    public void ShowTutorialBlackLayer()
    {
        m_layer.AddChild("BlackTutorialLayer").AddComponent<BlackTutorialLayerHandler>();
    }

    /// <summary>A screen-wide collider whose tap is raised as the tutorial's click, once.</summary>
    public void ShowActionCollider()
    {
        GameObject collider = m_layer.AddChild("ActionCollider");
        collider.AddComponent<BoxCollider>();
        collider.AddComponent<ProjectCollisionBox>();
        UIEventListener.Get(collider).onClick = go => Destroy(go);
    }

    #endregion
}
