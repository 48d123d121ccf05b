/*
 * Keeps a target list next to the base triggered-skill setup, and nothing in this class reads that
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public class BossFightTriggeredSkillTask : TriggeredSkillTask
{
    protected List<GameObject> m_targetList;

    public BossFightTriggeredSkillTask(GameObject battleManager, GameObject actionUnit, NewSkill triggeredSkill, List<GameObject> targetList) : base(battleManager, actionUnit, triggeredSkill)
    {
        this.m_targetList = targetList;
    }
}
