/*
 * Removes named debuffs from each target before the attack. Each var entry is a status keyword.
 * Stat keywords clear all debuffs on the matching stat, and over-time keywords empty the matching
 * status group. The constructor parses nothing, so each flow reads varList when it runs.
 * generateTask starts one parallel flow per target, and each flow refreshes that target's status
 * icons at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HealStatusFxProcess : SkillProcess
{
    #region methods
    public HealStatusFxProcess(ProcessData data, Skill_Type skillType, int skillLevel) :
        base(data, skillType, skillLevel)
    {
        m_castPoint = SkillCastPoint.PRE_ATTACK;

        if (m_processData == null || m_processData.varList == null || m_processData.varList.Count <= 0)
        {
            return;
        }
    }

    public override EvbeDor.Task generateTask(GameObject owner)
    {
        List<GameObject> targetList = getTargetList(owner);
        ParallelTasks tasks = new ParallelTasks(owner.GetComponent<BattleUnitControl>());
        foreach (GameObject target in targetList)
        {
            tasks.addTask(removeDebuffFlow(target));
        }

        // With no targets the group has no tasks, and null is returned instead of an empty group,
        // so callers must handle null.
        return (tasks.taskCnt > 0) ? tasks : null;
    }

    protected IEnumerator removeDebuffFlow(GameObject target)
    {
        // With a missing or empty var list the flow ends at once, without clearing anything or
        // refreshing icons.
        if (m_processData == null || m_processData.varList == null || m_processData.varList.Count <= 0)
        {
            yield break;
        }
        BattleUnitData unitData = target.GetComponent<BattleUnitData>();
        // Only the first ten var entries are read. Null entries are skipped, unknown keywords fall
        // to the default case, and a keyword listed twice just clears again.
        for (int i = 0; i < 10; i++)
        {
            if (m_processData.varList.Count > i && m_processData.varList[i] != null)
            {
                string status = m_processData.varList[i];
                // Matching is exact and case-sensitive, so keywords must appear in varList exactly
                // as written in these cases.
                switch (status)
                {
                    case "injuray":
                        unitData.ATK.removeAllDebuffs();
                        break;

                    case "weakness":
                        unitData.DEF.removeAllDebuffs();
                        break;

                    case "slow":
                        unitData.DEX.removeAllDebuffs();
                        break;

                    case "sickness":
                        unitData.REC.removeAllDebuffs();
                        break;

                    case "blind":
                        unitData.HitAccuracy.removeAllDebuffs();
                        break;

                    case "cripple":
                        unitData.Dodge.removeAllDebuffs();
                        break;

                    // Each of these cases empties the target's whole group for that status type.
                    case "poison":
                        unitData.getStatusOverTimeGroup<PoisonGroup>().removeAll();
                        break;

                    case "stun":
                        unitData.getStatusOverTimeGroup<StunGroup>().removeAll();
                        break;

                    case "silence":
                        unitData.getStatusOverTimeGroup<SilenceGroup>().removeAll();
                        break;

                    case "burn":
                        unitData.getStatusOverTimeGroup<BurnGroup>().removeAll();
                        break;

                    case "confusion":
                        unitData.getStatusOverTimeGroup<ConfusionGroup>().removeAll();
                        break;

                    default:
                        break;
                }
            }
        }
        // Icons are refreshed once after all entries are handled, even when no keyword matched.
        BattleUnitView unitView = target.GetComponent<BattleUnitView>();
        unitView.updateIconsAvatarStatus();

        yield return null;
    }
    #endregion
}
