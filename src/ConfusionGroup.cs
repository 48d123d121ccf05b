/*
 * Holds confusion entries that never fire on a trigger point; the group's work is cleanup. Each
 * removal override ignores an empty group, lets the base class remove entries, then clearUpEffect
 * drops the confusion loop effect and raises onConfuseRemoved for ally units once no entry
 * remains.
 */
using UnityEngine;
using UnityExtensions;

/// <summary>
/// Group of <c>ConfuseData</c> linked to one <b>GameObject</b>.
/// </summary>
public class ConfusionGroup : OverTimeGroup {
    
    /// <summary>
    /// Raised only for ally units, once their last confusion entry is gone.
    /// </summary>
    public static GalnovoAction onConfuseRemoved;
    
    public ConfusionGroup () : base() {
        m_triggerPoint = Trigger_Point.NONE;
    }
    
    public override void removeAll() {
        if (isEmpty) return;
        base.removeAll();
        clearUpEffect();
    }
    
    public override void removeAllTurnBaseStatus() {
        if (isEmpty) return;
        base.removeAllTurnBaseStatus();
        clearUpEffect();
    }
    
    public override void updateTurn() {
        if (isEmpty) return;
        base.updateTurn();
        clearUpEffect();
    }
    
    protected void clearUpEffect() {
        if (!isEmpty) {
            return;
        }
        BattleUnitData unitData = m_owner.GetComponent<BattleUnitData>();
        
        m_owner.GetComponent<LoopStatusEffectPool>().removeLoopingSkillEffect("FXw_ConfusionFx");
        if (unitData.unitSide == GroupSide.ALLY) {
            onConfuseRemoved.InvokeEvent(unitData);
        }
    }
}
