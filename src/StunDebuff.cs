using System;
using System.Collections;
using UnityExtensions;

public class StunDebuff : Debuff
{
    /// <summary>
    /// Raised only for player-side units that actually gained stun.
    /// </summary>
    public static GalnovoAction onStunned;

    public StunDebuff()
    {
    }

    /// <summary>
    /// Empty; the status is applied through the task flow.
    /// </summary>
    public override IEnumerator applyFlow(UnityEngine.GameObject target)
    {
        yield return null;
    }

    ///Allows the Stun task to wait for the UnitSpineAnimation (KOed, Action, etc.)
    ///Attention: we need to apply the effect first, then play the animation.
    public override EvbeDor.Task generateApplyTask(UnityEngine.GameObject target)
    {
        LinkListTask task = new LinkListTask(EvbeDor.Service.Get<BattleService>());
        // The task is passed in so the flow can queue the head effect once stun is applied.
        task.addTask(applyFlow(target, task));
        return task;
    }

    ///Need to overload to allow StunDebuff to generate a collider image whenever a Stun debuff is applied successfully.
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
                if (data.canApply && unitData.isDebuffResisted(Debuff_Type.STUN, null) == false)
                {
                    unitData.addStatusOverTime<StunGroup>(data);
                    needToUpdateIcon = true;
                }
            }
            if (needToUpdateIcon == true)
            {
                ParallelTasks multiTask = new ParallelTasks(EvbeDor.Service.Get<BattleService>());

                multiTask.addTask(target.GetComponent<LoopStatusEffectPool>().addFlow(target, "FXw_StunFx", Unit_Relate_Pos_Type.HEAD));

                // Adds the empty single-argument flow, which only yields one frame.
                multiTask.addTask(applyFlow(target));
                if (target.GetComponent<BattleUnitData>().unitSide == Unit_Side.PLAYER)
                {
                    onStunned.InvokeEvent(target.GetComponent<BattleUnitData>());
                }
                // The stun animation starts right away, before the queued effect task runs.
                target.GetComponent<AnimationPlayer>().stunned();

                // Nothing is queued when all entries failed, so there is no effect, event or
                // animation.
                parent.addTask(multiTask);
            }
            yield return null;
        }
    }
}//End of class StunDebuff
