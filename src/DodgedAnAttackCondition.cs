using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

/// <summary>
/// Passes when the owner, or the living unit at the given formation index on the owner's side, has
/// dodged an attack.
/// </summary>
public class DodgedAnAttackCondition : AICondition
{
    public DodgedAnAttackCondition(UnitAIConditionData data) : base(data, true)
    {
    }

    public override bool isConditionPass(GameObject owner, int turn, int targetIndex, GameObject targetObject)
    {
        BattleUnitData component = owner.GetComponent<BattleUnitData>();
		// A negative index checks the owner itself.
		if (targetIndex < 0)
		{
			return component.dodgedAnAttack;
		}
		Dictionary<int, GameObject> unitMap = Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>().getUnitMap(component.unitSide);
		if (unitMap.ContainsKey(targetIndex))
		{
			GameObject gameObject = unitMap[targetIndex];
			BattleUnitData component2 = gameObject.GetComponent<BattleUnitData>();
			// A KOed unit never passes, even with its dodge flag set.
			if (!component2.isKOed && component2.dodgedAnAttack)
			{
				return true;
			}
		}
		return false;
    }
}
