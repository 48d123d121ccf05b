using System.Collections.Generic;
using EvbeDor;
using UnityEngine;

/// <summary>A condition of a unit's AI, as the data gives it: its kind and its value X.</summary>
public class UnitAIConditionData
{
    public AI_CONDITION_TYPE type;
    public string valueX = string.Empty;
}

/// <summary>
/// One rule of when a unit casts a skill. Event conditions (a unit killed, an attack dodged) are checked when the
/// event happens; the others when the unit plans its turn.
/// </summary>
public abstract class AICondition
{
    protected UnitAIConditionData m_data;
    protected bool m_isEventCondition;

    public AICondition(UnitAIConditionData data, bool isEventCondition)
    {
        m_data = data;
        m_isEventCondition = isEventCondition;
    }

    public AI_CONDITION_TYPE type
    {
        get { return m_data.type; }
    }

    public bool isEventCondition
    {
        get { return m_isEventCondition; }
    }

    public abstract bool isConditionPass(GameObject owner, int turn, int targetIndex, GameObject targetObject);

    /// <summary>Forgets what the condition has counted; most count nothing.</summary>
    public virtual void reset()
    {
    }
}

/// <summary>
/// A passive skill of a unit and the conditions under which its AI casts it: all must pass, on the unit in formation
/// slot targetIndex (the unit itself when negative). A skill is cast at most once a turn.
/// </summary>
public class UnitAI
{
    protected GameObject m_owner;
    protected NewSkill m_skill;
    protected List<AICondition> m_conditionList = new List<AICondition>();
    protected int m_targetIndex;
    protected int m_castTurn = -1;

    public UnitAI(GameObject owner, MUnitAI meta, int skillLevel)
    {
        m_owner = owner;
        m_targetIndex = meta.TargetIndex;
        m_skill = new NewSkill(new SkillData(meta.SkillId, skillLevel), Skill_Type.PASSIVE);
        foreach (UnitAIConditionData data in meta.Conditions)
        {
            m_conditionList.Add(createCondition(data));
        }
    }

    public NewSkill skill
    {
        get { return m_skill; }
    }

    protected static AICondition createCondition(UnitAIConditionData data)
    {
        switch (data.type)
        {
            case AI_CONDITION_TYPE.TURN_X: return new TurnXCondition(data);
            case AI_CONDITION_TYPE.EVERY_X_TURN: return new EveryXTurnCondition(data);
            case AI_CONDITION_TYPE.HP_LOWER_THAN_X: return new HPLowerThanXCondition(data);
            case AI_CONDITION_TYPE.HP_HIGHER_THAN_X: return new HPHigherThanXCondition(data);
            case AI_CONDITION_TYPE.TARGET_ON_STATUS_X: return new TargetOnStatusXCondition(data);
            case AI_CONDITION_TYPE.CASTED_SKILL_X: return new CastedSkillXCondition(data);
            case AI_CONDITION_TYPE.X_TIME_OF_COMBO_CASTED: return new XTimeOfComboCastedCondition(data);
            case AI_CONDITION_TYPE.TARGET_IS_KILLED: return new TargetIsKilledCondition(data);
            default: return new DodgedAnAttackCondition(data);
        }
    }

    /// <summary>True when the AI answers this event: one of its conditions is the event's.</summary>
    public bool isEventAI(AI_CONDITION_TYPE eventType)
    {
        return m_conditionList.Exists(condition => condition.isEventCondition && condition.type == eventType);
    }

    /// <summary>True when the AI casts as the unit plans its turns: it waits for no event.</summary>
    public bool isTurnAI
    {
        get { return !m_conditionList.Exists(condition => condition.isEventCondition); }
    }

    public bool isConditionPass(int turn, GameObject targetObject)
    {
        if (m_castTurn == turn)
        {
            return false;
        }
        foreach (AICondition condition in m_conditionList)
        {
            if (!condition.isConditionPass(m_owner, turn, m_targetIndex, targetObject))
            {
                return false;
            }
        }
        return true;
    }

    public void onSkillCasted()
    {
        m_castTurn = Service.Get<BattleService>().battleManager.GetComponent<BattleControl>().turn;
        m_conditionList.ForEach(condition => condition.reset());
    }

    public void resetConditions()
    {
        m_castTurn = -1;
        m_conditionList.ForEach(condition => condition.reset());
    }
}
