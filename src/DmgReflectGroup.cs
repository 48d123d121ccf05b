/*
 * Sends part of the damage the owner just took back to every unit of the attacking group. trigger
 * runs at POST_DAMAGE_SUFFERED, sums each attacker's reflection from the entries and applies it as
 * non-fatal damage, with a reflect effect and number queued on the owner's TaskPool. The removal
 * overrides call cleanUpEffect even on an empty group; it removes the reflect loop effect only
 * when no entry is left.
 */
using UnityEngine;
using EvbeDor;

/// <summary>
/// Group of damage reflection <c>OverTimeEffectData</c> linked to one <b>GameObject</b>.
/// </summary>
public class DmgReflectGroup : OverTimeGroup {
    
    public DmgReflectGroup() : base() {
        m_triggerPoint = Trigger_Point.POST_DAMAGE_SUFFERED;
    }
    
    public override void trigger (Trigger_Point triggerPoint, DamageInfo damageInfo) {
        if (triggerPoint != m_triggerPoint) {
            return;
        }
        if (m_dataList != null && m_dataList.Count > 0) {
            // Each attacker gets its own total. Percent entries scale damageSuffered and flat
            // entries add their value: 0.2 of 150 suffered plus a flat 10 gives 40. Energy-field
            // entries are skipped for attackers that ignore energy fields.
            foreach (GameObject go in damageInfo.m_attackerGroup.unitList) {
                float damageReflected = 0;
                BattleUnitData attackerData = go.GetComponent<BattleUnitData>();
                foreach(OverTimeEffectData data in m_dataList) {
                    if (!(data.parentProc is EnergyFieldFxProcess) || !attackerData.isEnergyFieldIgnored) {
                        if (data.canApply) {
                            if (data.isPercent) {
                                damageReflected += data.getValue(null) * damageInfo.m_damageSuffered;
                            } else {
                                damageReflected += data.getValue(null);
                            }
                        }
                    }
                }
                int dmgRefl = Mathf.FloorToInt(damageReflected);
            
                // The total is floored, and anything below 1 is dropped, so zero reflection plays
                // no effect.
                if (dmgRefl > 0) {
                    
                    go.GetComponent<BattleUnitControl>().updateUnitHPWithNonFatalDamage(dmgRefl);
                    
                    GameObject fxPrefab = Service.Get<EffectAssetService>().getReflectEffect(go.GetComponent<BattleUnitData>().elementType);
                    Task effect = new EffectTask(go, fxPrefab, go.transform.position, false);
                    Task jumpingNumber = new JumpingNumberTask(go, JumpingNumType.REFLECT, dmgRefl);
                    ParallelTasks pTasks = new ParallelTasks(Service.Get<BattleService>());
                    
                    pTasks.addTask(effect);
                    pTasks.addTask(jumpingNumber);
                    pTasks.Start();
                    
                    m_owner.GetComponent<TaskPool>().addTask(pTasks);
                }
            }
        }
    }
    
    public override void removeAll() {
        base.removeAll();
        cleanUpEffect();
    }
    
    public override void removeAllTurnBaseStatus() {
        base.removeAllTurnBaseStatus();
        cleanUpEffect();
    }
    
    public override void updateTurn() {
        base.updateTurn();
        cleanUpEffect();
    }
    
    protected void cleanUpEffect() {
        if (!isEmpty) {
            return;
        }
        m_owner.GetComponent<LoopStatusEffectPool>().removeLoopingSkillEffect("FXw_ReflectFx");
    }
}
