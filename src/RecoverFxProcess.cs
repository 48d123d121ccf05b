/*
 * Builds a recovery skill effect that restores HP and MP to its targets, either at once or spread
 * over several turns. The constructor reads level-scaled flat ranges and percentages from the
 * process data's variable list. generateTask then, for each target, either registers over-time
 * entries in the target's recover groups or builds parallel tasks that show a heal effect and a
 * jumping number and apply the gain. With an empty variable list nothing is parsed, all amounts
 * stay zero and only the empty flow runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class RecoverFxProcess : SkillProcess
{
    /// <summary>
    /// Turn count for over-time recovery; zero means the gain is applied once, immediately.
    /// </summary>
    protected int m_turn = 0;
    protected float m_minHP = 0;
    protected float m_maxHP = 0;
    protected float m_minMP = 0;
    protected float m_maxMP = 0;
    /// <summary>
    /// Percentages are stored as fractions of the target's maximum, so a configured 10 becomes
    /// 0.10.
    /// </summary>
    protected float m_hpPercent = 0;
    protected float m_mpPercent = 0;

    /**
     * constructor
     */
    public RecoverFxProcess(ProcessData data, Skill_Type skillType, int skillLevel) : base(data, skillType, skillLevel)
    {
        m_castPoint = SkillCastPoint.PRE_ATTACK;

        // Parsing is skipped without data, which leaves every amount at zero and makes the skill a
        // no-op.
        if (m_processData != null && m_processData.varList != null && m_processData.varList.Count > 0)
        {
            parseData();
        }
    }

    /// <summary>
    /// Only HP amounts count; an MP-only skill reports false.
    /// </summary>
    public bool isHealing
    {
        get {
            return m_minHP > 0 || m_maxHP > 0 || m_hpPercent > 0;
        }
    }

    /**
     * generate task for this fx
     */	
	public override Task generateTask(GameObject owner)
	{
        List<GameObject> targetList = getTargetList(owner);
        ParallelTasks tasks = new ParallelTasks(owner.GetComponent<BattleUnitControl>());
        // The empty flow keeps the parallel group non-empty when no target gains anything.
        tasks.addTask(this.emptyFlow());

        foreach (GameObject target in targetList)
        {
            // Flat and percentage branches are independent, so a skill configured with both grants
            // two separate gains per target.
            if (m_maxHP > 0)
            {                
                if (m_turn > 0)
                {
                    target.GetComponent<BattleUnitData>().getStatusOverTimeGroup<RecoverHPGroup>().add(new OverTimeEffectData(this, m_minHP, m_maxHP, m_turn));
                }
                else
                {
                    // Range over floats includes both ends and is then floored, so min 10 and max
                    // 20 gives 10 to 19, and 20 only on an exact maximum roll.
                    int hpGain = Mathf.FloorToInt(UnityEngine.Random.Range(m_minHP, m_maxHP));
                    // Gains that floor to zero add no task, so no number or effect is shown.
                    if (hpGain > 0)
                    {
                        tasks.addTask(hpGainTask(target, hpGain));
                    }
                }
            }

            if (m_maxMP > 0)
            {
                if (m_turn > 0)
                {
                    target.GetComponent<BattleUnitData>().getStatusOverTimeGroup<RecoverMPGroup>().add(new OverTimeEffectData(this, m_minMP, m_maxMP, m_turn));
                }
                else
                {
                    int mpGain = Mathf.FloorToInt(UnityEngine.Random.Range(m_minMP, m_maxMP));
                    if (mpGain > 0)
                    {
                        tasks.addTask(mpGainTask(target, mpGain));
                    }
                }
            }

            if (m_hpPercent > 0)
            {
                if (m_turn > 0)
                {
                    target.GetComponent<BattleUnitData>().getStatusOverTimeGroup<RecoverHPGroup>().add(new OverTimeEffectData(this, m_hpPercent, m_turn, true, false));
                }
                else
                {
                    // Percentage of the target's current maximum, e.g. 0.15 of 420 max HP floors
                    // to 63.
                    int hpGain = Mathf.FloorToInt(m_hpPercent * target.GetComponent<BattleUnitData>().MaxHP.getValue(null));
                    if (hpGain > 0)
                    {                        
                        tasks.addTask(hpGainTask(target, hpGain));
                    }
                }
            }

            if (m_mpPercent > 0)
            {
                if (m_turn > 0)
                {
                    target.GetComponent<BattleUnitData>().getStatusOverTimeGroup<RecoverMPGroup>().add(new OverTimeEffectData(this, m_mpPercent, m_turn, true, false));
                }
                else
                {
                    int mpGain = Mathf.FloorToInt(m_mpPercent * target.GetComponent<BattleUnitData>().MaxMP.getValue(null));
                    if (mpGain > 0)
                    {
                        tasks.addTask(mpGainTask(target, mpGain));
                    }
                }
            }
        }

        return tasks;
	}    

    protected Task mpGainTask(GameObject unit, int mpGain)
    {
        Task textTask = new JumpingNumberTask(unit, JumpingNumType.RECOVER_MP, mpGain);

        // This inner group is created with the battle service, while the outer group uses the
        // caster's control.
        ParallelTasks paraTask = new ParallelTasks(Service.Get<BattleService>());
        GameObject healEffect = Service.Get<EffectAssetService>().healEffectPrefab;
        Task effectTask = new EffectTask(unit, healEffect, unit.transform.position, false);
        paraTask.addTask(effectTask);

        paraTask.addTask(textTask);
        paraTask.addTask(this.mpGainFlow(unit, mpGain));
        return paraTask;
    }

    protected Task hpGainTask(GameObject unit, int hpGain)
    {
        Task textTask = new JumpingNumberTask(unit, JumpingNumType.RECOVER_HP, hpGain);

        ParallelTasks paraTask = new ParallelTasks(Service.Get<BattleService>());
        GameObject healEffect = Service.Get<EffectAssetService>().healEffectPrefab;
        Task effectTask = new EffectTask(unit, healEffect, unit.transform.position, false);
        paraTask.addTask(effectTask);

        paraTask.addTask(textTask);
        paraTask.addTask(this.hpGainFlow(unit, hpGain));
        // The sound starts while the task is being built, not when the task later runs.
        if (hpGain > 0)
        {
            Service.Get<PriritraSoundService>().playBattleSound("healing_effect", SoundOpt.None, true, 1, 1f, 128);
        }
        return paraTask;
    }

    protected IEnumerator hpGainFlow(GameObject unit, int hpGain)
    {
        BattleUnitControl unitCtrl = unit.GetComponent<BattleUnitControl>();
        // The heal is applied on the flow's first step, before its single yield.
        unitCtrl.updateUnitHpWithHeal(hpGain);
        yield return null;        
    }

    protected IEnumerator mpGainFlow(GameObject unit, int mpGain)
    {
        BattleUnitControl unitCtrl = unit.GetComponent<BattleUnitControl>();
        unitCtrl.updateUnitMpWithGain(mpGain);
        yield return null;
    }

    protected void parseData()
    {
        // Turn count comes from the level and slot 6 of the data; a negative result stops parsing
        // and leaves all amounts at zero.
        m_turn = parseTurnData(m_skillLevel, 6);
        if (m_turn < 0)
        {
            return;
        }

        parseHPMP();
    }

    protected void parseHPMP()
    {
        string[] args = PriritraUtility.splitParam(m_processData.varList[0]);
        if (args != null && args.Length == 2)
        {
            // Each entry is a base plus a per-level increment, e.g. "50,10" at level 3 gives 80.
            m_minHP = float.Parse(args[0]) + float.Parse(args[1]) * m_skillLevel;
            args = PriritraUtility.splitParam(m_processData.varList[1]);
            if (args != null && args.Length == 2)
            {
                m_maxHP = float.Parse(args[0]) + float.Parse(args[1]) * m_skillLevel;
            }
            else
            {
                // Without a valid max entry the gain is fixed at the min value.
                m_maxHP = m_minHP;
            }
        }

        // Percentage HP is parsed even when the flat HP entries are invalid.
        args = PriritraUtility.splitParam(m_processData.varList[2]);
        if (args != null && args.Length == 2)
        {
            // Both parts are divided by 100, e.g. "5,1" at level 2 gives 0.05 + 0.02 = 0.07.
            m_hpPercent = float.Parse(args[0]) / 100f + float.Parse(args[1]) * m_skillLevel / 100f;
        }

        args = PriritraUtility.splitParam(m_processData.varList[3]);
        if (args != null && args.Length == 2)
        {
            m_minMP = float.Parse(args[0]) + float.Parse(args[1]) * m_skillLevel;
            args = PriritraUtility.splitParam(m_processData.varList[4]);
            if (args != null && args.Length == 2)
            {
                m_maxMP = float.Parse(args[0]) + float.Parse(args[1]) * m_skillLevel;
            }
            else
            {
                // As with HP, a missing max MP entry makes the MP gain fixed.
                m_maxMP = m_minMP;
            }
        }

        args = PriritraUtility.splitParam(m_processData.varList[5]);
        if (args != null && args.Length == 2)
        {
            m_mpPercent = float.Parse(args[0]) / 100f + float.Parse(args[1]) * m_skillLevel / 100f;
        }
    }
}
