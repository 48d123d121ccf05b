/*
 * Applies the weakness debuff by adding each applicable entry of m_debuffList to the target's DEF
 * status, then refreshes the target's icons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class WeaknessDebuff : Debuff
{
    public override IEnumerator applyFlow(GameObject target)
    {
        // Null or KOed targets end the coroutine without touching the view.
        if (target == null || target.GetComponent<BattleUnitData>().isKOed)
        {
            yield break;
        }
        BattleUnitData unitData = target.GetComponent<BattleUnitData>();
        BattleUnitView unitView = target.GetComponent<BattleUnitView>();
        bool needToUpdateIcon = false;
        foreach (OverTimeEffectData data in m_debuffList)
        {
            // Resistance is checked again for every entry, so some entries can land while others
            // are resisted.
            if (data.canApply && !unitData.isDebuffResisted(Debuff_Type.WEAKNESS, null))
            {
                unitData.DEF.addStatus(data);
                needToUpdateIcon = true;
            }
        }
        // DEF_DOWN is shown only if at least one entry landed; avatar status icons refresh either
        // way.
        if (needToUpdateIcon)
        {
            unitView.updateIcons(Icon_Type.DEF_DOWN);
        }
        unitView.updateIconsAvatarStatus();
        yield return null;
    }
}
