/// <summary>
/// Group of <c>IgnoreDefData</c> linked to one <b>GameObject</b>.
/// </summary>
public class IgnoreDefGroup : OverTimeGroup {
    
    public IgnoreDefGroup() : base() {
        m_triggerPoint = Trigger_Point.NONE;
    }
    
    /// <summary>
    /// True if any entry passes its apply roll. damageInfo is not used.
    /// </summary>
    public override bool isTriggered (DamageInfo damageInfo) {
        // m_dataList is iterated without a null check.
        foreach (OverTimeEffectData data in m_dataList) {
            if (data.canApply) {
                return true;
            }
        }
        return false;
    }
    
}
