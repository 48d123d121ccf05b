/*
 * Runs a combo attack by several units as one chain of queued tasks. The constructor copies the
 * attacker list, reads the base cooldown from game metadata, and queues onEnterFlow. onEnterFlow
 * either cancels the combo in the UI or queues these steps in order: wait for units to move back,
 * avatar cooldowns, removal from the formed combo list, layer masking, charge animations with the
 * projectile's pre-movement, an optional buff, idle flows, projectile movement and damage, the
 * combo UI wait, and unmasking. maskFlow and unmaskFlow share m_originalLayerMap, so unmasking has
 * to come after masking. The projectile object is created in onEnterFlow and destroyed in
 * unmaskFlow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using Wade;

public class OneComboTask : LinkListTask
{
    protected GameObject m_battleManager = null;
    protected List<GameObject> m_attackerList = null;
    protected List<DamageData> m_damageList = null;

    /// <summary>
    /// Holds the layer each masked object had before maskFlow moved it to the cut-in layer;
    /// maskFlow fills it and unmaskFlow reads and empties it.
    /// </summary>
    protected Dictionary<GameObject, PriritraLayer> m_originalLayerMap = null;

    /// <summary>
    /// Seconds of combo cooldown before recovery and reduction apply; stays 0 when the metadata
    /// entry is missing.
    /// </summary>
    protected float m_baseCooldownTime = 0.0f;
    protected float m_cooldownRecoveryPercent = 0.0f;

    protected COMBO_BUFF_TYPE m_buffType = COMBO_BUFF_TYPE.NORMAL;

    public OneComboTask(GameObject battleManager, List<GameObject> attackerList,
        COMBO_BUFF_TYPE buffType)
        : base(battleManager.GetComponent<BattleControl>())
    {
        // Initialize variables
        m_battleManager = battleManager;
        m_attackerList = attackerList;

        if (attackerList == null)
        {
            m_attackerList = null;
        }

        else
        {
            // The list is copied, so later adds or removes on the caller's list do not change
            // which units take part in this combo.
            m_attackerList = new List<GameObject>();

            foreach (GameObject attacker in attackerList)
            {
                m_attackerList.Add(attacker);
            }
        }

        m_buffType = buffType;

        GameObject leadPlayer = (m_attackerList != null && m_attackerList.Count > 0) ? m_attackerList[0] : null;

        MCustomVariable comboCooldownMetaData = GameUtility.GetMetaManager().GetMetaObject(GameConstant.COMBO_COOLDOWN, "game_variables") as MCustomVariable;
        if (comboCooldownMetaData != null)
        {
            // TryParse writes 0 when parsing fails, so a malformed value gives no base cooldown
            // instead of an exception.
            float.TryParse(comboCooldownMetaData.Value, out m_baseCooldownTime);
        }

        comboCooldownMetaData = GameUtility.GetMetaManager().GetMetaObject(GameConstant.COMBO_COOLDOWN_PER_10_REC, "game_variables") as MCustomVariable;
        if (comboCooldownMetaData != null)
        {
            float.TryParse(comboCooldownMetaData.Value, out m_cooldownRecoveryPercent);
        }

        // Add start flow to main task list
        this.addTask(this.onEnterFlow());
    }

    public List<GameObject> actionUnitList
    {
        get
        {
            return m_attackerList;
        }
        set
        {
            m_attackerList = value;
        }
    }

    protected virtual IEnumerator onEnterFlow()
    {
        // Validate variables
        if (m_attackerList == null || m_attackerList.Count <= 0)
        {
            D.Warn("[WARNING]OneComboTask->onEnterFLow: invalid attacker list");
            Service.Get<BattleService>().battleUI.onCancelCombo(m_attackerList);
            this.clearFormedComboList();
            yield break;
        }

        // Check if any unit is inflicted with stun status
        if (m_attackerList.Find(unit => unit.GetComponent<BattleUnitData>().isStunned
            || unit.GetComponent<BattleUnitData>().isSilenced || unit.GetComponent<BattleUnitControl>().isKO()) != null)
        {
            D.Warn("WARNING]OneComboTask->onEnterFLow: has invalid unit in combo");
            Service.Get<BattleService>().battleUI.onCancelCombo(m_attackerList);
            this.clearFormedComboList();
            yield break;
        }

        // Get the valid target list
        List<GameObject> targetList =
            m_battleManager.GetComponent<BattleUnitHandler>().getTarget(m_attackerList[0], BattleUnitHandler.COMBO_ENEMIES);

        BattleControl battleControl =
            m_battleManager.GetComponent<BattleControl>();

        // Check if the action group is valid
        if (targetList == null || targetList.Count <= 0)
        {
            D.Warn("WARNING]OneComboTask->onEnterFLow: no valid target");
            Service.Get<BattleService>().battleUI.onCancelCombo(m_attackerList);
            this.clearFormedComboList();
            yield break;
        }

        // This count is raised only after every check has passed, so cancelled combos are not
        // counted.
        m_battleManager.GetComponent<BattleControl>().comboCastedCount++;

        ParallelTasks waitForUnitMovementTask = new ParallelTasks(m_monoClass);

        // All attackers wait in parallel for their move back to finish, and this wait is the first
        // step queued for the combo.
        foreach (GameObject attacker in m_attackerList)
        {
            waitForUnitMovementTask.addTask(attacker.GetComponent<BattleUnitControl>().waitForMoveBackFinishFlow());
        }

        this.addTask(waitForUnitMovementTask);

        ParallelTasks cooldownTask = new ParallelTasks(m_monoClass);

        foreach (GameObject attacker in m_attackerList)
        {
            BattleUnitData attackerData = attacker.GetComponent<BattleUnitData>();

            // Example: recover 500, base 5 s and reduction factor 0.8 give 500 / 10 * 0.0009 =
            // 0.045. Then 5 - 0.045 = 4.955, and 4.955 * 0.8 = 3.964 seconds of cooldown on that
            // unit's avatar.
            float recovery = attackerData.getRecover(null) / 10f * 0.0009f;
            float cooldownDuration = m_baseCooldownTime - recovery;
            cooldownDuration *= attackerData.getComboCoolDownReduction(null);

            cooldownTask.addTask(Service.Get<BattleService>().battleUI.startAvatarCoolDownFlow(attacker, cooldownDuration));
        }

        this.addTask(cooldownTask);

        // Queued as a step rather than called now, so the combo leaves the formed list only after
        // the cooldown step is reached.
        this.addTask(this.clearFromComboListFlow());

        // Projectile story starts here 
        Vector3 projectileStartPos = PriritraUtility.calculateAOEActionPos(m_attackerList)
            + new Vector3(0.26f, 2.8f, -2.6f);

        GameObject prefab = m_battleManager.GetComponent<BattlePrefabPool>().getComboProjectilePrefab(this.m_buffType);
        GameObject projectileObj = UnityEngine.Object.Instantiate(prefab, projectileStartPos,
            Quaternion.identity) as GameObject;

        // Masking: Change the layer of the attackers, targets and the combo buff
        this.addTask(this.maskFlow(targetList, projectileObj));

        // Play special animation and effect for all combo attackers
        BattlePrefabPool resourcePool = m_battleManager.GetComponent<BattlePrefabPool>();

        ParallelTasks specialAnimationTask = new ParallelTasks(m_monoClass);

        // Each attacker adds its special animation and an element-based charge effect at its
        // current stop position, and all of these run in the same parallel group.
        foreach (GameObject attacker in m_attackerList)
        {
            specialAnimationTask.addTask(new UnitAnimationTask(m_monoClass,
                attacker.GetComponent<AnimationPlayer>(), UnitAnimName.SPECIAL,
                unitSpecialAnimationFlow(attacker)));

            TerrainHandler terrainHandler = m_battleManager.GetComponent<TerrainHandler>();
            Vector3 position = terrainHandler.getCurrentUnitStopPos(attacker);

            specialAnimationTask.addTask(new EffectTask(attacker,
                resourcePool.getComboChargeEffectPrefab(attacker.GetComponent<BattleUnitData>().elementType),
                position));
        }

        MagicOrb projectile = projectileObj.GetComponent<MagicOrb>();
        // The orb gets a OneComboAttack built from the same attackers and targets, which its later
        // movement and damage tasks use.
        OneComboAttack oneAttack = new OneComboAttack(m_attackerList, targetList);
        projectile.initFactory(oneAttack);

        SeriesTasks projectileChargeTask = new SeriesTasks(m_monoClass);
        // The projectile's pre-movement starts 0.2 seconds after the group begins, alongside the
        // charge animations.
        projectileChargeTask.addTask(new DelayTask(0.2f));
        projectileChargeTask.addTask(projectile.generateComboPreMovementTask());

        specialAnimationTask.addTask(projectileChargeTask);

        this.addTask(specialAnimationTask);

        // Handle combo buff
        if (Service.Get<PVEAssetLoadingService>().comboBuffMap.ContainsKey(m_buffType))
        {
            int loadingCount = Service.Get<PVEAssetLoadingService>().comboBuffMap[m_buffType];

            BuffFxProcess buffProcess = new BuffFxProcess(m_buffType, loadingCount);

            ParallelTasks buffTask = new ParallelTasks(m_monoClass);

            foreach (GameObject actionUnit in m_attackerList)
            {
                buffTask.addTask(buffProcess.generateTask(actionUnit));
            }

            this.addTask(buffTask);
        }

        ParallelTasks idleTasks = new ParallelTasks(m_monoClass);

        foreach (GameObject attacker in m_attackerList)
        {
            BattleUnitControl attackerControl = attacker.GetComponent<BattleUnitControl>();
            idleTasks.addTask(attackerControl.idleFlow());
        }

        this.addTask(idleTasks);




        // Trigger projectile movement
        this.addTask(projectile.generateComboMovementTask());

        // Add combo damage flow to main task list
        this.addTask(projectile.generateComboDamageTask(null));

        // Wait for combo UI effect finish flow
        this.addTask(battleControl.waitForComboEffectFlow());

        this.addTask(this.unmaskFlow(projectileObj));

        yield return null;
    }

    protected IEnumerator UIFlow()
    {

        yield return null;
    }

    protected IEnumerator maskFlow(List<GameObject> targetList, GameObject projectileObj)
    {
        // A unit that is both attacker and target is recorded once and keeps its first saved
        // layer. The projectile is a new instance, so it is added without a check.
        m_originalLayerMap = new Dictionary<GameObject, PriritraLayer>();

        foreach (GameObject unit in m_attackerList)
        {
            if (!m_originalLayerMap.ContainsKey(unit))
            {
                m_originalLayerMap.Add(unit, (PriritraLayer)unit.layer);
                PriritraUtility.SetLayerRecursively(unit, PriritraLayer.CutInScene);
            }
        }

        foreach (GameObject unit in targetList)
        {
            if (!m_originalLayerMap.ContainsKey(unit))
            {
                m_originalLayerMap.Add(unit, (PriritraLayer)unit.layer);
                PriritraUtility.SetLayerRecursively(unit, PriritraLayer.CutInScene);
            }
        }

        m_originalLayerMap.Add(projectileObj, (PriritraLayer)projectileObj.layer);
        PriritraUtility.SetLayerRecursively(projectileObj, PriritraLayer.CutInScene);

        m_battleManager.GetComponent<CameraHandler>().enableComboMask(true);

        yield return null;
    }

    protected IEnumerator unmaskFlow(GameObject projectileObj)
    {
        // Restores each recorded object and its children to the saved layer, then empties the map.
        foreach (GameObject unit in m_originalLayerMap.Keys)
        {
            PriritraUtility.SetLayerRecursively(unit, m_originalLayerMap[unit]);
        }

        m_originalLayerMap.Clear();

        m_battleManager.GetComponent<CameraHandler>().enableComboMask(false);

        Service.Get<BattleService>().battleUI.onComboFinished();

        // Destroy the projectile object
        UnityEngine.Object.Destroy(projectileObj);

        yield return null;
    }

    protected IEnumerator unitSpecialAnimationFlow(GameObject actionUnit)
    {
        // Counts down the length returned by playComboAnimation once per frame using
        // Time.deltaTime, then switches the unit to its idle animation.
        float duration = actionUnit.GetComponent<AnimationPlayer>().playComboAnimation();

        while (duration > 0.0f)
        {
            duration -= Time.deltaTime;
            yield return null;
        }

        actionUnit.GetComponent<AnimationPlayer>().play(UnitAnimName.IDLE, true);
    }

    protected void clearFormedComboList()
    {
        // Without a PVEControl the list removal is skipped, but the combo indicator is still
        // cleared.
        PVEControl pveControl = m_battleManager.GetComponent<PVEControl>();
        if (pveControl != null)
        {
            if (pveControl.formedComboList.Contains(this))
            {
                pveControl.formedComboList.Remove(this);
            }
        }

        Service.Get<BattleService>().battleUI.clearComboIndicator();
    }

    protected IEnumerator clearFromComboListFlow()
    {
        this.clearFormedComboList();

        yield return null;
    }
}
