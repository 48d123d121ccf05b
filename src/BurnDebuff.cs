/*
 * Applies burn over-time statuses from the debuff list to a target that exists and is not KOed.
 * generateApplyTask returns a LinkListTask whose first step is the two-argument applyFlow. When
 * any entry lands, that step adds a ParallelTasks with the looping burn effect to the same task,
 * and raises onBurned for player units. The one-argument applyFlow applies the same statuses but
 * refreshes the burn and avatar icons instead.
 */
using System.Collections;
using UnityExtensions;

public class BurnDebuff : Debuff
{
    /// <summary>
    /// Static, so one subscriber list is shared by every BurnDebuff; it is raised only for targets
    /// on the player side.
    /// </summary>
    public static GalnovoAction onBurned;
    public BurnDebuff()
    {
    }

    public override IEnumerator applyFlow(UnityEngine.GameObject target)
    {
        if ((target != null) && (target.GetComponent<BattleUnitData>().isKOed == false))
        {
            BattleUnitData unitData = target.GetComponent<BattleUnitData>();
            BattleUnitView unitView = target.GetComponent<BattleUnitView>();
            bool needToUpdateIcon = false;
            // Resistance is checked once per entry: with two applicable entries where the first is
            // resisted and the second is not, one burn group is added and the flag still becomes
            // true.
            foreach (OverTimeEffectData data in this.m_debuffList)
            {
                if (data.canApply && (unitData.isDebuffResisted(Debuff_Type.BURN, null) == false))
                {
                    unitData.addStatusOverTime<BurnGroup>(data);
                    needToUpdateIcon = true;
                }
            }
            if (needToUpdateIcon)
            {
                unitView.updateIcons(Icon_Type.BURN_UP);
            }
            // Runs even when nothing was applied, so the avatar status icons are refreshed for any
            // valid target.
            unitView.updateIconsAvatarStatus();
            yield return null;
        }
    }

    //Allows the BurnDebuff task to wait for TurnBar animation if it is included with other tasks.
    public override EvbeDor.Task generateApplyTask(UnityEngine.GameObject target)
    {
        // The task is created before the coroutine so it can be handed in as the parent that
        // receives the effect task.
        LinkListTask task = new LinkListTask(EvbeDor.Service.Get<BattleService>());
        task.addTask(applyFlow(target, task));
        return task;
    }

    //Need to overload to allow BurnDebuff to generate collider effects whenever a Burn debuff is applied successfully.
    protected IEnumerator applyFlow(UnityEngine.GameObject target, LinkListTask parent)
    {
        if ((target != null) && (target.GetComponent<BattleUnitData>().isKOed == false))
        {
            BattleUnitData unitData = target.GetComponent<BattleUnitData>();

            bool needToUpdateIcon = false;
            foreach (OverTimeEffectData data in this.m_debuffList)
            {
                if (data.canApply && unitData.isDebuffResisted(Debuff_Type.BURN, null) == false)
                {
                    unitData.addStatusOverTime<BurnGroup>(data);
                    needToUpdateIcon = true;
                }
            }
            if (needToUpdateIcon == true)
            {
                // This path shows no icon change and plays the looping burn effect at the waist
                // instead.
                ParallelTasks multiTask = new ParallelTasks(EvbeDor.Service.Get<BattleService>());

                multiTask.addTask(target.GetComponent<LoopStatusEffectPool>().addFlow(target, "FXw_BurnFx", Unit_Relate_Pos_Type.WAIST));

                if (target.GetComponent<BattleUnitData>().unitSide == Unit_Side.PLAYER)
                {
                    onBurned.InvokeEvent(target.GetComponent<BattleUnitData>());
                }

                // Added to the parent rather than run from this coroutine, so the effect becomes
                // part of the task returned by generateApplyTask.
                parent.addTask(multiTask);
            }
            yield return null;
        }
    }//End of method applyFlow
}//End of class BurnDebuff
