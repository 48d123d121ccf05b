/*
 * Deals burn damage to the owning unit once per end of turn and removes the burn visual when the
 * last burn goes away. trigger acts only at END_TURN. It applies one entry's damage as a share of
 * max HP and queues a fire effect with a damage number on the owner's TaskPool. The three removal
 * overrides skip an empty group, let the base class drop entries, then call clearUpEffect, which
 * removes the looping effect and notifies onBurnRemoved for ally units once nothing is left.
 */
using System;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

/// <summary>
/// Group of <c>BurnData</c> linked to one <b>GameObject</b>.
/// </summary>
public class BurnGroup : OverTimeGroup {
    
    /// <summary>
    /// Raised with the unit's BattleUnitData when an ally's last burn is cleared; enemy units never
    /// raise it.
    /// </summary>
    public static GalnovoAction onBurnRemoved;
    
    public BurnGroup() : base() {
        m_triggerPoint = Trigger_Point.END_TURN;
    }
    
    public override void trigger (Trigger_Point triggerPoint, DamageInfo damageInfo) {
        if (triggerPoint != m_triggerPoint) {
            return;
        }
        if (m_dataList != null && m_dataList.Count > 0) {
            
            // Sort by value
            m_dataList.Sort(new SortOverTimeDataValue());
            
            // Do one burn
            int damage = Mathf.FloorToInt((-m_dataList[0].effectValue) / 100f * m_owner.GetComponent<BattleUnitData>().maxHp);
            // Only the first entry after the ascending value sort deals damage, so stacked burns
            // do not add up. Its effectValue is negated and read as a percent of max HP: an
            // effectValue of -10 on a 500 max HP unit gives floor(10 / 100 * 500) = 50.
            m_owner.GetComponent<BattleUnitControl>().updateUnitHPWithNonFatalDamage(PriritraUtility.priritraFloor(damage));
            
            Task jumpingNumber = new JumpingNumberTask(m_owner, JumpingNumType.DAMAGE, Mathf.FloorToInt(damage));
            
            GameObject fxPrefab = Service.Get<EffectAssetService>().getReflectEffect(ELEMENT_TYPE.FIRE);
            Task effect = new EffectTask(m_owner, fxPrefab, m_owner.transform.position, false);
            
            // The fire effect and the number play side by side; the started group is handed to the
            // owner's TaskPool.
            ParallelTasks pTasks = new ParallelTasks(Service.Get<BattleService>());
            pTasks.addTask(effect);
            pTasks.addTask(jumpingNumber);
            pTasks.Start();
            m_owner.GetComponent<TaskPool>().addTask(pTasks);
        }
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
    /// Runs after every removal path that had a burn to remove, and acts only once the group is
    /// empty, so the looping visual stays while any burn remains.
    /// </summary>
    protected void clearUpEffect() {
        if (!isEmpty) {
            return;
        }
        m_owner.GetComponent<LoopStatusEffectPool>().removeLoopingSkillEffect("FXw_BurnFx");
        
        BattleUnitData unitData = m_owner.GetComponent<BattleUnitData>();
        if (unitData.unitSide == GroupSide.ALLY) {
            onBurnRemoved.InvokeEvent(unitData);
        }
    }
}
