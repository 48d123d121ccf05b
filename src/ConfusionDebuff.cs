using System;
using System.Collections;
using UnityExtensions;

public class ConfusionDebuff : Debuff
{
    /// <summary>
    /// Raised only for player-side units that actually gained confusion.
    /// </summary>
    public static GalnovoAction onConfused;
    public ConfusionDebuff()
    {
    }

    /// <summary>
    /// Does nothing; confusion is applied only through the task built by generateApplyTask.
    /// </summary>
    public override IEnumerator applyFlow(UnityEngine.GameObject target)
    {
        yield return null;
    }

    ///Allows the Confusion task to wait for the UnitSpineAnimation (KOed, Action, etc.)
    ///Attention: we need to apply the effect first, then play the animation.
    public override EvbeDor.Task generateApplyTask(UnityEngine.GameObject target)
    {
        LinkListTask task = new LinkListTask(EvbeDor.Service.Get<BattleService>());
        // The task is passed in so the flow can queue the head effect once confusion is applied.
        task.addTask(applyFlow(target, task));
        return task;
    }

    ///Need to overload to allow ConfusionDebuff to generate a collider image whenever a Confusion debuff is applied successfully.
    protected IEnumerator applyFlow(UnityEngine.GameObject target, LinkListTask parent)
    {
        if ((target != null) && (target.GetComponent<BattleUnitData>().isKOed == false))
        {
            BattleUnitData unitData = target.GetComponent<BattleUnitData>();

            bool needToUpdateIcon = false;
            // Each entry is checked for resistance on its own; any one that lands counts as a
            // success.
            foreach (OverTimeEffectData data in this.m_debuffList)
            {
                if (data.canApply && unitData.isDebuffResisted(Debuff_Type.CONFUSION, null) == false)
                {
                    unitData.addStatusOverTime<ConfusionGroup>(data);
                    needToUpdateIcon = true;
                }
            }

            if (needToUpdateIcon == true)
            {
                ParallelTasks multiTask = new ParallelTasks(EvbeDor.Service.Get<BattleService>());

                // Confusion shows its looping effect at the head, unlike burn at the waist.
                multiTask.addTask(target.GetComponent<LoopStatusEffectPool>().addFlow(target, "FXw_ConfusionFx", Unit_Relate_Pos_Type.HEAD));

                if (target.GetComponent<BattleUnitData>().unitSide == Unit_Side.PLAYER)
                {
                    onConfused.InvokeEvent(target.GetComponent<BattleUnitData>());
                }

                // Nothing is queued when every entry was resisted or could not apply, so no effect
                // or event happens.
                parent.addTask(multiTask);
            }
            yield return null;
        }
    }
}//End of class ConfusionDebuff
