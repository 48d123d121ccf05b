/*
 * An AI condition that passes when a unit's HP fraction is at or below X percent. A negative
 * target index checks the owner. Otherwise it checks the unit at that formation index on the
 * owner's side, and fails if there is none.
 */
using UnityEngine;
using EvbeDor;

public class HPLowerThanXCondition : AICondition
{
    protected float m_hpPercent;

    public HPLowerThanXCondition(UnitAIConditionData data) : base(data, false)
    {
        // X is read as a percent and stored as a fraction, so "25" becomes 0.25. The comparison
        // below includes the bound.
        this.m_hpPercent = float.Parse(data.valueX) / 100f;
    }

    public override bool isConditionPass(GameObject owner, int turn, int targetIndex, GameObject targetObject)
    {
		BattleUnitData ownerData = owner.GetComponent<BattleUnitData>();
		if (targetIndex < 0)
		{
			return ownerData.HPPercent <= this.m_hpPercent;
		}
		BattleUnitHandler unitHandler = Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>();
		GameObject unitFromFormationIndex = unitHandler.getUnitFromFormationIndex(ownerData.unitSide, targetIndex);
		return unitFromFormationIndex != null && unitFromFormationIndex.GetComponent<BattleUnitData>().HPPercent <= this.m_hpPercent;
    }
}
