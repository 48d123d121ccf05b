/*
 * Handles a unit being knocked out. The constructor offers a TARGET_IS_KILLED passive skill to
 * every living friend and to the KO unit itself. For the KO unit it wraps onEnterFlow in a
 * separate LinkListTask and hands that in as the skill's KO task. If the KO unit's own passive
 * fires, its KO steps run through that task and this task queues nothing; otherwise onEnterFlow is
 * queued here. onEnterFlow hides the HP bar, reports the KO, rewards the killers, and queues
 * status removal, the death animation and ON_KO triggers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wade;

public class PlayerKOTask : LinkListTask
{
    protected GameObject m_battleManager = null;
    protected GameObject m_koUnit = null;

    public PlayerKOTask(GameObject battleManager, GameObject koUnit)
        : base(battleManager.GetComponent<BattleControl>())
    {
        m_battleManager = battleManager;

        m_koUnit = koUnit;

        List<GameObject> mateList = koUnit.GetComponent<BattleUnitControl>().getAllFriendUnits();

        BattleControl battleControl = m_battleManager.GetComponent<BattleControl>();

        // Check if any teammate is reviving
        bool isReviving = false;

        foreach (GameObject mate in mateList)
        {
            if (mate != koUnit)
            {
                // Teammates that are already KO are skipped and get no chance to react.
                if (mate.GetComponent<BattleUnitData>().isKOed)
                {
                    continue;
                }

                PassiveSkillTask insertedTask = mate.GetComponent<BattleUnitControl>().generateInsertAction(battleControl.turn,
                    AI_CONDITION_TYPE.TARGET_IS_KILLED, null, m_koUnit);

                if (insertedTask != null)
                {
                    battleControl.onPassiveSkillTriggered(insertedTask);
                }
            }

            // Self
            else
            {
                LinkListTask selfKOTask = new LinkListTask(m_monoClass);

                // The flow receives selfKOTask as its parent, so its later steps are added to that
                // task and run as part of the KO unit's own passive skill.
                selfKOTask.addTask(this.onEnterFlow(selfKOTask));

                PassiveSkillTask insertedTask = mate.GetComponent<BattleUnitControl>().generateInsertAction(battleControl.turn,
                    AI_CONDITION_TYPE.TARGET_IS_KILLED, selfKOTask, m_koUnit);

                if (insertedTask != null)
                {
                    battleControl.onPassiveSkillTriggered(insertedTask);

                    isReviving = true;
                }
            }
        }

        // Add self KO flow to main task list
        if (!isReviving)
        {
            this.addTask(this.onEnterFlow());
        }
    }

    protected IEnumerator onEnterFlow(LinkListTask parent = null)
    {
        // Validate variables
        if (m_koUnit == null)
        {
            D.Warn("[WARNING]PlayerKOTask->onEnterFLow: KO unit is null");
            yield break;
        }

        // Make HP bar invisible
        m_koUnit.GetComponent<BattleUnitView>().hpBar.SetActive(false);

        // Notify battle manager that self is KOed
        m_battleManager.GetComponent<BattleControl>().onPlayerKO(m_koUnit);

        // The wait for the current animation happens only in the standalone case; inside a passive
        // skill the flow goes on after one frame.
        while (parent == null && m_koUnit.GetComponent<AnimationPlayer>().isRunning)
        {
            yield return null;
        }

        yield return null;

        BattleUnitControl koUnitControl = m_koUnit.GetComponent<BattleUnitControl>();
        BattleUnitData koUnitData = m_koUnit.GetComponent<BattleUnitData>();

        EvbeDor.Task koAnimationTask = m_koUnit.GetComponent<AnimationPlayer>().generateDeathTask();

        // Each killer gains MP and fires its ON_TARGET_KO statuses before the KO unit's own
        // statuses are removed.
        foreach (GameObject killer in m_koUnit.GetComponent<BattleUnitData>().myKillerList)
        {
            BattleUnitControl killerControl = killer.GetComponent<BattleUnitControl>();
            BattleUnitData killerData = killer.GetComponent<BattleUnitData>();

            killerControl.gainMpOnTargetKO();
            killerData.triggerStatusOverTime(Trigger_Point.ON_TARGET_KO);
        }

        // Remove all status flow
        if (parent != null)
        {
            parent.addTask(koUnitData.removeAllStatusFlow());
            parent.addTask(koAnimationTask);
            parent.addTask(m_koUnit.GetComponent<BattleUnitData>().triggerStatusOverTimeFlow(Trigger_Point.ON_KO));
        }

        else
        {
            this.addTask(koUnitData.removeAllStatusFlow());
            this.addTask(koAnimationTask);
            this.addTask(m_koUnit.GetComponent<BattleUnitData>().triggerStatusOverTimeFlow(Trigger_Point.ON_KO));
        }

        yield return null;
    }
}
