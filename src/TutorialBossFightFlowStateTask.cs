/*
 * Runs the tutorial boss fight as a chain of coroutines, each adding its battle tasks and then the
 * next flow: the opening blows, the combo, then the heroic rush and the end of battle. The combo
 * and rush flows poll every frame for the player's input. That input arrives through
 * onPlayerAvatarPushed and onTryHeroicRush and is accepted only while the matching wait flag is
 * set. Turning on the auto battle handler ends either wait at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;

/// <summary>
/// The tutorial's scripted boss fight: the boss's orb strikes the whole party, three heroes strike back, the player
/// forms a combo of three, then sends the first hero's heroic rush, and a critical strike fells the boss. The damage
/// of every blow is preset; in auto battle the player's steps go by themselves.
/// </summary>
public class TutorialBossFightFlowStateTask : StateTask
{
    protected GameObject m_boss;
    /// <summary>
    /// The heroes picked for the combo, in pick order.
    /// </summary>
    protected List<GameObject> m_comboPickList = new List<GameObject>();
    protected bool m_waitForCombo;
    protected bool m_waitForRush;
    protected bool m_rushTriggered;

    public TutorialBossFightFlowStateTask(GameObject battleManager) : base(battleManager)
    {
        addTask(onEnterFlow());
    }

    protected List<GameObject> players
    {
        get { return m_unitHandler.playerUnitsList; }
    }

    protected bool isAuto
    {
        get { return m_battleManager.GetComponent<PVEAutoBattleHandler>().enabled; }
    }

    protected IEnumerator onEnterFlow()
    {
        m_boss = m_unitHandler.getUnitList(UNIT_SIDE.OPPONENT)[0];
        // Every hero gets the same two values, 0.8 and 0.6, for the boss's orb strike.
        Dictionary<GameObject, List<float>> hpMap = players.ToDictionary(unit => unit, unit => new List<float> { 0.8f, 0.6f });
        addTask(new TutBossSkillAttack(m_battleManager, m_boss, hpMap, 2));
        for (int i = 0; i < 3 && i < players.Count; i++)
        {
            // The first three heroes strike the boss with the values 0.9, 0.85 and 0.8 for i = 0,
            // 1 and 2; with fewer heroes there are fewer strikes.
            addTask(new BossFightNormalAttackTask(m_battleManager, players[i], new Dictionary<GameObject, float> { { m_boss, 0.9f - 0.05f * i } }));
        }
        addTask(comboFlow());
        yield return null;
    }

    protected IEnumerator comboFlow()
    {
        m_waitForCombo = true;
        Service.Get<BattleService>().battleUI.showMessage("Tap three heroes to form a combo");
        // Waits one frame at a time until three heroes are picked or auto battle is on.
        while (m_comboPickList.Count < 3 && !isAuto)
        {
            yield return null;
        }
        m_waitForCombo = false;
        if (m_comboPickList.Count < 3)
        {
            // In auto battle any partial picks are dropped and the first three heroes form the
            // combo.
            m_comboPickList = players.Take(3).ToList();
        }
        m_comboPickList.ForEach(unit => Service.Get<BattleService>().battleUI.onComboFormed(unit.GetComponent<BattleUnitData>().formationIndex));
        addTask(new BossFightComboAttackTask(m_battleManager, m_comboPickList, COMBO_BUFF_TYPE.ATK_BUFF, new Dictionary<GameObject, float> { { m_boss, 0.3f } }));
        addTask(heroicRushFlow());
    }

    protected IEnumerator heroicRushFlow()
    {
        GameObject rushUnit = players[0];
        // Fills the first hero's MP so the rush can be sent.
        rushUnit.GetComponent<BattleUnitData>().setMP(1f);
        m_waitForRush = true;
        Service.Get<BattleService>().battleUI.showMessage("Swipe up on " + rushUnit.name + " for a heroic rush");
        while (!m_rushTriggered && !isAuto)
        {
            yield return null;
        }
        m_waitForRush = false;
        Service.Get<BattleService>().battleUI.showMessage(string.Empty);
        m_boss.GetComponent<BossFightUnitData>().setDamage(0.05f, 0, 1f);
        addTask(new BossFightTriggeredSkillTask(m_battleManager, rushUnit, rushUnit.GetComponent<PlayerUnitData>().triggeredSkill, new List<GameObject> { m_boss }));
        // The critical strike goes to the second hero; with a single hero, 1 % 1 = 0 picks the
        // first.
        addTask(new BossFightPlayerCriticalAttackTask(m_battleManager, players[1 % players.Count], m_boss, 0f));
        addTask(m_unitHandler.waitForAllUnitsFinishedTask());
        addTask(battleCompletedFlow());
    }

    public override void onPlayerAvatarPushed(GameObject playerUnit)
    {
        // Picks count only during the combo wait, and a hero picked twice is ignored. The pick
        // number passed to the UI is 1 for the first pick, 2 for the second, and so on.
        if (m_waitForCombo && !m_comboPickList.Contains(playerUnit))
        {
            m_comboPickList.Add(playerUnit);
            Service.Get<BattleService>().battleUI.selectPlayerAvatar(playerUnit.GetComponent<BattleUnitData>().formationIndex, m_comboPickList.Count);
        }
    }

    public override void onTryHeroicRush(GameObject playerUnit)
    {
        // Only a rush on the first hero counts, and only while its wait flag is on.
        if (m_waitForRush && playerUnit == players[0])
        {
            m_rushTriggered = true;
        }
    }
}
