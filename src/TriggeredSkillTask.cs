/*
 * Plays a unit's triggered skill as a chain of queued task steps with a cut-in camera. The
 * constructor queues onEnterFlow, which cancels the rush through the battle UI when the unit or
 * its components are missing, it has no opponents, it is KO, stunned or silenced, or the skill has
 * no target. Otherwise it forces battle speed to 1, resets MP and queues either the unit's
 * HeroicRushBuilder task or the default flow. Both paths move affected objects to the cut-in layer
 * and blank the static camera, then put both back, and onExitFlow restores the saved speed; these
 * fields are shared between those steps.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;

public class TriggeredSkillTask : UnitActionTask
{
    /// <summary>
    /// The 3D camera from CameraHandler; the zoom and follow tasks move it.
    /// </summary>
    protected GameObject m_dynamicCamera;
    /// <summary>
    /// Each object moved to the cut-in layer mapped to the layer to restore;
    /// changeCutinSceneLayerFlow fills it and changeBackLayerFlow empties it, so the restore must
    /// run after the change.
    /// </summary>
    protected Dictionary<GameObject, PriritraLayer> m_originalLayerMap;

    /// <summary>
    /// Zoom distance, rotation and time come from PriritraConstant in both constructors and are
    /// shared by every camera task of this skill.
    /// </summary>
    protected float m_zoomDistance;
    protected float m_zoomRotation;
    protected float m_zoomInTime;
    protected GameObject m_battleManager;
    protected GameObject m_actionUnit;
    protected NewSkill m_triggeredSkill;
    /// <summary>
    /// Time scale floored to an int in onEnterFlow and handed back by onExitFlow; a time scale of
    /// 2.5 is saved as 2.
    /// </summary>
    protected int m_originSpeed;
    /// <summary>
    /// Static camera culling mask saved before it is set to 0, so changeBackLayerFlow can put it
    /// back.
    /// </summary>
    protected int m_originStaticCameraCulling;

    /// <summary>
    /// Takes the skill from the unit's PlayerUnitData, so the unit needs that component; the battle
    /// manager needs a CameraHandler with a 3D camera.
    /// </summary>
    public TriggeredSkillTask(GameObject battleManager, GameObject actionUnit)
        : base(battleManager, actionUnit)
    {
        m_battleManager = battleManager;
        m_actionUnit = actionUnit;

        m_zoomInTime = PriritraConstant.CAMERA_ZOOM_TIME;
        m_zoomDistance = PriritraConstant.CAMERA_ZOOM_IN_DISTANCE;
        m_zoomRotation = PriritraConstant.CAMERA_ZOOM_ROTATION;

        PlayerUnitData playerData = m_actionUnit.GetComponent<PlayerUnitData>();
        BattleUnitControl control = m_actionUnit.GetComponent<BattleUnitControl>();

        m_triggeredSkill = playerData.triggeredSkill;

        m_dynamicCamera = m_battleManager.GetComponent<CameraHandler>().camera3D.gameObject;

        this.addTask(this.onEnterFlow());
    }

    /// <summary>
    /// Same setup as the first constructor, but the caller supplies the skill, so it can differ
    /// from the unit's own triggered skill.
    /// </summary>
    public TriggeredSkillTask(GameObject battleManager, GameObject actionUnit, NewSkill triggeredSkill)
        : base(battleManager, actionUnit)
    {
        m_battleManager = battleManager;
        m_actionUnit = actionUnit;

        m_zoomInTime = PriritraConstant.CAMERA_ZOOM_TIME;
        m_zoomDistance = PriritraConstant.CAMERA_ZOOM_IN_DISTANCE;
        m_zoomRotation = PriritraConstant.CAMERA_ZOOM_ROTATION;

        PlayerUnitData playerData = m_actionUnit.GetComponent<PlayerUnitData>();
        BattleUnitControl control = m_actionUnit.GetComponent<BattleUnitControl>();

        m_triggeredSkill = triggeredSkill;

        m_dynamicCamera = m_battleManager.GetComponent<CameraHandler>().camera3D.gameObject;

        this.addTask(this.onEnterFlow());
    }

    protected virtual IEnumerator onEnterFlow()
    {
        // Each guard below cancels through onCancelHeroicRush when the battle UI exists and ends
        // the flow before anything is queued, so speed and layers are left untouched and
        // onExitFlow is not needed.
        if (m_actionUnit == null ||
            m_actionUnit.GetComponent<BattleUnitData>() == null ||
            m_actionUnit.GetComponent<BattleUnitControl>() == null)
        {
            D.Warn("[WARNINIG]PlayerHeroicRushTask->onEnterFlow: attacker is null");
            if (Service.Get<BattleService>().battleUI != null)
            {
                Service.Get<BattleService>().battleUI.onCancelHeroicRush(m_actionUnit);
            }
            yield break;
        }

        BattleUnitData actionUnitData = m_actionUnit.GetComponent<BattleUnitData>();
        // Cleared before the remaining guards, so a rush cancelled for no opponents, KO, stun,
        // silence or no target still leaves the flag false.
        actionUnitData.isHeroicRushTriggered = false;

        if (m_actionUnit.GetComponent<BattleUnitControl>().getAllOpponents(true).Count <= 0)
        {
            D.Warn("[INFO]PlayerHeroicRushTask->onEnterFlow: all opponent KO");
            if (Service.Get<BattleService>().battleUI != null)
            {
                Service.Get<BattleService>().battleUI.onCancelHeroicRush(m_actionUnit);
            }
            yield break;
        }

        if (m_actionUnit.GetComponent<BattleUnitControl>().isKO())
        {
            D.Warn("[WARNINIG]PlayerHeroicRushTask->onEnterFlow: attacker is KO");
            if (Service.Get<BattleService>().battleUI != null)
            {
                Service.Get<BattleService>().battleUI.onCancelHeroicRush(m_actionUnit);
            }
            yield break;
        }

        if (m_actionUnit.GetComponent<BattleUnitData>().isStunned ||
            m_actionUnit.GetComponent<BattleUnitData>().isSilenced)
        {
            D.Warn("[WARNINIG]PlayerHeroicRushTask->onEnterFlow: attacker is Stunned or silenced");
            if (Service.Get<BattleService>().battleUI != null)
            {
                Service.Get<BattleService>().battleUI.onCancelHeroicRush(m_actionUnit);
            }
            yield break;
        }

        BattleUnitControl actionUnitControl = m_actionUnit.GetComponent<BattleUnitControl>();
        // hasTarget passes when any process of the skill yields a non-empty target list.
        if (!this.hasTarget(m_actionUnit))
        {
            D.Warn("[WARNINIG]PlayerHeroicRushTask->onEnterFlow: no availabe target");
            if (Service.Get<BattleService>().battleUI != null)
            {
                Service.Get<BattleService>().battleUI.onCancelHeroicRush(m_actionUnit);
            }
            yield break;
        }

        // avoid the world is slow
        m_originSpeed = Mathf.FloorToInt(Time.timeScale);
        // m_originSpeed must be saved before this call; onExitFlow, queued at the end of either
        // flow, sets it back.
        m_battleManager.GetComponent<BattleControl>().setBattleSpeed(1);

        if (Service.Get<BattleService>().battleUI != null)
        {
            Service.Get<BattleService>().battleUI.onHeroicRushReleased(m_actionUnit);
        }
        // The skill is recorded as cast only after every guard has passed.
        m_battleManager.GetComponent<BattleControl>().addSkillToSkillCastedList(m_triggeredSkill.id);

        // Queued ahead of the skill flow chosen below.
        this.addTask(actionUnitControl.waitForMoveBackFinishFlow());

        actionUnitData.resetMP();

        // A unit with a HeroicRushBuilder gets its own built task between the layer change and
        // restore; any other unit gets the default camera and animation flow.
        HeroicRushBuilder builder = m_actionUnit.GetComponent<HeroicRushBuilder>();
        if (builder != null)
        {
            this.addTask(this.artistDefineFlow(builder));
        }
        else
        {
            this.addTask(this.defaultFlow());
        }

        yield return null;
    }

    protected IEnumerator onExitFlow()
    {
        m_battleManager.GetComponent<BattleControl>().setBattleSpeed(m_originSpeed);

        yield return null;
    }

    /// <summary>
    /// Adds its steps to parentTask, the chain this flow runs in, so they run inside that one
    /// attack. Casters get one ranged skill task; other units get a move-in with camera follow in
    /// parallel, then a melee skill task. A null or empty target list adds nothing.
    /// </summary>
    protected IEnumerator defaultOneAttackFlow(DamageProcess process, LinkListTask parentTask)
    {
        List<GameObject> targetList = process.getTargetList(m_actionUnit);

        if (targetList != null && targetList.Count > 0)
        {
            BattleUnitData actionUnitData = m_actionUnit.GetComponent<BattleUnitData>();
            BattleUnitControl actionUnitControl = m_actionUnit.GetComponent<BattleUnitControl>();

            if (actionUnitData.attackType == Attack_Type.Caster)
            {
                // caster monster
                parentTask.addTask(new DefaultRangeSkillTask(m_actionUnit, process, true, true, m_zoomDistance));
            }
            else
            {
                // melee monster
                ParallelTasks moveTask=new ParallelTasks(m_monoClass);
                Task unitMoveTask = actionUnitControl.generateMoveInTask(targetList);
                moveTask.addTask(unitMoveTask);
                // The follow task is given the move task it tracks.
                moveTask.addTask(new CameraFollowTask(m_dynamicCamera, m_actionUnit, unitMoveTask, m_zoomDistance));

                parentTask.addTask(moveTask);

                parentTask.addTask(new DefaultMeleeSkillTask(m_actionUnit, process));
            }
            yield return null;
        }
        else
        {
            yield break;
        }
    }

    protected IEnumerator artistDefineFlow(HeroicRushBuilder builder)
    {
        // Order here is layer change, builder task, layer restore, then speed restore.
        this.addTask(this.changeCutinSceneLayerFlow());

        this.addTask(builder.buildTask(m_actionUnit, m_triggeredSkill, m_zoomDistance, m_zoomInTime));

        this.addTask(this.changeBackLayerFlow());

        this.addTask(this.onExitFlow());

        yield return null;
    }

    protected IEnumerator defaultFlow()
    {
        BattleUnitData actionUnitData = m_actionUnit.GetComponent<BattleUnitData>();
        BattleUnitControl actionUnitControl = m_actionUnit.GetComponent<BattleUnitControl>();
        
        // camera zoom-in
        Vector3 zoomInPos= PriritraUtility.calculatePosIn2D(m_actionUnit,new Vector3(0,m_actionUnit.GetComponent<BattleUnitView>().getSize().y/2,0));

        // Layer change and zoom-in run in parallel.
        ParallelTasks zoomInTask = new ParallelTasks(m_monoClass);
        zoomInTask.addTask(this.changeCutinSceneLayerFlow());
        zoomInTask.addTask(new CameraZoomTask(m_dynamicCamera, zoomInPos, m_zoomDistance, m_zoomRotation, m_zoomInTime));
        this.addTask(zoomInTask);

        // The special animation, the effect and, for non-casters with a silhouette, the silhouette
        // start all run in parallel.
        ParallelTasks specialTask = new ParallelTasks(m_monoClass);
        UnitAnimationTask specialAnimationTask = new UnitAnimationTask(m_monoClass,
            m_actionUnit.GetComponent<AnimationPlayer>(), UnitAnimName.SPECIAL, heroicUnitAnimationFlow(m_actionUnit));
        specialTask.addTask(specialAnimationTask);

        specialTask.addTask(m_battleManager.GetComponent<HeroicRushCameraHandler>().generateSayaEffectTask(m_actionUnit, true));

        if (actionUnitData.attackType != Attack_Type.Caster && m_actionUnit.GetComponent<CharactorSilhouette>() != null)
        {
            specialTask.addTask(m_actionUnit.GetComponent<CharactorSilhouette>().startFlow());
        }
        this.addTask(specialTask);

        this.addTask(m_triggeredSkill.generatePreDamageSkillTask(m_actionUnit));

        // apply skill
        foreach (SkillProcess process in m_triggeredSkill.processList)
        {
            // Only DAMAGE_FX processes get an attack, each in its own LinkListTask so
            // defaultOneAttackFlow can add its steps to that chain; the cast expects these
            // processes to be DamageProcess.
            if (process.data.type == PROC_TYPE.DAMAGE_FX)
            {
                DamageProcess damageProcess = process as DamageProcess;
                LinkListTask oneAttackTask = new LinkListTask(m_monoClass);
                oneAttackTask.addTask(this.defaultOneAttackFlow(damageProcess, oneAttackTask));
                this.addTask(oneAttackTask);
            }
        }

        this.addTask(m_triggeredSkill.generatePostDamageSkillTask(m_actionUnit));

        // Stop battle speed lines and zoom out
        this.addTask(m_battleManager.GetComponent<HeroicRushCameraHandler>().stopSpeedLineFlow());

        // Queued whenever the component exists, including for casters whose silhouette start was
        // skipped above.
        if (m_actionUnit.GetComponent<CharactorSilhouette>() != null)
        {
            this.addTask(m_actionUnit.GetComponent<CharactorSilhouette>().stopFlow());
        }

        // The camera zooms back to the static camera's transform, then layers are restored, in
        // series, while the unit moves back in parallel.
        SeriesTasks zoomOutTask = new SeriesTasks(m_monoClass);
        zoomOutTask.addTask(new CameraZoomTask(m_dynamicCamera, m_battleManager.GetComponent<CameraHandler>().staticCamera.transform, m_zoomDistance, m_zoomRotation, m_zoomInTime));
        zoomOutTask.addTask(this.changeBackLayerFlow());

        ParallelTasks finishTask = new ParallelTasks(m_monoClass);
        finishTask.addTask(actionUnitControl.generateMoveBackTask());
        finishTask.addTask(zoomOutTask);
        this.addTask(finishTask);

        // Speed restore is queued last, after layers and camera are back.
        this.addTask(this.onExitFlow());

        yield return null;
    }

    /// <summary>
    /// Returns true at the first process with a non-empty target list; an empty process list gives
    /// false.
    /// </summary>
    protected bool hasTarget(GameObject actionUnit)
    {
        foreach (SkillProcess process in m_triggeredSkill.processList)
        {
            List<GameObject> targetList = process.getTargetList(actionUnit);

            if (targetList != null && targetList.Count > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Hides the battle UI, moves the projectile, every affected unit and the action unit to the
    /// cut-in layer with HP bars off, and records their layers for the restore.
    /// </summary>
    protected IEnumerator changeCutinSceneLayerFlow()
    {
        if (Service.Get<BattleService>().battleUI != null)
        {
            Service.Get<BattleService>().battleUI.hideUI();
        }

        // A new map each call, so only the latest call's layers are restored.
        m_originalLayerMap = new Dictionary<GameObject, PriritraLayer>();

        BattleUnitData unitData = m_actionUnit.GetComponent<BattleUnitData>();

        // The heroic projectile is used when set, else the normal one.
        GameObject projectileObj = unitData.heroicProjectile;
        if (projectileObj == null)
        {
            projectileObj = unitData.normalProjectile;
        }
        if (projectileObj != null)
        {
            m_originalLayerMap.Add(projectileObj, (PriritraLayer)m_actionUnit.layer);
            projectileObj.SetLayerRecursively(PriritraLayer.CutInScene);
        }

        foreach (GameObject unit in getAffectedUnit(m_actionUnit))
        {
            m_originalLayerMap.Add(unit, (PriritraLayer)unit.layer);
            unit.SetLayerRecursively(PriritraLayer.CutInScene);
            unit.GetComponent<BattleUnitView>().enableHPBar(false);
        }

        // Added only if the action unit was not among the targets, since Dictionary.Add throws on
        // a duplicate key, as with a self-targeting skill.
        if (!m_originalLayerMap.ContainsKey(m_actionUnit))
        {
            m_originalLayerMap.Add(m_actionUnit, (PriritraLayer)m_actionUnit.layer);
            m_actionUnit.SetLayerRecursively(PriritraLayer.CutInScene);
            m_actionUnit.GetComponent<BattleUnitView>().enableHPBar(false);
        }

        //hide all layer in static camera
        Camera staticCamera = m_battleManager.GetComponent<CameraHandler>().staticCamera;
        m_originStaticCameraCulling = staticCamera.cullingMask;
        // A mask of 0 makes the static camera render no layers.
        staticCamera.cullingMask = 0;

        yield return null;
    }

    protected IEnumerator changeBackLayerFlow()
    {
        //show all layer in static camera
        Camera staticCamera = m_battleManager.GetComponent<CameraHandler>().staticCamera;
        staticCamera.cullingMask = m_originStaticCameraCulling;

        // HP bars come back only for objects with a BattleUnitControl that are not KO, so units
        // knocked out during the skill keep theirs hidden.
        foreach (GameObject unit in m_originalLayerMap.Keys)
        {
            unit.SetLayerRecursively(m_originalLayerMap[unit]);
            if (unit.GetComponent<BattleUnitControl>() != null &&
                !unit.GetComponent<BattleUnitControl>().isKO())
            {
                unit.GetComponent<BattleUnitView>().enableHPBar(true);
            }
        }
        // Cleared, so a second restore changes no layers.
        m_originalLayerMap.Clear();

        if (Service.Get<BattleService>().battleUI != null)
        {
            Service.Get<BattleService>().battleUI.onHeroicRushFinished(m_actionUnit);
        }

        yield return null;
    }


    /// <summary>
    /// Union of targets over all processes in first-seen order, with duplicates dropped; Contains
    /// makes this quadratic in the target count.
    /// </summary>
    protected List<GameObject> getAffectedUnit(GameObject actionUnit)
    {
        List<GameObject> retList = new List<GameObject>();

        foreach (SkillProcess process in m_triggeredSkill.processList)
        {
            List<GameObject> targetList = process.getTargetList(actionUnit);

            if (targetList != null)
            {
                foreach (GameObject target in targetList)
                {
                    if (!retList.Contains(target))
                    {
                        retList.Add(target);
                    }
                }
            }
        }

        return retList;
    }

    /// <summary>
    /// Counts down the duration from playHeroicAnimation by each frame's delta time; 0.5 s at 60
    /// fps takes about 30 frames, and zero or less ends at once.
    /// </summary>
    protected IEnumerator heroicUnitAnimationFlow(GameObject actionUnit)
    {
        float duration = actionUnit.GetComponent<AnimationPlayer>().playHeroicAnimation();
        while (duration > 0)
        {
            duration -= Time.deltaTime;
            yield return null;
        }
    }
}
