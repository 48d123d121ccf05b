/*
 * An AI condition that passes only on the one turn equal to X.
 */
using UnityEngine;

public class TurnXCondition : AICondition
{
    protected int m_turn;

    public TurnXCondition(UnitAIConditionData data) : base(data, false)
    {
        this.m_turn = int.Parse(data.valueX);
    }

    public override bool isConditionPass(GameObject owner, int turn, int targetIndex, GameObject targetObject)
    {
		return this.m_turn == turn;
    }
}
