/*
 * Holds one shield entry, adding remaining hit points, a defence value and an element code to the
 * base over-time fields. ShieldGroup drops an entry once its hp reaches 0 or below, and the entry
 * always reports itself as a buff.
 */
using UnityEngine;

/// <summary>
/// OverTimeEffectData of <c>ShieldGroup</c>.
/// </summary>
public class ShieldEffectData : OverTimeEffectData {
    
    protected float m_hp;
    protected float m_def;
    
    /// <summary>
    /// Used for ignoreAbsortionEffect and absortionPercentage.
    /// </summary>
    protected int m_elementType;
    
    public ShieldEffectData (SkillProcess parent) : base(parent) {
    }

    public float hp {
        get {return m_hp;}
        set {m_hp = value;}
    }

    public float def {
        get {return m_def;}
        set {m_def = value;}
    }

    public int elementType {
        get {return m_elementType;}
        set {m_elementType = value;}
    }

    /// <summary>
    /// The copy keeps the same parent process and carries the shield fields along with the base
    /// fields, so a cloned shield starts with the source's remaining hp.
    /// </summary>
    public override OverTimeEffectData clone {
        get {
            ShieldEffectData ret = new ShieldEffectData(m_parentProcess);
            ret.m_hp = m_hp;
            ret.m_def = m_def;
            ret.m_elementType = m_elementType;
            
            ret.m_applyChance = m_applyChance;
            
            ret.m_turn = m_turn;
            ret.m_value = m_value;
            ret.m_min = m_min;
            ret.m_max = m_max;
            ret.m_isPercent = m_isPercent;
            ret.m_initTurn = m_initTurn;
            ret.m_isStack = m_isStack;
            return ret;
        }
    }

    public override bool isBuff {
        get {return true;}
    }
}
