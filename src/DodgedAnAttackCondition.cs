/*
 * An AI condition that passes when a unit has dodged an attack. A negative target index checks the
 * owner's own flag. Otherwise it checks the unit at that index on the owner's side, which must
 * also not be KOed; a missing index fails.
 */
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class DodgedAnAttackCondition : AICondition
{
    public DodgedAnAttackCondition(UnitAIConditionData data) : base(data, true)
    {
    }

    public override bool isConditionPass(GameObject owner, int turn, int targetIndex, GameObject targetObject)
    {
        BattleUnitData ownerData = owner.GetComponent<BattleUnitData>();
		if (targetIndex < 0)
		{
			return ownerData.dodgedAnAttack;
		}
		Dictionary<int, GameObject> unitMap = Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>().getUnitMap(ownerData.unitSide);
		if (unitMap.ContainsKey(targetIndex))
		{
			GameObject unit = unitMap[targetIndex];
			BattleUnitData unitData = unit.GetComponent<BattleUnitData>();
			if (!unitData.isKOed && unitData.dodgedAnAttack)
			{
				return true;
			}
		}
		return false;
    }
}
