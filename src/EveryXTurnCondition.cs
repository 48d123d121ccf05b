/*
 * An AI condition that passes on turns 1 or higher that are an exact multiple of X. For example, X
 * = 3 passes on turns 3, 6, 9. An X of 0 makes the integer modulo throw DivideByZeroException.
 */
using UnityEngine;

public class EveryXTurnCondition : AICondition
{
    protected int m_turn;

    public EveryXTurnCondition(UnitAIConditionData data) : base(data, false)
    {
        this.m_turn = int.Parse(data.valueX);
    }

    public override bool isConditionPass(GameObject owner, int turn, int targetIndex, GameObject targetObject)
    {
		return turn > 0 && turn % this.m_turn == 0;
    }
}
