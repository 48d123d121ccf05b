/*
 * An AI condition that passes when the living unit at the target index on the owner's side has any
 * of the configured statuses. Status names from X are mapped to Debuff_Type once, with duplicates
 * dropped. Each check then tests each type against the matching stat debuff or state flag and
 * returns on the first hit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class TargetOnStatusXCondition : AICondition
{
    protected List<Debuff_Type> m_statusList;

    public TargetOnStatusXCondition(UnitAIConditionData data) : base(data, false)
    {
        // Names that map to the same type are kept once. Unknown names all collapse to a single
        // NONE entry.
        this.m_statusList = new List<Debuff_Type>();
        string[] names = PriritraUtility.splitParam(data.valueX);
        if (names != null && names.Length > 0)
        {
            foreach (string str in names)
            {
                Debuff_Type debuffType = this.parseParam(str);
                if (!this.m_statusList.Contains(debuffType))
                {
                    this.m_statusList.Add(debuffType);
                }
            }
        }
    }

    /// <summary>
    /// Only these exact lowercase strings are recognised, and "injuray" is the key that yields
    /// INJURY. "all" maps to COUNT, which the check treats as any status. Any other string gives
    /// NONE.
    /// </summary>
    protected Debuff_Type parseParam(string str)
    {
        switch (str)
        {
            case "injuray":
                return Debuff_Type.INJURY;
            case "weakness":
                return Debuff_Type.WEAKNESS;
            case "slow":
                return Debuff_Type.SLOW;
            case "sickness":
                return Debuff_Type.SICKNESS;
            case "blind":
                return Debuff_Type.BLIND;
            case "poison":
                return Debuff_Type.POISON;
            case "stun":
                return Debuff_Type.STUN;
            case "silence":
                return Debuff_Type.SILENCE;
            case "burn":
                return Debuff_Type.BURN;
            case "confusion":
                return Debuff_Type.CONFUSION;
            case "cripple":
                return Debuff_Type.CRIPPLE;
            case "all":
                return Debuff_Type.COUNT;
        }
        return Debuff_Type.NONE;
    }

    public override bool isConditionPass(GameObject owner, int turn, int targetIndex, GameObject targetObject)
    {
        BattleUnitData ownerData = owner.GetComponent<BattleUnitData>();
        BattleUnitHandler unitHandler = Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>();
        Dictionary<int, GameObject> unitMap = unitHandler.getUnitMap(ownerData.unitSide);
		// There is no separate owner branch here, so an index that is not a key in the map, such
		// as a negative one, fails.
		if (unitMap == null || !unitMap.ContainsKey(targetIndex))
		{
			return false;
		}
		GameObject target = unitMap[targetIndex];
		BattleUnitData targetData = target.GetComponent<BattleUnitData>();
		// A KOed target never passes, whatever statuses it still has.
		if (targetData.isKOed)
		{
			return false;
		}
		// The types are ORed together: the first one the target has returns true. NONE matches no
		// case and so never passes on its own.
		foreach (Debuff_Type debuffType in this.m_statusList)
		{
			switch (debuffType)
			{
			// Stat-based types are checked through that stat's hasDebuff. INJURY maps to ATK,
			// WEAKNESS to DEF, SLOW to DEX, SICKNESS to REC, BLIND to HitAccuracy and CRIPPLE to
			// Dodge.
			case Debuff_Type.INJURY:
				if (targetData.ATK.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.WEAKNESS:
				if (targetData.DEF.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.SLOW:
				if (targetData.DEX.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.SICKNESS:
				if (targetData.REC.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.BLIND:
				if (targetData.HitAccuracy.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.POISON:
				if (targetData.isPoisoned)
				{
					return true;
				}
				break;
			case Debuff_Type.STUN:
				if (targetData.isStunned)
				{
					return true;
				}
				break;
			case Debuff_Type.SILENCE:
				if (targetData.isSilenced)
				{
					return true;
				}
				break;
			case Debuff_Type.BURN:
				if (targetData.isBurn)
				{
					return true;
				}
				break;
			case Debuff_Type.CONFUSION:
				if (targetData.isConfused)
				{
					return true;
				}
				break;
			case Debuff_Type.CRIPPLE:
				if (targetData.Dodge.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.COUNT:
				// COUNT, which comes from "all", checks all eleven statuses tested by the cases
				// above.
				if (targetData.ATK.hasDebuff || targetData.DEF.hasDebuff || targetData.DEX.hasDebuff || targetData.REC.hasDebuff || targetData.HitAccuracy.hasDebuff || targetData.isPoisoned || targetData.isStunned || targetData.isSilenced || targetData.isBurn || targetData.isConfused || targetData.Dodge.hasDebuff)
				{
					return true;
				}
				break;
			}
		}
		return false;
    }
}
