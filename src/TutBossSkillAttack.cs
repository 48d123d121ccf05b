/*
 * Builds the tutorial boss's orb attack as two stages in series. In the charging stage the attack
 * animation and then idle run alongside the orb's pre-movement, delayed so that it starts near the
 * end of the animation. In the damage stage the orb flies to the targets and then runs the boss
 * damage task. Targets are the keys of the given map, and the map and max count go to
 * generateBossDamageTask. The attacker needs BossFightUnitData with a normal projectile that
 * carries a MagicOrb.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;

public class TutBossSkillAttack : NormalAttackTask
{
    /// <summary>
    /// Maps each target to a list of HP percent values for the boss damage task.
    /// </summary>
    protected Dictionary<GameObject, List<float>> m_targetHPPercentMap;
    protected BattleUnitControl m_attackerControl;
    protected BossFightUnitData m_attackerData;

    protected int m_maxCount;
    
    public TutBossSkillAttack(GameObject battleManager,
        GameObject actionUnit, 
        Dictionary<GameObject, List<float>> targetHPPercentMap,
        int maxCount):base(battleManager,actionUnit)
    {
        m_targetHPPercentMap = targetHPPercentMap;
        m_maxCount = maxCount;

        m_attackerControl = m_unitObject.GetComponent<BattleUnitControl>();
        m_attackerData = m_unitObject.GetComponent<BossFightUnitData>();
    }


    protected override IEnumerator  onEnterFlow()
    {
        AnimationPlayer actionPlayer = m_unitObject.GetComponent<AnimationPlayer>();
        GameObject projectileObj = m_attackerData.normalProjectile;
        SeriesTasks attackTask = new SeriesTasks(m_monoClass);
       
        MagicOrb orb = projectileObj.GetComponent<MagicOrb>();
        List<GameObject> targetList = new List<GameObject>(m_targetHPPercentMap.Keys);
        

        orb.initFactory(m_unitObject);


        // Delay is the attack animation length minus the orb offset: 1.2 s minus 0.4 s gives 0.8
        // s, so pre-movement starts 0.4 s before the animation ends.
        float delay = m_attackerData.attackAnimationDuration - orb.getAnimationOffset();
        // setup the orb charging task
        SeriesTasks unitAnimationTask = new SeriesTasks(m_monoClass);
        unitAnimationTask.addTask(new UnitAnimationTask(m_monoClass, actionPlayer, UnitAnimName.ATTACK, actionPlayer.playAttackAnimationFlow(true)));
        unitAnimationTask.addTask(m_attackerControl.idleFlow());
                
        ParallelTasks chargingTask = new ParallelTasks(m_monoClass);      
        chargingTask.addTask(unitAnimationTask);

        

        // When the offset is at least as long as the animation, or is zero or less, pre-movement
        // starts with the animation and no delay task is added.
        if (delay <= 0 || orb.getAnimationOffset() <= 0)
        {
            chargingTask.addTask(orb.generatePreMovementTask());
        }
        else
        {
            SeriesTasks projectileChargingTask = new SeriesTasks(m_monoClass);

            projectileChargingTask.addTask(new DelayTask(delay));
            projectileChargingTask.addTask(orb.generatePreMovementTask());

            chargingTask.addTask(projectileChargingTask);
        }
        attackTask.addTask(chargingTask);

        // add orb flying and damage

        ParallelTasks damageTask = new ParallelTasks(m_monoClass);

        // Movement and damage are in series, so damage runs after the movement task finishes.
        SeriesTasks projectileTask = new SeriesTasks(m_monoClass);
        // move
        ParallelTasks moveTask = new ParallelTasks(m_monoClass);
        Task projectileMoveTask = orb.generateMovementTask(targetList);
        moveTask.addTask(projectileMoveTask);        
        projectileTask.addTask(moveTask);

        // damage 
        ParallelTasks projectileDamageTask = new ParallelTasks(m_monoClass);
        projectileDamageTask.addTask(orb.generateBossDamageTask(m_targetHPPercentMap, m_maxCount, null, null));
        projectileTask.addTask(projectileDamageTask);

        damageTask.addTask(projectileTask);

        attackTask.addTask(damageTask);

        this.addTask(attackTask);

        yield return null;
    }
}
