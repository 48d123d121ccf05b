/*
 * Deals poison damage to the owning unit once per end of turn and restores its look when the last
 * poison goes away. trigger acts only at END_TURN. It applies one entry's damage as a share of max
 * HP and queues a poison effect with a damage number on the owner's TaskPool. The removal
 * overrides skip an empty group, let the base class drop entries, then call clearUpEffect. Once
 * nothing is left, it resets the poison tint, removes the looping effect and notifies
 * onPoisonRemoved for ally units.
 */
using System;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

/// <summary>
/// Group of <c>PoisonData</c> linked to one <b>GameObject</b>.
/// </summary>
public class PoisonGroup : OverTimeGroup {
    
    /// <summary>
    /// Raised with the unit's BattleUnitData when an ally's last poison is cleared; enemy units
    /// never raise it.
    /// </summary>
    public static GalnovoAction onPoisonRemoved;
    
    public PoisonGroup() : base() {
        m_triggerPoint = Trigger_Point.END_TURN;
    }
    
    public override void trigger (Trigger_Point triggerPoint, DamageInfo damageInfo) {
        if (triggerPoint != m_triggerPoint) {
            return;
        }
        if (m_dataList != null && m_dataList.Count > 0) {
            // Sort list
            m_dataList.Sort(new SortOverTimeDataValue());
            
            // Do the damage
            int damage = Mathf.FloorToInt((-m_dataList[0].effectValue) / 100f * m_owner.GetComponent<BattleUnitData>().maxHp);
            // Only the first entry after the ascending value sort deals damage, read as a negated
            // percent of max HP: an effectValue of -5 on 800 max HP gives floor(5 / 100 * 800) =
            // 40.
            m_owner.GetComponent<BattleUnitControl>().updateUnitHPWithNonFatalDamage(PriritraUtility.priritraFloor(damage));
            
            Task jumpingNumber = new JumpingNumberTask(m_owner, JumpingNumType.DAMAGE, Mathf.FloorToInt(damage));
            
            GameObject fxPrefab = Service.Get<EffectAssetService>().poisonEffectPrefab;
            Task effect = new EffectTask(m_owner, fxPrefab, m_owner.transform.position, false);
            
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
    
    protected void clearUpEffect() {
        if (!isEmpty) {
            return;
        }
        // Runs only once the group is empty, so the tint and loop stay while any poison remains.
        m_owner.GetComponent<AnimationPlayer>().updateUnitPoisonColor(false);
        m_owner.GetComponent<LoopStatusEffectPool>().removeLoopingSkillEffect("FX_Poison_BattleFx");
        
        BattleUnitData unitData = m_owner.GetComponent<BattleUnitData>();
        if (unitData.unitSide == GroupSide.ALLY) {
            onPoisonRemoved.InvokeEvent(unitData);
        }
    }
}
