using System;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

/// <summary>
/// Passes when the living unit at the target index on the owner's side has any of the configured
/// statuses.
/// </summary>
public class TargetOnStatusXCondition : AICondition
{
    protected List<Debuff_Type> m_statusList;

    public TargetOnStatusXCondition(UnitAIConditionData data) : base(data, false)
    {
        this.m_statusList = new List<Debuff_Type>();
        string[] array = PriritraUtility.splitParam(data.valueX);
        if (array != null && array.Length > 0)
        {
            foreach (string str in array)
            {
                // Duplicate names are stored once; unknown names become NONE, which matches no
                // case below.
                Debuff_Type debuff_Type = this.parseParam(str);
                if (!this.m_statusList.Contains(debuff_Type))
                {
                    this.m_statusList.Add(debuff_Type);
                }
            }
        }
    }

    /// <summary>
    /// Maps config names to statuses; matching is exact and case-sensitive, so "injuray" must be
    /// spelled that way in data.
    /// </summary>
    protected Debuff_Type parseParam(string str)
    {
        string text = str;
        switch (text)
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
            // "all" uses COUNT as a marker meaning any of the statuses below.
            case "all":
                return Debuff_Type.COUNT;
        }
        return Debuff_Type.NONE;
    }

    public override bool isConditionPass(GameObject owner, int turn, int targetIndex, GameObject targetObject)
    {
        BattleUnitData component = owner.GetComponent<BattleUnitData>();
        BattleUnitHandler component2 = Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>();
        Dictionary<int, GameObject> unitMap = component2.getUnitMap(component.unitSide);
		// Unlike the other conditions, a negative index has no owner fallback and simply fails.
		if (unitMap == null || !unitMap.ContainsKey(targetIndex))
		{
			return false;
		}
		GameObject gameObject = unitMap[targetIndex];
		BattleUnitData component3 = gameObject.GetComponent<BattleUnitData>();
		// KOed units never pass, whatever debuffs remain on them.
		if (component3.isKOed)
		{
			return false;
		}
		// The first matching status ends the check; order in the list does not change the result.
		foreach (Debuff_Type debuffType in this.m_statusList)
		{
			Debuff_Type debuff_Type = debuffType;
			switch (debuff_Type)
			{
			case Debuff_Type.INJURY:
				// Injury, weakness, slow, sickness, blind and cripple are read as debuffs on a
				// stat; the rest are flags on the unit.
				if (component3.ATK.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.WEAKNESS:
				if (component3.DEF.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.SLOW:
				if (component3.DEX.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.SICKNESS:
				if (component3.REC.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.BLIND:
				if (component3.HitAccuracy.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.POISON:
				if (component3.isPoisoned)
				{
					return true;
				}
				break;
			case Debuff_Type.STUN:
				if (component3.isStunned)
				{
					return true;
				}
				break;
			case Debuff_Type.SILENCE:
				if (component3.isSilenced)
				{
					return true;
				}
				break;
			case Debuff_Type.BURN:
				if (component3.isBurn)
				{
					return true;
				}
				break;
			case Debuff_Type.CONFUSION:
				if (component3.isConfused)
				{
					return true;
				}
				break;
			case Debuff_Type.CRIPPLE:
				if (component3.Dodge.hasDebuff)
				{
					return true;
				}
				break;
			case Debuff_Type.COUNT:
				// Must stay in step with the single-status cases above when a status is added.
				if (component3.ATK.hasDebuff || component3.DEF.hasDebuff || component3.DEX.hasDebuff || component3.REC.hasDebuff || component3.HitAccuracy.hasDebuff || component3.isPoisoned || component3.isStunned || component3.isSilenced || component3.isBurn || component3.isConfused || component3.Dodge.hasDebuff)
				{
					return true;
				}
				break;
			}
		}
		return false;
    }
}
