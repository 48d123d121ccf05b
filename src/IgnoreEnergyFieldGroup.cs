/// <summary>
/// Group of <c>IgnoreEnergyFieldData</c> linked to one <b>GameObject</b>.
/// </summary>
public class IgnoreEnergyFieldGroup : OverTimeGroup {
    
    public IgnoreEnergyFieldGroup() : base() {
        m_triggerPoint = Trigger_Point.NONE;
    }
    
    /// <summary>
    /// Returns true as soon as any entry passes canApply, so one active entry is enough. damageInfo
    /// is not read, and an empty list gives false.
    /// </summary>
    public override bool isTriggered (DamageInfo damageInfo) {
        foreach (OverTimeEffectData data in m_dataList) {
            if (data.canApply) {
                return true;
            }
        }
        return false;
    }
}
