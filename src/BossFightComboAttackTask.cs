/*
 * Builds the whole boss-fight combo attack as a chain of sub-tasks queued from onEnterFlow. It
 * first sets each target's damage and each attacker's default attack from one fixed attack value.
 * It then queues, in this order: waiting for every attacker to finish moving back, the avatar
 * cooldowns, the mask, the special animations with charge effects and the projectile charge, an
 * optional buff effect, idling, and the projectile's movement and damage. It ends by waiting for
 * combo effects and unmasking. One spawned MagicOrb projectile links these steps, and it is set up
 * with a OneComboAttack holding all attackers and targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class BossFightComboAttackTask : OneComboTask
{
    /// <summary>
    /// The keys are the combo's targets. Each value goes to that target's
    /// BossFightUnitData.setDamage as its first argument.
    /// </summary>
    protected Dictionary<GameObject, float> m_targetHPMap;

    public BossFightComboAttackTask(GameObject battleManager, List<GameObject> attackerList, COMBO_BUFF_TYPE buffType, Dictionary<GameObject, float> targetHPMap) : base(battleManager, attackerList, buffType)
    {
        this.m_targetHPMap = targetHPMap;
    }

    protected override IEnumerator onEnterFlow()
    {
        Service.Get<BattleService>().battleUI.clearComboIndicator();
        // A fixed attack value, used both for each target's damage setup and as each attacker's
        // default attack, so the two stay consistent.
        int totalAttack = 50000;
        List<GameObject> targetList = new List<GameObject>();
        foreach (GameObject target in this.m_targetHPMap.Keys)
        {
            BossFightUnitData targetData = target.GetComponent<BossFightUnitData>();
            targetList.Add(target);
            // The 1.5f factor is the same one the critical attack task passes to setDamageFlow. A
            // normal attack passes 1f.
            targetData.setDamage(this.m_targetHPMap[target], totalAttack, 1.5f);
        }
        BattleControl battleControl = this.m_battleManager.GetComponent<BattleControl>();
        ParallelTasks waitForUnitMovementTask = new ParallelTasks(this.m_monoClass);
        foreach (GameObject attacker in this.m_attackerList)
        {
            waitForUnitMovementTask.addTask(attacker.GetComponent<BattleUnitControl>().waitForMoveBackFinishFlow());
            attacker.GetComponent<BossFightUnitData>().setDefaultAttack(totalAttack);
        }
        // This is queued first, so nothing below starts until every attacker has finished
        // returning to its spot.
        this.addTask(waitForUnitMovementTask);
        ParallelTasks cooldownTask = new ParallelTasks(this.m_monoClass);
        foreach (GameObject attacker in this.m_attackerList)
        {
            BattleUnitData attackerData = attacker.GetComponent<BattleUnitData>();
            // The recover stat is divided by 10 and scaled by 0.0009 to give seconds taken off the
            // base cooldown. For example, recover 1000 gives 100 × 0.0009 = 0.09 s; with a base of
            // 5 s and a reduction factor of 0.8, the cooldown is (5 − 0.09) × 0.8 = 3.928 s.
            float recovery = attackerData.getRecover(null) / 10f * 0.00090000004f;
            float cooldownDuration = this.m_baseCooldownTime - recovery;
            cooldownDuration *= attackerData.getComboCoolDownReduction(null);
            cooldownTask.addTask(Service.Get<BattleService>().battleUI.startAvatarCoolDownFlow(attacker, cooldownDuration));
        }
        this.addTask(cooldownTask);
        // The projectile spawns at a fixed offset above and in front of the attackers' shared AOE
        // action point.
        Vector3 projectileStartPos = PriritraUtility.calculateAOEActionPos(this.m_attackerList) + new Vector3(0.26f, 2.8f, -2.6f);
        GameObject prefab = this.m_battleManager.GetComponent<BattlePrefabPool>().getComboProjectilePrefab(this.m_buffType);
        GameObject projectileObj = UnityEngine.Object.Instantiate(prefab, projectileStartPos, Quaternion.identity) as GameObject;
        // The mask is queued before the animations, so it covers the targets and projectile for
        // the rest of the combo until unmaskFlow runs at the end.
        this.addTask(this.maskFlow(targetList, projectileObj));
        BattlePrefabPool resourcePool = this.m_battleManager.GetComponent<BattlePrefabPool>();
        ParallelTasks specialAnimationTask = new ParallelTasks(this.m_monoClass);
        foreach (GameObject attacker in this.m_attackerList)
        {
            specialAnimationTask.addTask(new UnitAnimationTask(this.m_monoClass, attacker.GetComponent<AnimationPlayer>(), UnitAnimName.SPECIAL, this.unitSpecialAnimationFlow(attacker)));
            TerrainHandler terrainHandler = this.m_battleManager.GetComponent<TerrainHandler>();
            Vector3 position = terrainHandler.getCurrentUnitStopPos(attacker);
            // Each charge effect plays at the attacker's current stop position from
            // TerrainHandler, in parallel with that attacker's special animation.
            specialAnimationTask.addTask(new EffectTask(attacker, resourcePool.getComboChargeEffectPrefab(attacker.GetComponent<BattleUnitData>().elementType), position, false));
        }
        MagicOrb projectile = projectileObj.GetComponent<MagicOrb>();
        OneComboAttack oneAttack = new OneComboAttack(this.m_attackerList, targetList);
        // The projectile must be given its OneComboAttack before any of its pre-movement, movement
        // or damage tasks are generated below.
        projectile.initFactory(oneAttack);
        // The charge waits 0.2 s and then runs the projectile's pre-movement. It sits inside the
        // parallel animation group, so it overlaps with the attackers' special animations.
        SeriesTasks projectileChargeTask = new SeriesTasks(this.m_monoClass);
        projectileChargeTask.addTask(new DelayTask(0.2f));
        projectileChargeTask.addTask(projectile.generateComboPreMovementTask());
        specialAnimationTask.addTask(projectileChargeTask);
        this.addTask(specialAnimationTask);
        // The buff step is queued only when this buff type has an entry in comboBuffMap. That
        // entry's integer is the value given to BuffFxProcess.
        if (Service.Get<BossFightAssetLoadingService>().comboBuffMap.ContainsKey(this.m_buffType))
        {
            int value = Service.Get<BossFightAssetLoadingService>().comboBuffMap[this.m_buffType];
            BuffFxProcess buffProcess = new BuffFxProcess(this.m_buffType, value);
            ParallelTasks buffTask = new ParallelTasks(this.m_monoClass);
            foreach (GameObject actionUnit in this.m_attackerList)
            {
                buffTask.addTask(buffProcess.generateTask(actionUnit));
            }
            this.addTask(buffTask);
        }
        ParallelTasks idleTasks = new ParallelTasks(this.m_monoClass);
        foreach (GameObject attacker in this.m_attackerList)
        {
            BattleUnitControl attackerControl = attacker.GetComponent<BattleUnitControl>();
            idleTasks.addTask(attackerControl.idleFlow());
        }
        this.addTask(idleTasks);
        // After the attackers return to idle, the projectile moves and then deals its damage, each
        // as a separate step in sequence.
        this.addTask(projectile.generateComboMovementTask());
        this.addTask(projectile.generateComboDamageTask(null, null));
        this.addTask(battleControl.waitForComboEffectFlow());
        // Unmasking is the last step, after the combo effects have finished.
        this.addTask(this.unmaskFlow(projectileObj));
        yield return null;
    }
}
