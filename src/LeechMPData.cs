using UnityEngine;

/// <summary>
/// OverTimeEffectData of <c>LeechMPGroup</c>.
/// </summary>
public class LeechMPData : OverTimeEffectData {
    
    /// <summary>
    /// Flat MP removed from each victim.
    /// </summary>
    protected float m_mpBurn;
    /// <summary>
    /// Fraction of the victim's max MP removed.
    /// </summary>
    protected float m_mpBurnPercent;
    /// <summary>
    /// Fraction of the burned MP given to the leecher.
    /// </summary>
    protected float m_mpGainPercent;
    
    public LeechMPData (SkillProcess parent) : base(parent) {
    }

    /// <summary>
    /// Gets or sets the Mp Burn.
    /// </summary>
    public float mpBurn {
        get {return m_mpBurn;}
        set {m_mpBurn = value;}
    }
    
    /// <summary>
    /// Gets or sets the Mp Burn in percent.
    /// </summary>
    public float mpBurnPercent {
        get {return m_mpBurnPercent;}
        set {m_mpBurnPercent = value;}
    }
    
    /// <summary>
    /// Gets or sets the Mp Gain in percent.
    /// </summary>
    public float mpGainPercent {
        get {return m_mpGainPercent;}
        set {m_mpGainPercent = value;}
    }
    
    /// <summary>
    /// Counted as a buff on the owner, even though it drains others.
    /// </summary>
    public override bool isBuff {
        get {return true;}
    }
    
    /// <summary>
    /// Copies every field so that stacked copies do not share state with the template.
    /// </summary>
    public override OverTimeEffectData clone {
        get {
            LeechMPData ret = new LeechMPData(m_parentProcess);
            ret.m_mpBurn = m_mpBurn;
            ret.m_mpBurnPercent = m_mpBurnPercent;
            ret.m_mpGainPercent = m_mpGainPercent;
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
}
