/*
 * Applies the blind debuff to one unit as a coroutine. Each entry in the debuff list that can
 * apply, while the unit does not resist BLIND, is added to the unit's hit accuracy status. The
 * view then refreshes its icons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlindDebuff : Debuff
{
	public BlindDebuff ()
	{

	}

    public override IEnumerator applyFlow(GameObject target)
    {
        // A missing or knocked-out target returns before any icon update.
        if (target == null || target.GetComponent<BattleUnitData>().isKOed)
        {
            yield break;
        }

        BattleUnitData unitData = target.GetComponent<BattleUnitData>();
        BattleUnitView unitView = target.GetComponent<BattleUnitView>();

        bool needToUpdateIcon = false;
        foreach (OverTimeEffectData data in m_debuffList)
        {
            if (data.canApply && !unitData.isDebuffResisted(Debuff_Type.BLIND))
            {
                unitData.HitAccuracy.addStatus(data);
                needToUpdateIcon = true;
            }
        }

        // The accuracy-down icon is refreshed only if at least one entry was applied, but the
        // avatar status icons are refreshed either way.
        if (needToUpdateIcon)
            unitView.updateIcons(Icon_Type.ACC_DOWN);

        unitView.updateIconsAvatarStatus();

        yield return null;
    }
}
