using System.Collections.Generic;

/// <summary>
/// Orders <c>OverTimeEffectData</c> by ascending value.
/// </summary>
internal class SortOverTimeDataValue : IComparer<OverTimeEffectData> {
    
    public SortOverTimeDataValue() {
    }
    
    public int Compare(OverTimeEffectData lhs, OverTimeEffectData rhs) {
        // Equal values return 0.
        if (lhs.getValue(null) > rhs.getValue(null)) {
            return 1;
        }
        return lhs.getValue(null) < rhs.getValue(null) ? -1 : 0;
    }
}
