using System;
using UnityEngine;
using System.Linq;
using EvbeDor;

/// <summary>
/// Group of <c>ShieldData</c> linked to one <b>GameObject</b>.
/// </summary>
public class ShieldGroup : OverTimeGroup {
    
    public ShieldGroup() : base() {
        // Shields act before damage lands, so they can lower the damage suffered.
        m_triggerPoint = Trigger_Point.PRE_DAMAGE_SUFFERED;
    }
    
    /// <summary>
    /// Lets every shield absorb part of the incoming damage and removes the broken ones.
    /// </summary>
    /// <param name="triggerPoint">point of the battle being processed.</param>
    /// <param name="damageInfo">information about the damage being suffered.</param>
    public override void trigger (Trigger_Point triggerPoint, DamageInfo damageInfo) {
        if (m_triggerPoint != triggerPoint) {
            return;
        }
        if (m_dataList == null || m_dataList.Count <= 0) {
            return;
        }
        // Apply the shield
        foreach (OverTimeEffectData data in m_dataList) {
            ShieldEffectData sData = data as ShieldEffectData;
            Service.Get<BattleStrategy>().calculateShieldDamage(damageInfo, sData);
        }
        
        // Broken shields are removed right after absorbing, so a later hit never reaches them.
        removeBrokenShield();
        
        // Shield activated animation
        Task jumpingText = new JumpingTextTask(m_owner, JumpingTextType.ABSORB);
        jumpingText.Start();
        m_owner.GetComponent<TaskPool>().addTask(jumpingText);
    }
    
    public override void removeAll() {
        base.removeAll();
        tryRemoveEffect();
    }
    
    public override void removeAllTurnBaseStatus() {
        base.removeAllTurnBaseStatus();
        tryRemoveEffect();
    }
    
    protected void removeBrokenShield () {
        // Every entry must be a ShieldEffectData.
        m_dataList.RemoveAll( data => (data as ShieldEffectData).hp <= 0);
        tryRemoveEffect();
    }
    
    protected void tryRemoveEffect () {
        // The looping visual stays while any shield remains.
        if (m_dataList.Count <= 0) {
            m_owner.GetComponent<LoopStatusEffectPool>().removeLoopingSkillEffect("FXw_Generic_ShieldFx");
        }
    }
    
    /// <summary>
    /// Removes the oldest shield, or does nothing if the list is empty, and then updates the
    /// visual.
    /// </summary>
    public void removeAShield() {
        if (m_dataList != null && m_dataList.Count > 0) {
            m_dataList.RemoveAt(0);
        }
        tryRemoveEffect();
    }
}
