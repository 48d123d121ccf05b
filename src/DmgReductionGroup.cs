using UnityEngine;

/// <summary>
/// Group of <c>DmgReductionData</c> linked to one <b>GameObject</b>.
/// </summary>
public class DmgReductionGroup : OverTimeGroup {
    
    public DmgReductionGroup() : base() {
        m_triggerPoint = Trigger_Point.NONE;
    }
    
    /// <summary>
    /// Gets the percentage damage reduction value for given parameters.
    /// </summary>
    /// <param name="info">information about the damage being done.</param>
    /// <returns>percentage damage reduction value.</returns>
    public float getReduction(DamageInfo info) {
        // Owner of this status
        BattleUnitData unitData = m_owner.GetComponent<BattleUnitData>();
        
        float reduction = 0;
        if (m_dataList != null) {
            foreach (DmgReductionData dData in m_dataList) {
                // Energy-field entries are skipped when the attacking group ignores energy fields.
                if (!(dData.parentProc is EnergyFieldFxProcess) || !info.m_attackerGroup.isEnergyFieldIgnored) {
                    reduction += dData.getValue(info);
                }
            }
        }
        
        
        return reduction;
    }
}
