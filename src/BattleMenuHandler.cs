/*
 * Builds the battle screen's UI at run time and keeps each squad slot's avatar label in step with
 * its unit. Awake registers this handler as the BattleService's battleUI, and each avatar's
 * updateMP reads its text back through avatarText. Marks (picked, combo, rush) live in m_marks and
 * cooldowns live in m_cooldowns, both keyed by formation slot, and every change to them is
 * followed by refreshAvatar. Taps, swipes, the proceed and auto buttons, and the timer's end are
 * passed on to BattleControl's current state. Status events and the tutorial's UI-assignment event
 * are subscribed in Awake and dropped in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

/// <summary>
/// The battle's UI: an avatar a squad slot (tap to pick it for a combo, swipe up for its heroic rush), the wave,
/// auto battle, speed, pause and quit, the proceed button between stages, and the element chart. The battle tells
/// it what to show; the taps go to the running battle state.
/// </summary>
public class BattleMenuHandler : MonoBehaviour
{
    protected GameObject m_menuLayer;
    protected GameObject m_mainLayer;
    protected UILabel m_waveLabel;
    protected UILabel m_messageLabel;
    protected GameObject m_autoButton;
    protected GameObject m_proceedButton;
    protected GameObject m_pauseMenu;
    /// <summary>
    /// Holds one avatar per formation slot. An avatar's index is also its key into m_marks and
    /// m_cooldowns.
    /// </summary>
    protected PlayerAvatarPushButtonHandler[] m_avatars = new PlayerAvatarPushButtonHandler[BattleUnitHandler.FORMATION_SIZE];
    /// <summary>
    /// Holds the mark text for each slot: "pick N" while a combo is being picked, "combo" once it
    /// is formed, and "rush" or "rush!" for a heroic rush. A missing key means the slot has no
    /// mark.
    /// </summary>
    protected Dictionary<int, string> m_marks = new Dictionary<int, string>();
    /// <summary>
    /// Holds the seconds of combo cooldown left per slot. Update counts each one down only while it
    /// is above zero.
    /// </summary>
    protected float[] m_cooldowns = new float[BattleUnitHandler.FORMATION_SIZE];
    /// <summary>
    /// Holds the seconds left on the battle timer. The starting value of -1 means no timer, because
    /// Update ignores any value at or below zero.
    /// </summary>
    protected float m_timeLeft = -1f;

    protected BattleControl battleControl
    {
        // Looked up on every access, not cached.
        get { return GetComponent<BattleControl>(); }
    }

    void Awake()
    {
        // This must be set before any avatar calls updateMP, because updateMP fetches this
        // instance through the service to build its text.
        Service.Get<BattleService>().battleUI = this;
        TutorialSeqState.onAssignUIHandler += assignToTutorial;
        subscribe(true);
        m_menuLayer = gameObject.AddChild("BattleMainMenuLayer");
        m_menuLayer.AddComponent<BattleMainMenuLayerHandler>();
        m_waveLabel = m_menuLayer.AddLabel("WaveLabel", string.Empty);
        m_messageLabel = m_menuLayer.AddLabel("Message", string.Empty);
        m_mainLayer = m_menuLayer.AddChild("BattleMenuMainLayer");
        m_mainLayer.AddComponent<BattleMenuMainLayerHandler>();
        // Open returns a chart already in the scene instead of adding a second one.
        m_mainLayer.AddChild("BattleMenuMainLayer").AddChild("GRP_ChainWindowTrigger").AddButton("GRP_ChainWindowTriggerButton", "Elements", go => ComboSettingsPopupHandler.Open(gameObject));
        for (int i = 0; i < m_avatars.Length; i++)
        {
            GameObject avatar = m_mainLayer.AddChild("Avatar" + i);
            avatar.AddComponent<BoxCollider>();
            avatar.AddLabel("Label", string.Empty);
            m_avatars[i] = avatar.AddComponent<PlayerAvatarPushButtonHandler>();
            m_avatars[i].index = i;
            // Avatars start hidden; initBattleUI shows only the slots that have a unit.
            avatar.SetActive(false);
        }
        m_autoButton = m_mainLayer.AddButton("AutoButton", "Auto", go => toggleAutoBattle());
        m_autoButton.SetActive(false);
        m_mainLayer.AddButton("SpeedButton", "Speed x1", go => toggleSpeed(go));
        m_mainLayer.AddButton("PauseButton", "Pause", go => pause(true));
        m_proceedButton = m_mainLayer.AddButton("ProceedButton", "Next stage", go => battleControl.currentState.onProceedButtonClicked());
        m_proceedButton.SetActive(false);
        m_pauseMenu = gameObject.AddChild("PauseMenu");
        m_pauseMenu.AddButton("ResumeButton", "Resume", go => pause(false));
        // The quit button exists only when the control is a PVEControl, because quitQuest is a
        // member of that type.
        if (battleControl is PVEControl)
        {
            m_pauseMenu.AddButton("QuitButton", "Quit quest", go => ((PVEControl)battleControl).quitQuest());
        }
        m_pauseMenu.SetActive(false);
    }

    void OnDestroy()
    {
        TutorialSeqState.onAssignUIHandler -= assignToTutorial;
        subscribe(false);
    }

    /// <summary>The avatars show their units' statuses: they follow the statuses coming and going.</summary>
    protected void subscribe(bool add)
    {
        if (add)
        {
            BurnDebuff.onBurned += onStatusChanged; BurnGroup.onBurnRemoved += onStatusChanged;
            PoisonDebuff.onPoisoned += onStatusChanged; PoisonGroup.onPoisonRemoved += onStatusChanged;
            StunDebuff.onStunned += onStatusChanged; StunGroup.onStunRemoved += onStatusChanged;
            SilenceDebuff.onSilenced += onStatusChanged; SilenceGroup.onSilenceRemoved += onStatusChanged;
            ConfusionDebuff.onConfused += onStatusChanged; ConfusionGroup.onConfuseRemoved += onStatusChanged;
        }
        else
        {
            BurnDebuff.onBurned -= onStatusChanged; BurnGroup.onBurnRemoved -= onStatusChanged;
            PoisonDebuff.onPoisoned -= onStatusChanged; PoisonGroup.onPoisonRemoved -= onStatusChanged;
            StunDebuff.onStunned -= onStatusChanged; StunGroup.onStunRemoved -= onStatusChanged;
            SilenceDebuff.onSilenced -= onStatusChanged; SilenceGroup.onSilenceRemoved -= onStatusChanged;
            ConfusionDebuff.onConfused -= onStatusChanged; ConfusionGroup.onConfuseRemoved -= onStatusChanged;
        }
    }

    protected void onStatusChanged(object[] param)
    {
        // Every status event passes the affected unit's BattleUnitData first. A unit with no
        // avatar, such as an enemy, finds no match in updateAvatar, so nothing happens.
        updateAvatar(((BattleUnitData)param[0]).gameObject);
    }

    /// <summary>Hands the tutorial's sequence the battle's UI, its control and manager.</summary>
    protected void assignToTutorial(object[] param)
    {
        // Nothing is handed over when there is no current checkpoint or sequence.
        // GetComponent<PVEControl> yields null when the control is not a PVEControl.
        TutorialCPstate checkpoint = Service.Get<TutorialService>().getCurrTutoCP;
        if (checkpoint != null && checkpoint.getCurSeq != null)
        {
            checkpoint.getCurSeq.assignMainUIHandler(new object[] { this, GetComponent<PVEControl>(), gameObject });
        }
    }

    void Update()
    {
        for (int i = 0; i < m_cooldowns.Length; i++)
        {
            // A ticking cooldown redraws its avatar every frame, so the shown "cooldown 1.2"
            // counts down live. The value can end slightly below zero, which still reads as no
            // cooldown.
            if (m_cooldowns[i] > 0)
            {
                m_cooldowns[i] -= Time.deltaTime;
                refreshAvatar(i);
            }
        }
        // Example: after startTimer(3), the label shows Time 3, then Time 2, and so on. On the
        // frame the value drops to zero or below, the label shows Time 0 and onTimeOut is called.
        // It is called once, because this check fails on every later frame.
        if (m_timeLeft > 0)
        {
            m_timeLeft -= Time.deltaTime;
            m_waveLabel.text = "Time " + Mathf.CeilToInt(Mathf.Max(0f, m_timeLeft));
            if (m_timeLeft <= 0 && battleControl.currentState != null)
            {
                battleControl.currentState.onTimeOut();
            }
        }
    }

    public PlayerAvatarPushButtonHandler getPlayerAvatarPushButtonHandler(int index)
    {
        // An index outside the squad returns null instead of throwing.
        return index >= 0 && index < m_avatars.Length ? m_avatars[index] : null;
    }

    public GameObject getPlayerAvatarButton(int index)
    {
        PlayerAvatarPushButtonHandler avatar = getPlayerAvatarPushButtonHandler(index);
        return avatar != null ? avatar.gameObject : null;
    }

    /// <summary>An avatar for each unit of the squad; auto battle is offered in the tutorial and on quests already cleared.</summary>
    public void initBattleUI(Dictionary<int, GameObject> playerUnitsMap, bool isTutorial, bool isStageCleared)
    {
        for (int i = 0; i < m_avatars.Length; i++)
        {
            GameObject unit;
            // The map is keyed by formation index. For a missing slot, TryGetValue leaves unit
            // null, which hides that avatar.
            playerUnitsMap.TryGetValue(i, out unit);
            m_avatars[i].unit = unit;
            m_avatars[i].gameObject.SetActive(unit != null);
            refreshAvatar(i);
        }
        // Auto battle is offered only under PVE, and only in the tutorial or on a stage already
        // cleared.
        m_autoButton.SetActive((isTutorial || isStageCleared) && battleControl is PVEControl);
    }

    public void showUI()
    {
        m_menuLayer.SetActive(true);
    }

    public void hideUI()
    {
        m_menuLayer.SetActive(false);
    }

    public void showMessage(string text)
    {
        m_messageLabel.text = text;
    }

    public void startTimer(float seconds)
    {
        m_timeLeft = seconds;
    }

    public void onBattleStart()
    {
        enableProceedButton(true);
    }

    public IEnumerator updateWaveInfoFlow()
    {
        StageHandler stageHandler = GetComponent<StageHandler>();
        // The stage index is zero-based, so with three stages the first one reads "Wave 1/3".
        m_waveLabel.text = "Wave " + (stageHandler.currentStageIndex + 1) + "/" + stageHandler.stageCount;
        yield return null;
    }

    public IEnumerator onEnterBattleFlow(List<GameObject> alivePlayerUnitList)
    {
        showMessage("Battle start!");
        // The start message stays up for about half a second of scaled time, so at double speed it
        // lasts about half as long in real time.
        for (float time = 0; time < 0.5f; time += Time.deltaTime)
        {
            yield return null;
        }
        showMessage(string.Empty);
    }

    /// <summary>A wave is over: the picks are dropped; between stages the proceed button leads on.</summary>
    public void onExitBattle(List<GameObject> comboUnitList, bool isQuestCleared)
    {
        // Clears every slot's mark at once, rush marks included, before redrawing all avatars.
        m_marks.Clear();
        refreshAvatars();
        showMessage(isQuestCleared ? "Victory!" : "Wave cleared");
        // The proceed button shows only when the quest is not yet cleared.
        enableProceedButton(!isQuestCleared);
    }

    public void enableProceedButton(bool enable)
    {
        m_proceedButton.SetActive(enable);
    }

    public void selectPlayerAvatar(int formationIndex, int count)
    {
        // count is shown in the mark, for example "pick 2". It overwrites any rush or combo mark
        // already on the slot.
        m_marks[formationIndex] = "pick " + count;
        refreshAvatar(formationIndex);
    }

    public void unSelectPlayerAvatar(int formationIndex)
    {
        m_marks.Remove(formationIndex);
        refreshAvatar(formationIndex);
    }

    /// <summary>True for an avatar picked for the combo being formed: a tap takes it back.</summary>
    public bool canCancelSelectedAvatar(int formationIndex)
    {
        string mark;
        // Only "pick" marks count, so a slot marked "combo" or "rush" cannot be taken back with a
        // tap.
        return m_marks.TryGetValue(formationIndex, out mark) && mark.StartsWith("pick");
    }

    public void onVoidClick(int formationIndex)
    {
        showMessage("No combo can be formed");
    }

    public void onCancelCombo(List<GameObject> attackerList)
    {
        // A null list is treated as empty.
        foreach (GameObject unit in attackerList ?? new List<GameObject>())
        {
            unSelectPlayerAvatar(unit.GetComponent<BattleUnitData>().formationIndex);
        }
    }

    public void onComboFormed(int formationIndex)
    {
        m_marks[formationIndex] = "combo";
        refreshAvatar(formationIndex);
    }

    /// <summary>A combo has played: its units' marks go.</summary>
    public void onComboFinished()
    {
        // Outside PVE, every combo mark is cleared. Under PVE, a unit that isInFormedCombo reports
        // as still in a formed combo keeps its mark.
        PVEControl pveControl = battleControl as PVEControl;
        // Empty slots are skipped, so avatar.unit is never null below.
        foreach (PlayerAvatarPushButtonHandler avatar in m_avatars.Where(avatar => avatar.hasUnit))
        {
            int index = avatar.unit.GetComponent<BattleUnitData>().formationIndex;
            string mark;
            if (m_marks.TryGetValue(index, out mark) && mark == "combo" && (pveControl == null || !pveControl.isInFormedCombo(avatar.unit)))
            {
                unSelectPlayerAvatar(index);
            }
        }
    }

    public void clearComboIndicator()
    {
        showMessage(string.Empty);
    }

    public bool isUnderCooldown(int formationIndex)
    {
        // There is no bounds check: a formation index outside the squad throws.
        return m_cooldowns[formationIndex] > 0;
    }

    /// <summary>Starts the unit's combo cooldown; the avatar counts it down.</summary>
    public IEnumerator startAvatarCoolDownFlow(GameObject unit, float cooldownDuration)
    {
        // Update then ticks this value down and redraws the avatar on every frame until it reaches
        // zero.
        m_cooldowns[unit.GetComponent<BattleUnitData>().formationIndex] = cooldownDuration;
        yield return null;
    }

    /// <summary>
    /// A queued rush shows "rush" and a released rush shows "rush!". Finishing or cancelling the
    /// rush removes the mark.
    /// </summary>
    public void onHeroicRushQueued(GameObject unit) { markUnit(unit, "rush"); }
    public void onHeroicRushReleased(GameObject unit) { markUnit(unit, "rush!"); }
    public void onHeroicRushFinished(GameObject unit) { markUnit(unit, null); }
    public void onCancelHeroicRush(GameObject unit) { markUnit(unit, null); }

    public void onPlayerRevive(GameObject unit)
    {
        updateAvatar(unit);
    }

    protected void markUnit(GameObject unit, string mark)
    {
        BattleUnitData data = unit != null ? unit.GetComponent<BattleUnitData>() : null;
        // Only player units have avatars, so a null unit or an enemy unit is ignored.
        if (data == null || data.unitSide != UNIT_SIDE.PLAYER)
        {
            return;
        }
        if (mark == null)
        {
            m_marks.Remove(data.formationIndex);
        }
        else
        {
            m_marks[data.formationIndex] = mark;
        }
        refreshAvatar(data.formationIndex);
    }

    /// <summary>Shows a unit's avatar anew, when the unit is the player's.</summary>
    public void updateAvatar(GameObject unit)
    {
        // Matches the avatar by unit reference. If no avatar holds the unit, nothing is redrawn.
        PlayerAvatarPushButtonHandler avatar = m_avatars.FirstOrDefault(a => a.unit == unit);
        if (avatar != null)
        {
            avatar.updateMP();
        }
    }

    protected void refreshAvatars()
    {
        for (int i = 0; i < m_avatars.Length; i++)
        {
            refreshAvatar(i);
        }
    }

    /// <summary>The avatar's text: the unit, its HP and MP, and its mark (picked, combo, rush, cooldown, KO).</summary>
    public string avatarText(int index)
    {
        GameObject unit = m_avatars[index].unit;
        if (unit == null)
        {
            return string.Empty;
        }
        BattleUnitData data = unit.GetComponent<BattleUnitData>();
        string mark;
        m_marks.TryGetValue(index, out mark);
        // KO overrides any mark, and a cooldown shows only when the slot has no other mark.
        // Example: a slot marked "combo" with 1.4 s of cooldown left shows "[combo]", while an
        // unmarked slot with the same cooldown shows "[cooldown 1.4]".
        if (data.isKOed)
        {
            mark = "KO";
        }
        else if (m_cooldowns[index] > 0 && mark == null)
        {
            mark = "cooldown " + m_cooldowns[index].ToString("F1");
        }
        string statuses = string.Join(string.Empty, new[] { data.isBurn ? " burn" : "", data.isPoisoned ? " poison" : "", data.isStunned ? " stun" : "",
            data.isSilenced ? " silence" : "", data.isConfused ? " confusion" : "" });
        // The unit's name is shown from after its first space; a name with no space is shown
        // whole, because IndexOf returns -1. MP is floored to a whole percent, so an MPPercent of
        // 0.999 reads as 99%.
        return string.Format("{0} {1} HP {2}/{3} MP {4}%{5}{6}", unit.name.Substring(unit.name.IndexOf(' ') + 1), data.elementType, data.currentHP, data.maxHp,
            Mathf.FloorToInt(data.MPPercent * 100), statuses, mark != null ? " [" + mark + "]" : string.Empty);
    }

    protected void refreshAvatar(int index)
    {
        // The redraw goes through the avatar so that its label is set from avatarText.
        m_avatars[index].updateMP();
    }

    protected void toggleAutoBattle()
    {
        PVEAutoBattleHandler autoBattle = GetComponent<PVEAutoBattleHandler>();
        // Auto battle is simply the PVEAutoBattleHandler component being enabled. The current
        // state is told about the change afterwards.
        autoBattle.enabled = !autoBattle.enabled;
        m_autoButton.transform.Find("Label").GetComponent<UILabel>().text = autoBattle.enabled ? "Auto: on" : "Auto";
        if (battleControl.currentState != null)
        {
            battleControl.currentState.onAutoButtonClicked();
        }
    }

    protected void toggleSpeed(GameObject button)
    {
        // The button flips between x1 and x2 based on the current time scale. A scale that floors
        // to 1 goes to 2, and any other scale goes to 1.
        int speed = Mathf.FloorToInt(Time.timeScale) == 1 ? 2 : 1;
        battleControl.setBattleSpeed(speed);
        button.transform.Find("Label").GetComponent<UILabel>().text = "Speed x" + speed;
    }

    protected void pause(bool paused)
    {
        if (paused)
        {
            battleControl.pause();
        }
        else
        {
            battleControl.unPause();
        }
        // The pause menu and the main menu layer are never shown at the same time.
        m_pauseMenu.SetActive(paused);
        m_menuLayer.SetActive(!paused);
    }
}

/// <summary>A squad slot's avatar: a tap picks its unit for a combo, a swipe up sends its heroic rush.</summary>
public class PlayerAvatarPushButtonHandler : MonoBehaviour
{
    /// <summary>
    /// The unit in this slot, or null for an empty slot. Set by initBattleUI.
    /// </summary>
    public GameObject unit;
    public int index;

    public bool hasUnit
    {
        get { return unit != null; }
    }

    /// <summary>Shows the unit's HP, MP and mark anew.</summary>
    public void updateMP()
    {
        // This relies on BattleMenuHandler.Awake having registered itself as the service's
        // battleUI.
        transform.Find("Label").GetComponent<UILabel>().text = Service.Get<BattleService>().battleUI.avatarText(index);
    }

    void OnClick()
    {
        StateTask state = Service.Get<BattleService>().battleManager.GetComponent<BattleControl>().currentState;
        // A tap does nothing on an empty slot, when there is no current state, or when the unit is
        // KOed.
        if (hasUnit && state != null && !unit.GetComponent<BattleUnitData>().isKOed)
        {
            state.onPlayerAvatarPushed(unit);
        }
    }

    void OnDrag(Vector2 delta)
    {
        StateTask state = Service.Get<BattleService>().battleManager.GetComponent<BattleControl>().currentState;
        // Unlike a tap, a swipe does not check for KO. Each drag event whose upward delta exceeds
        // 20 sends a request, so a swipe spanning several such events sends one request for each.
        if (hasUnit && state != null && delta.y > 20f)
        {
            state.onTryHeroicRush(unit);
        }
    }
}

/// <summary>The element chart over the battle: which element beats which, until its close button slides it out.</summary>
public class ComboSettingsPopupHandler : MonoBehaviour
{
    protected GalnovoAction m_onClosed;

    public GameObject GetComboCloseButton { get; private set; }

    public static ComboSettingsPopupHandler Open(GameObject battleUI)
    {
        // Only one chart exists at a time: a chart already anywhere in the scene is returned
        // instead of a new one.
        ComboSettingsPopupHandler popup = FindObjectOfType<ComboSettingsPopupHandler>();
        if (popup == null)
        {
            popup = battleUI.AddChild("ComboSettingsPopup").AddComponent<ComboSettingsPopupHandler>();
        }
        return popup;
    }

    void Awake()
    {
        gameObject.AddLabel("Chart", "WATER > FIRE > EARTH > AIR > WATER");
        GetComboCloseButton = gameObject.AddButton("ComboCloseButton", "Close", go =>
        {
            // Unity's Destroy takes effect only at the end of the frame, so the callbacks below
            // still run while the object is alive.
            Destroy(gameObject);
            if (m_onClosed != null)
            {
                m_onClosed(new object[0]);
            }
        });
    }

    /// <summary>What to call back once the chart has slid out.</summary>
    public void SetModalStanceOut(GalnovoAction onFinished)
    {
        // Callbacks accumulate, and all of them run once when the close button is pressed.
        m_onClosed += onFinished;
    }
}

/// <summary>The battle UI's menu layer.</summary>
public class BattleMainMenuLayerHandler : MonoBehaviour
{
}

/// <summary>The menu's main layer: the avatars, the element chart's button and the battle's buttons.</summary>
public class BattleMenuMainLayerHandler : MonoBehaviour
{
}

public static class UIHelper
{
    /// <summary>The path of an object under others, for Transform.Find.</summary>
    public static string FindPath(params string[] pathParts)
    {
        // Example: FindPath("A", "B", "C") gives "A/B/C".
        return string.Join("/", pathParts);
    }
}
