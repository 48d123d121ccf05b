/*
 * Restores the owner's MP at each end of turn. trigger adds, per entry, a random roll from min to
 * max plus a share of max MP, then floors the total. When the result is at least 1, it restores
 * that MP with a heal effect and number queued on the owner's TaskPool. Unlike the HP version, it
 * plays no sound and records no statistic.
 */
using System;
using UnityEngine;
using EvbeDor;

/// <summary>
/// Group of <c>RecoverMPData</c> linked to one <b>GameObject</b>.
/// </summary>
public class RecoverMPGroup : OverTimeGroup {
        
    public RecoverMPGroup() : base() {
        m_triggerPoint = Trigger_Point.END_TURN;
    }
    
    public override void trigger (Trigger_Point triggerPoint, DamageInfo damageInfo) {
        if (triggerPoint != m_triggerPoint) {
            return;
        }
        float mpValue = 0f;
        
        BattleUnitData unitData = m_owner.GetComponent<BattleUnitData>();
        
        if (m_dataList != null && m_dataList.Count > 0) {
            foreach (OverTimeEffectData data in m_dataList) {
                // A roll of 3 plus 0.1 of 85 max MP gives floor(11.5) = 11 MP.
                mpValue += UnityEngine.Random.Range(data.min, data.max);
                mpValue += unitData.MaxMP.getValue(null) * data.getValue(null);
            }
            int mp = Mathf.FloorToInt(mpValue);
            
            if (mp > 0) {
                m_owner.GetComponent<BattleUnitControl>().updateUnitMp(mp);
                
                Task jumpingNumber = new JumpingNumberTask(m_owner, JumpingNumType.RECOVER_MP, mp);
                
                ParallelTasks pTasks = new ParallelTasks(Service.Get<BattleService>());
                GameObject fxPrefab = Service.Get<EffectAssetService>().healEffectPrefab;
                Task effect = new EffectTask(m_owner, fxPrefab, m_owner.transform.position, false);
                pTasks.addTask(effect);
                pTasks.addTask(jumpingNumber);
                pTasks.Start();
                m_owner.GetComponent<TaskPool>().addTask(pTasks);
            }
        }
    }
}
