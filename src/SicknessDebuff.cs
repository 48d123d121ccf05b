/*
 * Lowers a unit's recovery. Every applicable entry the living target does not resist adds a status
 * to its REC stat, and the recovery-down icon is shown if any entry was added.
 */
using System.Collections;

public class SicknessDebuff : Debuff
{
    public SicknessDebuff()
    {
    }

    public override IEnumerator applyFlow(UnityEngine.GameObject target)
    {
        if ((target != null) && (target.GetComponent<BattleUnitData>().isKOed == false))
        {
            BattleUnitData unitData = target.GetComponent<BattleUnitData>();
            BattleUnitView unitView = target.GetComponent<BattleUnitView>();
            bool needToUpdateIcon = false;
            foreach (OverTimeEffectData data in this.m_debuffList)
            {
                if (data.canApply && (unitData.isDebuffResisted(Debuff_Type.SICKNESS, null) == false))
                {
                    unitData.REC.addStatus(data);
                    needToUpdateIcon = true;
                }
            }
            if (needToUpdateIcon)
            {
                unitView.updateIcons(Icon_Type.REC_DOWN);
            }
            // Refreshes the avatar status icons even if every entry was resisted or unusable, as
            // long as the target is valid.
            unitView.updateIconsAvatarStatus();
            yield return null;
        }
    }
}//End of class SicknessDebuff
