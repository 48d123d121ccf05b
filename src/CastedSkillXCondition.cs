/*
 * An AI condition that passes once every configured skill ID has appeared in the battle's
 * skillsCastedWithinOneTurn. Matches are struck from a working copy and the removals last across
 * calls, so IDs can be satisfied on different checks until reset restores the full list. An empty
 * or missing ID list passes on the first check.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class CastedSkillXCondition : AICondition
{
    protected List<int> m_skillIDList;

    /// <summary>
    /// A working copy of m_skillIDList that shrinks as IDs are seen. It is rebuilt only by the
    /// constructor and by reset.
    /// </summary>
    protected List<int> m_cloneList;

    public CastedSkillXCondition(UnitAIConditionData data) : base(data, false)
    {
        this.m_skillIDList = new List<int>();
        string[] skillIDs = PriritraUtility.splitParam(data.valueX);
        if (skillIDs != null && skillIDs.Length > 0)
        {
            foreach (string s in skillIDs)
            {
                // int.Parse throws on any entry that is not an integer.
                this.m_skillIDList.Add(int.Parse(s));
            }
        }
        this.m_cloneList = UnityExtensions.PriritraExtensions.Clone<int>(this.m_skillIDList);
    }

    public override bool isConditionPass(GameObject owner, int turn, int targetIndex, GameObject targetObject)
    {
        BattleControl battleControl = Service.Get<BattleService>().battleManager.GetComponent<BattleControl>();
        // Take IDs [3, 7]: a check that sees 3 cast leaves [7] and returns false, and a later
        // check that sees 7 leaves [] and returns true.
        this.m_cloneList.RemoveAll((int id) => battleControl.skillsCastedWithinOneTurn.Contains(id));
        return this.m_cloneList.Count <= 0;
    }

    public override void reset()
    {
        this.m_cloneList = UnityExtensions.PriritraExtensions.Clone<int>(this.m_skillIDList);
    }
}
