/*
 * Heals the owner after it deals damage, in proportion to the damage made. trigger runs at
 * POST_DO_DAMAGE and adds up each entry's value times damageMade, then floors the sum. When the
 * result is at least 1, it applies the heal, plays the heal sound and queues a heal effect with a
 * number on the owner's TaskPool.
 */
using UnityEngine;
using EvbeDor;

/// <summary>
/// Group of <c>LeechHPData</c> linked to one <b>GameObject</b>.
/// </summary>
public class LeechHPGroup : OverTimeGroup {
    
    public LeechHPGroup() : base() {
        m_triggerPoint = Trigger_Point.POST_DO_DAMAGE;
    }
    
    public override void trigger (Trigger_Point triggerPoint, DamageInfo damageInfo) {
        if (triggerPoint != m_triggerPoint) {
            return;
        }
        if (m_dataList != null && m_dataList.Count > 0) {
            float healValue = 0;
            foreach (OverTimeEffectData data in m_dataList) {
                // Entries stack by summing: values 0.1 and 0.05 with 200 damage made give 30 HP.
                healValue += data.getValue(null) * damageInfo.m_damageMade;
            }
            int heal = Mathf.FloorToInt(healValue);
            
            // A fractional total below 1 heals nothing and shows no number.
            if (heal > 0) {
                
                m_owner.GetComponent<BattleUnitControl>().updateUnitHpWithHeal(heal);
                
                Task jumpingNumber = new JumpingNumberTask(m_owner, JumpingNumType.RECOVER_HP, heal);
                
                ParallelTasks pTasks = new ParallelTasks(Service.Get<BattleService>());
                GameObject fxPrefab = Service.Get<EffectAssetService>().healEffectPrefab;
                Task effect = new EffectTask(m_owner, fxPrefab, m_owner.transform.position, false);
                pTasks.addTask(effect);
                pTasks.addTask(jumpingNumber);
                Service.Get<PriritraSoundService>().playBattleSound("healing_effect");
                pTasks.Start();
                
                m_owner.GetComponent<TaskPool>().addTask(pTasks);
            }
        }
    }
}
