using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using EvbeDor.Analytics;
using UnityEngine;

/// <summary>
/// A state of the battle: a queue of steps on the battle manager, which hands over to the next state by adding it to
/// BattleControl.battleTask. The battle UI's input reaches the running state; a state ignores what it does not use.
/// </summary>
public class StateTask : LinkListTask
{
    public const int GOLD_PER_STAGE = 100, EXP_PER_STAGE = 60;

    protected GameObject m_battleManager;
    protected BattleControl m_battleControl;
    protected BattleUnitHandler m_unitHandler;
    protected TerrainHandler m_terrainHandler;
    protected StageHandler m_stageHandler;

    public StateTask(GameObject battleManager) : base(battleManager.GetComponent<BattleControl>())
    {
        m_battleManager = battleManager;
        m_battleControl = battleManager.GetComponent<BattleControl>();
        m_unitHandler = battleManager.GetComponent<BattleUnitHandler>();
        m_terrainHandler = battleManager.GetComponent<TerrainHandler>();
        m_stageHandler = battleManager.GetComponent<StageHandler>();
    }

    public virtual void onProceedButtonClicked() { }
    public virtual void onPlayerAvatarPushed(GameObject playerUnit) { }
    public virtual void onTryHeroicRush(GameObject playerUnit) { }
    public virtual void onPlayerHeroicRushTriggered(GameObject playerUnit) { }
    public virtual void onPassiveSkillTriggered(Task passiveSkillTask) { }
    public virtual void onEpicDeathTriggered(Task epicDeathTask) { }
    public virtual void onPlayerKO(GameObject playerUnit) { }
    public virtual void onAutoButtonClicked() { }
    public virtual void onTimeOut() { }

    /// <summary>The skills the units' AI casts as the wave starts, ahead of everything queued.</summary>
    protected void initWaveStartSkills()
    {
        foreach (GameObject unit in m_unitHandler.allUnitsList.Where(unit => unit != null))
        {
            PassiveSkillTask task = unit.GetComponent<BattleUnitControl>().generateWaveStartAction();
            if (task != null)
            {
                onPassiveSkillTriggered(task);
            }
        }
    }

    /// <summary>
    /// The quest is won: its result (stars for the units still standing, gold and experience for each stage, its dungeon's
    /// or vortex's loot) goes into the player, with the player's and the units' experience, and the reward screen shows it.
    /// </summary>
    protected IEnumerator battleCompletedFlow()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        BattleData battle = player.GetBattleData();
        int stages = m_stageHandler.stageCount;
        int fallen = m_unitHandler.playerUnitsList.Count(unit => unit.GetComponent<BattleUnitData>().isKOed);
        StageResult result = new StageResult { qid = battle.qid, victory = true, stars = Mathf.Max(1, 3 - fallen), gold = GOLD_PER_STAGE * stages, exp = EXP_PER_STAGE * stages };
        battle.result = result;
        battle.resumeData = null;
        player.RecordQuestCleared(battle.qid, result.stars);
        player.GiveReward(MDailyLoginReward.DailyLoginRewardType.Gold, (uint)result.gold);
        int level = player.level;
        player.exp += result.exp;
        player.SetConfiguration();
        MLevelStats mission = battle.GetLevelStats();
        AnalyticsManager.trackMissionExit(battle.qid, true, (uint)result.gold);
        MDungeonData dungeon = GameUtility.GetDungeonData(battle.qid);
        player.GiveBattleLoot(result);
        AnalyticsManager.TrackDungeonComplete(dungeon != null && dungeon.IsElite() ? "Elite" : "Normal", battle.qid.ToString());
        AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.BATTLE, TrackingConstants.RESOURCE_TYPE.GOLD, result.gold, false, true, mission);
        if (player.level > level)
        {
            AnalyticsManager.trackPlayerLevelUp(true, mission, player.GetCurrentLeaderUnit().unit_id, player.level);
        }
        foreach (GameObject unit in m_unitHandler.playerUnitsList)
        {
            unit.GetComponent<BattleUnitData>().unitData.playerUnit.AddExp(result.exp);
        }
        Service.Get<UnitAssetService>().releaseBattleAssets();
        yield return null;
        Service.Get<SceneService>().LoadScene(SceneService.BATTLE_REWARD_SCENE);
    }
}

/// <summary>The player's queued actions in a wave (combos, heroic rushes, passive skills), played before the next unit's turn.</summary>
public class PlayerActionTask : LinkListTask
{
    public PlayerActionTask(GameObject battleManager) : base(battleManager.GetComponent<BattleControl>())
    {
    }
}

/// <summary>A unit's normal attack on its target: to it and strike (or shoot from its place), then back.</summary>
public class NormalAttackTask : UnitActionTask
{
    public NormalAttackTask(GameObject battleManager, GameObject actionUnit) : base(battleManager, actionUnit)
    {
        this.addTask(this.onEnterFlow());
    }

    protected virtual IEnumerator onEnterFlow()
    {
        BattleUnitControl control = m_unitObject.GetComponent<BattleUnitControl>();
        BattleUnitData data = m_unitObject.GetComponent<BattleUnitData>();
        List<GameObject> targetList = m_managerObject.GetComponent<BattleUnitHandler>().getTarget(m_unitObject, BattleUnitHandler.SINGLE_ENEMY);
        if (control.isKO() || data.isStunned || targetList.Count == 0)
        {
            yield break;
        }
        OneAttack oneAttack = new OneAttack(m_unitObject, targetList[0], data.elementType);
        this.addTask(control.waitForMoveBackFinishFlow());
        if (data.attackType == Attack_Type.Caster)
        {
            this.addTask(new NormalRangeTask(oneAttack));
        }
        else
        {
            this.addTask(control.generateMoveInTask(targetList));
            this.addTask(new NormalMeleeTask(oneAttack));
            this.addTask(control.moveBackFlow());
        }
        yield return null;
    }
}

/// <summary>Waits some seconds of battle time.</summary>
public class DelayTask : Task
{
    public DelayTask(float seconds) : base(Service.Get<BattleService>(), delayFlow(seconds), false)
    {
    }

    protected static IEnumerator delayFlow(float seconds)
    {
        for (float time = 0; time < seconds; time += Time.deltaTime)
        {
            yield return null;
        }
    }
}

/// <summary>Plays an effect (a copy of its prefab) at a place for a moment.</summary>
public class EffectTask : Task
{
    public const float EFFECT_TIME = 0.3f;

    public EffectTask(GameObject owner, GameObject prefab, Vector3 position, bool followOwner = true)
        : base(owner.GetComponent<MonoBehaviour>(), effectFlow(owner, prefab, position, followOwner), false)
    {
    }

    protected static IEnumerator effectFlow(GameObject owner, GameObject prefab, Vector3 position, bool followOwner)
    {
        if (prefab == null)
        {
            yield break;
        }
        GameObject effect = Object.Instantiate(prefab, position, Quaternion.identity) as GameObject;
        for (float time = 0; time < EFFECT_TIME; time += Time.deltaTime)
        {
            if (followOwner && owner != null)
            {
                effect.transform.position = owner.transform.position;
            }
            yield return null;
        }
        Object.Destroy(effect);
    }
}

/// <summary>A unit's animation, played by its flow.</summary>
public class UnitAnimationTask : Task
{
    public UnitAnimationTask(MonoBehaviour monoClass, AnimationPlayer player, UnitAnimName animName, IEnumerator animationFlow)
        : base(monoClass, playFlow(player, animName, animationFlow), false)
    {
    }

    protected static IEnumerator playFlow(AnimationPlayer player, UnitAnimName animName, IEnumerator animationFlow)
    {
        player.play(animName, false);
        yield return animationFlow;
    }
}

/// <summary>A number jumping up from a unit for a moment: damage, heals, MP.</summary>
public class JumpingNumberTask : Task
{
    public const float SHOW_TIME = 0.5f;

    public JumpingNumberTask(GameObject unit, JumpingNumType type, int value)
        : base(unit.GetComponent<MonoBehaviour>(), showFlow(unit, NumberText(type, value)), false)
    {
    }

    public static string NumberText(JumpingNumType type, int value)
    {
        switch (type)
        {
            case JumpingNumType.RECOVER_HP: return "+" + value;
            case JumpingNumType.RECOVER_MP: return "MP +" + value;
            case JumpingNumType.MP_BURN: return "MP -" + value;
            case JumpingNumType.REFLECT: return "reflect -" + value;
            default: return "-" + value;
        }
    }

    public static IEnumerator showFlow(GameObject unit, string text)
    {
        D.Log("[Battle] " + unit.name + " " + text);
        GameObject jumping = unit.AddChild("Jumping");
        jumping.AddLabel("Label", text);
        for (float time = 0; time < SHOW_TIME; time += Time.deltaTime)
        {
            yield return null;
        }
        Object.Destroy(jumping);
    }
}

/// <summary>A word jumping up from a unit for a moment: a shield absorbing, a dodge, a critical hit.</summary>
public class JumpingTextTask : Task
{
    public JumpingTextTask(GameObject unit, JumpingTextType type)
        : base(unit.GetComponent<MonoBehaviour>(), JumpingNumberTask.showFlow(unit, type.ToString()), false)
    {
    }
}

/// <summary>Moves the battle camera toward a point (or a camera's place), at a distance, over some time.</summary>
public class CameraZoomTask : Task
{
    public CameraZoomTask(GameObject camera, Vector3 target, float distance, float rotation, float time)
        : base(Service.Get<BattleService>(), zoomFlow(camera, target + new Vector3(0f, 0f, -distance), time), false)
    {
    }

    public CameraZoomTask(GameObject camera, Transform target, float distance, float rotation, float time)
        : base(Service.Get<BattleService>(), zoomFlow(camera, target.position, time), false)
    {
    }

    protected static IEnumerator zoomFlow(GameObject camera, Vector3 destination, float duration)
    {
        Vector3 start = camera.transform.position;
        for (float time = 0; time < duration; time += Time.deltaTime)
        {
            camera.transform.position = Vector3.Lerp(start, destination, time / duration);
            yield return null;
        }
        camera.transform.position = destination;
    }
}

/// <summary>Keeps the battle camera on a unit while another task (its move) runs.</summary>
public class CameraFollowTask : Task
{
    public CameraFollowTask(GameObject camera, GameObject unit, Task followedTask, float distance)
        : base(Service.Get<BattleService>(), followFlow(camera, unit, followedTask, distance), false)
    {
    }

    protected static IEnumerator followFlow(GameObject camera, GameObject unit, Task followedTask, float distance)
    {
        yield return null;
        while (followedTask.isRunning)
        {
            camera.transform.position = unit.transform.position + new Vector3(0f, 0f, -distance);
            yield return null;
        }
    }
}

/// <summary>A melee strike: the attack animation, the hit landing as it ends.</summary>
public class NormalMeleeTask : Task
{
    public NormalMeleeTask(OneAttack oneAttack) : base(oneAttack.attacker.GetComponent<BattleUnitControl>(), strikeFlow(oneAttack), false)
    {
    }

    protected static IEnumerator strikeFlow(OneAttack oneAttack)
    {
        yield return oneAttack.attacker.GetComponent<AnimationPlayer>().playAttackAnimationFlow(true);
        oneAttack.hit();
    }
}

/// <summary>A shot: the attack animation, then the unit's orb flies to the target and strikes.</summary>
public class NormalRangeTask : Task
{
    public NormalRangeTask(OneAttack oneAttack) : base(oneAttack.attacker.GetComponent<BattleUnitControl>(), shootFlow(oneAttack), false)
    {
    }

    protected static IEnumerator shootFlow(OneAttack oneAttack)
    {
        yield return oneAttack.attacker.GetComponent<AnimationPlayer>().playAttackAnimationFlow(true);
        GameObject orb = oneAttack.attacker.GetComponent<BattleUnitData>().normalProjectile;
        if (orb != null)
        {
            yield return orb.GetComponent<MagicOrb>().generateMovementTask(new List<GameObject> { oneAttack.target }).UntilDone;
            orb.transform.position = oneAttack.attacker.transform.position;
        }
        oneAttack.hit();
    }
}

/// <summary>A damage step of a skill, struck in melee: the attack animation, then the step's hits.</summary>
public class DefaultMeleeSkillTask : Task
{
    public DefaultMeleeSkillTask(GameObject actionUnit, DamageProcess process) : base(actionUnit.GetComponent<BattleUnitControl>(), skillFlow(actionUnit, process), false)
    {
    }

    protected static IEnumerator skillFlow(GameObject actionUnit, DamageProcess process)
    {
        yield return actionUnit.GetComponent<AnimationPlayer>().playAttackAnimationFlow(false);
        yield return process.generateTask(actionUnit).UntilDone;
    }
}

/// <summary>A damage step of a skill, cast from range: the attack animation, the orb's flight, then the step's hits.</summary>
public class DefaultRangeSkillTask : Task
{
    public DefaultRangeSkillTask(GameObject actionUnit, DamageProcess process, bool zoomIn, bool zoomOut, float zoomDistance)
        : base(actionUnit.GetComponent<BattleUnitControl>(), skillFlow(actionUnit, process), false)
    {
    }

    protected static IEnumerator skillFlow(GameObject actionUnit, DamageProcess process)
    {
        yield return actionUnit.GetComponent<AnimationPlayer>().playAttackAnimationFlow(true);
        GameObject orb = actionUnit.GetComponent<BattleUnitData>().normalProjectile;
        List<GameObject> targetList = process.getTargetList(actionUnit);
        if (orb != null && targetList.Count > 0)
        {
            yield return orb.GetComponent<MagicOrb>().generateMovementTask(targetList).UntilDone;
            orb.transform.position = actionUnit.transform.position;
        }
        yield return process.generateTask(actionUnit).UntilDone;
    }
}
