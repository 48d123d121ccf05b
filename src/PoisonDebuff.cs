/*
 * Applies poison over-time statuses and their visuals to a battle unit. generateApplyTask wraps
 * the two-argument applyFlow in a LinkListTask. When at least one entry lands on a living target,
 * that flow adds a ParallelTasks to the same task, pairing the looping poison effect with the
 * poisoned colour change. It raises onPoisoned for player units.
 */
using System.Collections;
using UnityExtensions;

public class PoisonDebuff : Debuff
{
    public static GalnovoAction onPoisoned;

    public PoisonDebuff()
    {
    }

    /// <summary>
    /// Adds the poison statuses with no null or KO check and no visual or icon step;
    /// generateApplyTask calls the two-argument overload instead.
    /// </summary>
    public override IEnumerator applyFlow(UnityEngine.GameObject target)
    {
        BattleUnitData unitData = target.GetComponent<BattleUnitData>();
        foreach (OverTimeEffectData data in this.m_debuffList)
        {
            // Each entry is checked for canApply and for resistance separately, so any subset of
            // the list may land.
            if (data.canApply && (unitData.isDebuffResisted(Debuff_Type.POISON, null) == false))
            {
                unitData.addStatusOverTime<PoisonGroup>(data);
            }
        }
        yield return null;
    }

    //Functions like comfusion
    public override EvbeDor.Task generateApplyTask(UnityEngine.GameObject target)
    {
        LinkListTask task = new LinkListTask(EvbeDor.Service.Get<BattleService>());
        task.addTask(applyFlow(target, task));
        return task;
    }

    //毒に罹患した時点で表示する処理
    protected IEnumerator changePoisonColorFlow(UnityEngine.GameObject target)
    {
        // Switches the unit's tint to the poisoned colour; it runs alongside the looping effect
        // within the same ParallelTasks.
        target.GetComponent<AnimationPlayer>().updateUnitPoisonColor(true);
        yield return null;
    }

    //Need to overload to allow PoisonDebuff to generate collider effects whenever a Poison debuff is applied successfully.
    protected IEnumerator applyFlow(UnityEngine.GameObject target, LinkListTask parent)
    {
        if ((target != null) && (target.GetComponent<BattleUnitData>().isKOed == false))
        {
            BattleUnitData unitData = target.GetComponent<BattleUnitData>();

            bool needToUpdateIcon = false;
            // The flag becomes true if any entry lands; it alone decides whether the visual tasks
            // and the event happen.
            foreach (OverTimeEffectData data in this.m_debuffList)
            {
                if (data.canApply && unitData.isDebuffResisted(Debuff_Type.POISON, null) == false)
                {
                    unitData.addStatusOverTime<PoisonGroup>(data);
                    needToUpdateIcon = true;
                }
            }
            if (needToUpdateIcon == true)
            {
                ParallelTasks multiTask = new ParallelTasks(EvbeDor.Service.Get<BattleService>());

                multiTask.addTask(target.GetComponent<LoopStatusEffectPool>().addFlow(target, "FX_Poison_BattleFx", Unit_Relate_Pos_Type.WAIST));

                //Zone we need to handle the display process
                multiTask.addTask(changePoisonColorFlow(target));

                // Only player-side targets raise the static event, which is shared by all
                // PoisonDebuff instances.
                if (target.GetComponent<BattleUnitData>().unitSide == Unit_Side.PLAYER)
                {
                    onPoisoned.InvokeEvent(target.GetComponent<BattleUnitData>());
                }

                // Attached to the parent task, so the effect and colour change run as part of what
                // generateApplyTask returned.
                parent.addTask(multiTask);
            }
            yield return null;
        }
    }//End of method applyFlow

}//End of class PoisonDebuff
