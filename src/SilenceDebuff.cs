using System;
using System.Collections;
using UnityExtensions;

public class SilenceDebuff : Debuff
{
    /// <summary>
    /// Raised only for player-side units that actually gained silence.
    /// </summary>
    public static GalnovoAction onSilenced;
    public SilenceDebuff()
    {
    }

    /// <summary>
    /// Empty; the status is applied through the task flow.
    /// </summary>
    public override IEnumerator applyFlow(UnityEngine.GameObject target)
    {
        yield return null;
    }

    ///Allows the Silence task to wait for the UnitSpineAnimation (KOed, Action, etc.)
    ///Attention: we need to apply the effect first, then play the animation.
    public override EvbeDor.Task generateApplyTask(UnityEngine.GameObject target)
    {
        LinkListTask task = new LinkListTask(EvbeDor.Service.Get<BattleService>());
        // The task is passed in so the flow can queue the head effect once silence is applied.
        task.addTask(applyFlow(target, task));
        return task;
    }

    ///Need to overload to allow SilenceDebuff to generate a collider image whenever a Silence debuff is applied successfully.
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
                if (data.canApply && unitData.isDebuffResisted(Debuff_Type.SILENCE, null) == false)
                {
                    unitData.addStatusOverTime<SilenceGroup>(data);
                    needToUpdateIcon = true;
                }
            }
            if (needToUpdateIcon == true)
            {
                ParallelTasks multiTask = new ParallelTasks(EvbeDor.Service.Get<BattleService>());
                // Silence status is added before this effect is queued, so the effect follows the
                // applied state.
                multiTask.addTask(target.GetComponent<LoopStatusEffectPool>().addFlow(target, "FXw_SilenceFx", Unit_Relate_Pos_Type.HEAD));
                // Adds the empty single-argument flow, which only yields one frame.
                multiTask.addTask(applyFlow(target));

                if (target.GetComponent<BattleUnitData>().unitSide == Unit_Side.PLAYER)
                {
                    onSilenced.InvokeEvent(target.GetComponent<BattleUnitData>());
                }

                // Nothing is queued when all entries failed, so no effect or event happens.
                parent.addTask(multiTask);
            }
            yield return null;
        }
    }
}//End of class SilenceDebuff
