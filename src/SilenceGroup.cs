/*
 * Holds silence entries that never fire on a trigger point and only report their end. Each removal
 * override skips an empty group, lets the base class remove entries, then calls clearUpEffect.
 * Once nothing is left, clearUpEffect raises onSilenceRemoved for an ally unit; unlike the burn,
 * poison, confusion and stun groups, it removes no looping effect.
 */
using UnityExtensions;

/// <summary>
/// Group of <c>SilenceData</c> linked to one <b>GameObject</b>.
/// </summary>
public class SilenceGroup : OverTimeGroup {
    
    public static GalnovoAction onSilenceRemoved;
    
    public SilenceGroup() : base() {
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
        if (unitData.unitSide == GroupSide.ALLY) {
            onSilenceRemoved.InvokeEvent(unitData);
        }
    }
}
