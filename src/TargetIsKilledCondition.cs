/*
 * An AI condition that, for a negative target index, passes when the owner is KOed. For other
 * indexes it passes only when the unit stored at that index on the owner's side is the very object
 * passed as targetObject.
 */
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class TargetIsKilledCondition : AICondition
{
    public TargetIsKilledCondition(UnitAIConditionData data) : base(data, true)
    {
    }

    public override bool isConditionPass(GameObject owner, int turn, int targetIndex, GameObject targetObject)
    {
        BattleUnitData ownerData = owner.GetComponent<BattleUnitData>();
        BattleUnitHandler unitHandler = Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>();
        Dictionary<int, GameObject> unitMap = unitHandler.getUnitMap(ownerData.unitSide);
		if (targetIndex < 0)
		{
			return ownerData.isKOed;
		}
		// A null map or a missing index fails the condition.
		if (unitMap != null && unitMap.ContainsKey(targetIndex))
		{
			return unitMap[targetIndex] == targetObject;
		}
		return false;
    }
}
