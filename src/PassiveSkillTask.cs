/*
 * Runs a unit's passive skills as a chain of queued tasks, optionally carrying a KO task that
 * still has to run when the skill does not. Both constructors gather every process of the given
 * skills into m_processList and queue onEnterFlow. onEnterFlow checks the unit, its opponents, the
 * processes and stun or silence. It then records the cast skills, notifies the AIs, and queues
 * either a matching PassiveSkillBuilder's task or defaultFlow. defaultFlow builds one series of
 * casting animation, pre-damage, damage or KO, post-damage and move-back steps. Each exit without
 * a cast resets the AI conditions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Wade;

public class PassiveSkillTask : UnitActionTask
{
    protected List<SkillProcess> m_processList;
    protected List<UnitAI> m_aiList = null;
    protected List<NewSkill> m_skillList = null;
    /// <summary>
    /// Queued in place of the skill on the no-opponent, no-process and stun exits. defaultFlow
    /// passes it into each attack, or queues it itself when no damage process exists.
    /// </summary>
    protected EvbeDor.Task m_koTask = null;

    /// <summary>
    /// Matched against PassiveSkillBuilder.skillID to pick a custom builder. The list constructor's
    /// -1 never takes effect, since onEnterFlow also requires a value of 0 or more.
    /// </summary>
    protected int m_skillIndex = 0;

    // The acting unit and the battle manager, which the base keeps.
    protected GameObject m_actionUnit { get { return m_unitObject; } }
    protected GameObject m_battleManager { get { return m_managerObject; } }

    public PassiveSkillTask(GameObject battleManager, GameObject actionUnit, NewSkill skill, List<UnitAI> aiList, int skillIndex)
        : base(battleManager, actionUnit)
    {
        m_koTask = null;
        m_aiList = aiList;

        m_skillIndex = skillIndex;

        // Validate process list
        m_processList = new List<SkillProcess>();

        if (skill != null)
        {
            m_skillList = new List<NewSkill>();
            m_skillList.Add(skill);
            m_processList.AddRange(skill.processList);
        }

        if (m_processList != null && m_processList.Count > 0)
        {
            // A revive process sets the base's m_getFirst flag, and only this single-skill
            // constructor does so.
            if (m_processList.Find(process => process.data.type == PROC_TYPE.REVIVE_FX) != null)
            {
                m_getFirst = true;
            }
        }

        // Add start flow to main task list
        this.addTask(this.onEnterFlow());
    }

    public PassiveSkillTask(GameObject battleManager, GameObject actionUnit, List<NewSkill> skillList, List<UnitAI> aiList,
        EvbeDor.Task koTask = null)
        : base(battleManager, actionUnit)
    {
        m_koTask = koTask;
        m_aiList = aiList;

        // With a negative index, onEnterFlow always uses defaultFlow for skills built this way.
        m_skillIndex = -1;

        // Validate process list
        m_processList = new List<SkillProcess>();

        m_skillList = skillList;

        if (skillList != null)
        {
            foreach (NewSkill skill in skillList)
            {
                m_processList.AddRange(skill.processList);
            }
        }

        // Add start flow to main task list
        this.addTask(this.onEnterFlow());
    }

    public bool hasDmgProcess
    {
        get
        {
            // Both properties scan the gathered processes for the first one of the given type; an
            // empty list gives false.
            if (m_processList != null && m_processList.Count > 0)
            {
                if (m_processList.Find(process => process.data.type == PROC_TYPE.DAMAGE_FX) != null)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public bool hasReviveProcess
    {
        get
        {
            if (m_processList != null && m_processList.Count > 0)
            {
                if (m_processList.Find(process => process.data.type == PROC_TYPE.REVIVE_FX) != null)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public EvbeDor.Task koTask
    {
        set
        {
            m_koTask = value;
        }
    }

    protected IEnumerator onEnterFlow()
    {
        // Validate variables
        if (m_actionUnit == null || m_actionUnit.GetComponent<BattleUnitData>() == null ||
            m_actionUnit.GetComponent<BattleUnitControl>() == null)
        {
            D.Warn("[WARINIG]PassiveSkillTask->onEnterFlow: action unit is null.");
            this.resetAIConditions();
            yield break;
        }

        BattleUnitData actionUnitData = m_actionUnit.GetComponent<BattleUnitData>();

        BattleUnitControl actionUnitControl = m_actionUnit.GetComponent<BattleUnitControl>();

        AnimationPlayer actionUnitPlayer = m_actionUnit.GetComponent<AnimationPlayer>();

        if (actionUnitControl.getAllOpponents().Count <= 0)
        {
            D.Log("[INFO]PassiveSkillTask->onEnterFlow: no opponent left.");
            this.resetAIConditions();
            // A fallen unit's own KO flow still runs when its skill does not.
            this.addTask(m_koTask);
            yield break;
        }

        if (m_processList == null || m_processList.Count <= 0)
        {
            D.Warn("[WARINIG]PassiveSkillTask->onEnterFlow: no passive skill processes.");
            this.resetAIConditions();
            this.addTask(m_koTask);
            yield break;
        }

        // Check if action unit has stun status
        if (m_actionUnit.GetComponent<BattleUnitData>().isStunned || m_actionUnit.GetComponent<BattleUnitData>().isSilenced)
        {
            this.resetAIConditions();
            this.addTask(m_koTask);
            yield break;
        }

        // Revive counts only for a ReviveFxProcess whose target type has the SELF bit set. A KO
        // unit that can only revive others, and has no KO task, still stops here.
        bool canRevive = m_processList.Find(process => typeof(ReviveFxProcess).IsInstanceOfType(process)
            && (process.data.TargetType & BattleUnitHandler.SELF) > 0) != null;

        if (actionUnitData.isKOed && !canRevive && m_koTask == null)
        {
            this.resetAIConditions();
            yield break;
        }

        // Store id
        List<int> skillIDList = new List<int>();

        // m_skillList is not null here: when it is null, no processes were gathered, and the
        // empty-process check has already exited.
        foreach (NewSkill skill in m_skillList)
        {
            skillIDList.Add(skill.id);
        }

        m_battleManager.GetComponent<BattleControl>().addSkillToSkillCastedList(skillIDList);

        foreach (UnitAI ai in m_aiList)
        {
            ai.onSkillCasted();
        }

        List<PassiveSkillBuilder> builderList = new List<PassiveSkillBuilder>(m_actionUnit.GetComponents<PassiveSkillBuilder>());

        // Builders are looked up by skill ID, but the custom one is used only for a non-negative
        // index, and it receives only the first skill.
        PassiveSkillBuilder customBuilder = builderList.Find(builder => builder.skillID == m_skillIndex);

        // Custom build skill
        if (m_skillIndex >= 0 && customBuilder != null)
        {
            this.addTask(customBuilder.buildTask(m_actionUnit, m_skillList[0], PriritraConstant.CAMERA_ZOOM_IN_DISTANCE, 
                PriritraConstant.CAMERA_ZOOM_TIME));
        }

        // Default passive skill cast
        else
        {
            this.addTask(this.defaultFlow());
        }

        yield return null;
    }

    protected IEnumerator defaultFlow()
    {
        BattleUnitData actionUnitData = m_actionUnit.GetComponent<BattleUnitData>();

        BattleUnitControl actionUnitControl = m_actionUnit.GetComponent<BattleUnitControl>();

        AnimationPlayer actionUnitPlayer = m_actionUnit.GetComponent<AnimationPlayer>();

        // Generate pre-damage skill task
        EvbeDor.Task castSkill = actionUnitControl.generatePreDamageSkillTask(m_processList);

        SeriesTasks mainTask = new SeriesTasks(m_monoClass);

        UnitAnimationTask specialAnimationTask = new UnitAnimationTask(m_monoClass,
          actionUnitPlayer, UnitAnimName.SPECIAL, this.castSkillAnimationFlow());

        bool hasReviveProcess = false;

        // Parallel flows: Skill casting & cast skill
        SeriesTasks damageTask = new SeriesTasks(m_monoClass);

        // Each damage process gets its own LinkListTask, passed into oneAttackFlow along with the
        // KO task, and the attacks run one after another inside damageTask.
        foreach (SkillProcess process in m_processList)
        {
            if (process.data.type == PROC_TYPE.DAMAGE_FX)
            {
                DamageProcess damageProcess = process as DamageProcess;

                LinkListTask attackTask = new LinkListTask(m_monoClass);

                attackTask.addTask(actionUnitControl.oneAttackFlow(damageProcess, attackTask, m_koTask));

                damageTask.addTask(attackTask);
            }

            if (process.data.type == PROC_TYPE.REVIVE_FX)
            {
                hasReviveProcess = true;
            }
        }

        // Generate post-damage skill task
        EvbeDor.Task postAttackTask = actionUnitControl.generatePostDamageSkillTask(m_processList);

        ParallelTasks castTask = new ParallelTasks(m_monoClass);
        castTask.addTask(specialAnimationTask);
        castTask.addTask(m_battleManager.GetComponent<HeroicRushCameraHandler>().generateSayaEffectTask(m_actionUnit));

        mainTask.addTask(castTask);

        if (castSkill != null)
        {
            mainTask.addTask(castSkill);
        }

        // Example with a KO task and processes [DAMAGE_FX, REVIVE_FX]: the series is cast,
        // pre-damage, one attack, post-damage, move back. Without REVIVE_FX the move back is left
        // out. With no damage process, the KO task takes the damage slot and no move back is
        // added.
        if (damageTask.taskCnt > 0)
        {
            mainTask.addTask(damageTask);
        }
        else if (m_koTask != null)
        {
            mainTask.addTask(m_koTask);
        }

        if (postAttackTask != null)
        {
            mainTask.addTask(postAttackTask);
        }

        if (damageTask.taskCnt > 0)
        {
            if (m_koTask == null || (m_koTask != null && hasReviveProcess == true))
            {
                mainTask.addTask(actionUnitControl.moveBackFlow());
            }
        }

        if (mainTask.taskCnt <= 0)
        {
            yield break;
        }

        // waitForMoveBackFinishFlow is queued ahead of mainTask, so any earlier move back of the
        // unit finishes before this cast starts.
        if (damageTask.taskCnt > 0)
        {
            this.addTask(actionUnitControl.waitForMoveBackFinishFlow());
        }

        this.addTask(mainTask);

        yield return null;
    }

    protected void resetAIConditions()
    {
        // m_aiList is iterated without a null check, so callers of either constructor have to pass
        // a list, even an empty one.
        foreach (UnitAI ai in m_aiList)
        {
            ai.resetConditions();
        }
    }

    protected IEnumerator castSkillAnimationFlow()
    {
        AnimationPlayer player = m_actionUnit.GetComponent<AnimationPlayer>();

        // Counts down the heroic animation's returned length once per frame, then switches the
        // unit to idle.
        float duration = player.playHeroicAnimation();

        while (duration > 0.0f)
        {
            duration -= Time.deltaTime;
            yield return null;
        }

        player.play(UnitAnimName.IDLE, true);

        yield return null;
    }
}
