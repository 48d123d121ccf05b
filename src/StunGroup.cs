/*
 * Holds stun entries that never fire on a trigger point and restore the unit once the stun ends.
 * Each removal override skips an empty group, lets the base class remove entries and calls
 * clearUpEffect.
 */
using UnityEngine;
using UnityExtensions;

/// <summary>
/// Group of <c>StunData</c> linked to one <b>GameObject</b>.
/// </summary>
public class StunGroup : OverTimeGroup {
    
    public static GalnovoAction onStunRemoved;
    
    public StunGroup() : base() {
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
    
    /// <summary>
    /// Acts only when no stun is left, so the stun visual stays while any entry remains.
    /// </summary>
    protected void clearUpEffect() {
        if (!isEmpty) {
            return;
        }
        BattleUnitData unitData = m_owner.GetComponent<BattleUnitData>();
        m_owner.GetComponent<LoopStatusEffectPool>().removeLoopingSkillEffect("FXw_StunFx");
        m_owner.GetComponent<AnimationPlayer>().clearEffect();
        // After the stun loop and animation effect are cleared, only a unit that is not KOed goes
        // back to the looping idle animation.
        if (unitData.isKOed == false) {
            m_owner.GetComponent<AnimationPlayer>().play(UnitAnimName.IDLE, true);
        }
        
        // Only ally units raise onStunRemoved.
        if (unitData.unitSide == GroupSide.ALLY) {
            onStunRemoved.InvokeEvent(unitData);
        }
    }
}
