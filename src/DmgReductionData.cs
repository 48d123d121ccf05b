/*
 * Holds one damage-reduction entry with an opponent element filter and an ally element filter, and
 * computes how much it reduces a given hit. clone copies the base fields and both filters into a
 * new entry on the same parent process. getValue takes one of three paths. Without a parent
 * process it returns the raw value. For a multi-unit attacking group it returns a share split
 * across the attackers. For a single attacker it returns a filtered value, which energy-field
 * entries scale by element correlation.
 */
using UnityEngine;
using EvbeDor;

/// <summary>
/// OverTimeEffectData of <c>DmgReductionGroup</c>.
/// </summary>
public class DmgReductionData : OverTimeEffectData {
    
    protected ELEMENT_TYPE m_opponentElementType;
    protected ELEMENT_TYPE m_allyElementType;
    
    public DmgReductionData(SkillProcess parent) : base(parent) {
    }

    /// <summary>
    /// Gets or sets the element type of the opponent.
    /// </summary>
    public ELEMENT_TYPE opponentElementType {
        get {return m_opponentElementType;}
        set {m_opponentElementType = value;}
    }
    /// <summary>
    /// Gets or sets the element type of the ally dodging.
    /// </summary>
    public ELEMENT_TYPE allyElementType {
        get {return m_allyElementType;}
        set {m_allyElementType = value;}
    }
    
    public override OverTimeEffectData clone {
        get {
            DmgReductionData ret = new DmgReductionData(m_parentProcess);
            ret.m_applyChance = m_applyChance;
            
            ret.m_turn = m_turn;
            ret.m_value = m_value;
            ret.m_min = m_min;
            ret.m_max = m_max;
            ret.m_isPercent = m_isPercent;
            ret.m_initTurn = m_initTurn;
            ret.m_isStack = m_isStack;
            ret.opponentElementType = m_opponentElementType;
            ret.allyElementType = m_allyElementType;
            return ret;
        }
    }
    
    public override float getValue(DamageInfo info) {
        if (m_parentProcess == null) {
            return m_value;
        }
        // When more than one attacker hits, only the opponent filter counts, with no ally,
        // energy-field or canApply check. Each matching unit adds a third of the value: 2 fire
        // units out of 3, with a value of 0.3, give 2 * 0.3 / 3 = 0.2.
        if (info.m_attackerGroup != null && (info.m_attackerGroup.unitList.Count > 1)) {
            int m = 0;
            foreach(GameObject go in info.m_attackerGroup.unitList) {
                if ((m_opponentElementType == ELEMENT_TYPE.ALL_ELEMENT) ||
                    (go.GetComponent<BattleUnitData>().elementType == m_opponentElementType)) {
                    m += 1;
                }
            }
            return (m * m_value) / (3f);
        }
        
        float value = m_value;
        if (m_parentProcess is EnergyFieldFxProcess) {
            // Energy-field entries scale their value by the correlation between the incoming
            // element and the ally element, for this hit only.
            value *= Service.Get<BattleStrategy>().calculateElementCorrelation((int)info.m_data.m_elementType, (int)m_allyElementType);
        }
        
        DamageData dData = info.m_data;
        // The single-attacker path returns 0 unless three conditions hold. Both element filters
        // must match, and ALL_ELEMENT matches anything. For an energy-field entry, the attacker
        // group must not ignore energy fields. canApply must pass.
        if ((m_opponentElementType == ELEMENT_TYPE.ALL_ELEMENT) || (dData.m_elementType == m_opponentElementType)) {
            if ((m_allyElementType == ELEMENT_TYPE.ALL_ELEMENT) || (info.m_victimGroup.elementType == m_allyElementType)) {
                if (!(m_parentProcess  is EnergyFieldFxProcess) || !info.m_attackerGroup.isEnergyFieldIgnored) {
                    if (canApply) {
                        return value;
                    }
                }
            }
        }
        return 0;
    }
}
