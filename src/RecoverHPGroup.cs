/*
 * Heals the owner at each end of turn. trigger adds, per entry, a random roll from min to max plus
 * a share of max HP, then floors the total. When the result is at least 1, it heals the owner,
 * plays the heal sound and queues a heal effect and number on the owner's TaskPool. It also
 * records the heal in the battle's player statistics.
 */
using System;
using UnityEngine;
using EvbeDor;

/// <summary>
/// Group of <c>RecoverHPData</c> linked to one <b>GameObject</b>.
/// </summary>
public class RecoverHPGroup : OverTimeGroup {
    
    public RecoverHPGroup() : base() {
        m_triggerPoint = Trigger_Point.END_TURN;
    }
    
    public override void trigger (Trigger_Point triggerPoint, DamageInfo damageInfo) {
        if (triggerPoint != m_triggerPoint) {
            return;
        }
        float healValue = 0f;
        
        BattleUnitData unitData = m_owner.GetComponent<BattleUnitData>();
        
        if (m_dataList != null && m_dataList.Count > 0) {
            foreach (OverTimeEffectData data in m_dataList) {
                // Each entry stacks a random roll with a share of max HP: a roll of 14 plus 0.05
                // of 1000 max HP gives 64 HP.
                healValue += UnityEngine.Random.Range(data.min, data.max);
                healValue += unitData.MaxHP.getValue(null) * data.getValue(null);
            }
            int heal = Mathf.FloorToInt(healValue);
            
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
                
                GameObject battleObj = Service.Get<BattleService>().battleManager;
                PlayerStatisticData playerStatistic = battleObj.GetComponent<PlayerStatisticData>();
                // The battle manager may lack the statistics component, so the heal is recorded
                // only when the component exists.
                if (playerStatistic != null) {
                    playerStatistic.addHealMade(m_owner, heal);
                }
            }
        }
    }
}
