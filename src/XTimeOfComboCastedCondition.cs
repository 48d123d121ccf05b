/*
 * An AI condition that passes whenever the battle's combo-cast count is a multiple of X. For X =
 * 3, counts 0, 3 and 6 pass. An X that is missing, not an integer, or zero or below never passes.
 */
using UnityEngine;
using EvbeDor;

public class XTimeOfComboCastedCondition : AICondition
{
    protected int m_comboCount;

    public XTimeOfComboCastedCondition(UnitAIConditionData data) : base(data, false)
    {
        this.m_comboCount = 0;
        // TryParse leaves the count at 0 on failure, and the check below turns that into a
        // permanent false instead of an exception.
        int.TryParse(data.valueX, out this.m_comboCount);
    }

    public override bool isConditionPass(GameObject owner, int turn, int targetIndex, GameObject targetObject)
    {
        if (this.m_comboCount <= 0)
        {
            return false;
        }
        BattleControl battleControl = Service.Get<BattleService>().battleManager.GetComponent<BattleControl>();
        // A count of 0 also passes, since 0 % X is 0.
        return battleControl.comboCastedCount % this.m_comboCount == 0;
    }
}
