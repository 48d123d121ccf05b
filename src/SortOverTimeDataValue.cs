using System.Collections.Generic;

/// <summary>
/// Orders <c>OverTimeEffectData</c> by ascending value.
/// </summary>
internal class SortOverTimeDataValue : IComparer<OverTimeEffectData> {
    
    public SortOverTimeDataValue() {
    }
    
    public int Compare(OverTimeEffectData lhs, OverTimeEffectData rhs) {
        // Equal values return -1 rather than 0.
        if (lhs.getValue(null) > rhs.getValue(null)) {
            return 1;
        }
        return -1;
    }
}
