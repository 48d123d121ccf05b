/*
 * Drains MP from every unit the owner hit and gives a share of it back to the owner. trigger runs
 * at POST_DO_DAMAGE and, for each victim, sums every entry's drain and gain. It burns the floored
 * drain from the victim. When the floored gain is at least 1, it restores that gain to the owner,
 * with a heal effect and number on the owner's TaskPool.
 */
using UnityEngine;
using EvbeDor;

/// <summary>
/// Group of <c>LeechMPData</c> linked to one <b>GameObject</b>.
/// </summary>
public class LeechMPGroup : OverTimeGroup {
    
    public LeechMPGroup() : base() {
        m_triggerPoint = Trigger_Point.POST_DO_DAMAGE;
    }
    
    public override void trigger (Trigger_Point triggerPoint, DamageInfo damageInfo) {
        if (triggerPoint != m_triggerPoint) {
            return;
        }
        if (m_dataList != null && m_dataList.Count > 0) {
            foreach(GameObject go in damageInfo.m_victimGroup.unitList) {
                float mpBurn = 0;
                float mpGain = 0;
                BattleUnitData unitData = go.GetComponent<BattleUnitData>();
                foreach (OverTimeEffectData data in m_dataList) {
                    LeechMPData dData = data as LeechMPData;
                    // Each entry drains a percent of the victim's max MP plus a flat amount, and
                    // gains a percent of that drain. With max MP 100, 0.1 and 5 drain 15, and a
                    // 0.5 gain percent returns floor(7.5) = 7.
                    float burnVal = (unitData.maxMP * dData.mpBurnPercent) + dData.mpBurn;
                    mpBurn += burnVal;
                    mpGain += burnVal * dData.mpGainPercent;
                }
                int burn = Mathf.FloorToInt(mpBurn);
                int gain = Mathf.FloorToInt(mpGain);
                
                // No gain is given for a victim whose floored drain is below 1, even if gain
                // percents are set.
                if (burn > 0) {
                    go.GetComponent<BattleUnitControl>().updateUnitMPWithMPBurn(burn);

                    if (gain > 0) {
                        m_owner.GetComponent<BattleUnitControl>().updateUnitMp(gain);
                        Task jumpingNumber = new JumpingNumberTask(m_owner, JumpingNumType.RECOVER_MP, gain);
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
    }
}
