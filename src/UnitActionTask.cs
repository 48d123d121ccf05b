/*
 * Base for one unit's action: a LinkListTask driven by the unit's BattleUnitControl that keeps the
 * battle manager and the acting unit for subclasses.
 */
using EvbeDor;
using UnityEngine;

public class UnitActionTask : LinkListTask
{
    protected GameObject m_managerObject;
    protected GameObject m_unitObject;
    protected bool m_getFirst;

    public UnitActionTask(GameObject battleManager, GameObject actionUnit):base(actionUnit.GetComponent<BattleUnitControl>())
    {
        this.m_managerObject = battleManager;
        this.m_unitObject = actionUnit;
        m_getFirst = false;
    }

    public bool getFirst
    {
        get
        {
            return m_getFirst;
        }
    }
}
