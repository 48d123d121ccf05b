/*
 * Checks battle skills by casting their processes by hand in a quest's first wave: status effects
 * and how they tick, cure and get resisted, shields, reflect and leech, buffs and heals, revives,
 * the AI conditions, an AI event skill, and the skill description texts. EnterHeld enters the
 * quest and pauses battle control, so only what Cast and PassTurn step moves. Each process is
 * built from a ProcessData whose varList holds string fields, many written as values joined by
 * semicolons.
 */
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityEngine;
using Xunit;

public class SkillTests
{
    /// <summary>
    /// Player and Enemy give the unit in a slot of each side's list in the battle's unit handler.
    /// </summary>
    static GameObject Player(int i) { return Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>().playerUnitsList[i]; }
    static GameObject Enemy(int i) { return Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>().getUnitList(UNIT_SIDE.OPPONENT)[i]; }
    static BattleUnitData Data(GameObject unit) { return unit.GetComponent<BattleUnitData>(); }

    /// <summary>
    /// Builds process data from a type, a target type and the string fields the process classes
    /// read.
    /// </summary>
    static ProcessData Proc(PROC_TYPE type, int targetType, params string[] vars)
    {
        return new ProcessData { type = type, TargetType = targetType, varList = vars.ToList() };
    }

    /// <summary>Runs a process as a skill does: its task, to its end.</summary>
    static void Cast(SkillProcess process, GameObject owner)
    {
        Task task = process.generateTask(owner);
        task.Start();
        // The task is stepped at most 100 times, so a task that never ends cannot hang the test.
        for (int i = 0; i < 100 && task.isRunning; i++) EngineLoop.Step();
    }

    /// <summary>
    /// Runs the unit's over-time update on its BattleUnitControl, as when a turn passes, then two
    /// frames for it to finish; effect turns count down here.
    /// </summary>
    static void PassTurn(GameObject unit)
    {
        new Task(unit.GetComponent<BattleUnitControl>(), Data(unit).updateUnitStatusOverTimesFlow());
        World.Frames(2);
    }

    /// <summary>A quest's first wave, held still, for the skills to be cast by hand.</summary>
    static void EnterHeld()
    {
        BattleTests.EnterQuest(102);
        Service.Get<BattleService>().battleManager.GetComponent<BattleControl>().pause();
    }

    [Fact]
    public void ABurnTicksAtTheTurnsEndUntilItRunsOut_AndIsResistedAtFullResistance()
    {
        EnterHeld();
        GameObject enemy = Enemy(0);
        // The last field, 2;0, is traced by the asserts below: the burn survives one PassTurn and
        // is gone after the second.
        StatusFxProcess burn = new StatusFxProcess(Proc(PROC_TYPE.STATUS_FX, BattleUnitHandler.SINGLE_ENEMY, "burn", "100;0;5;0", "", "", "", "", "", "", "2;0"), Skill_Type.PASSIVE, 1);
        Cast(burn, Player(0));
        Assert.True(Data(enemy).isBurn);
        Assert.NotNull(enemy.transform.Find("FXw_BurnFx"));

        int hp = Data(enemy).currentHP;
        Data(enemy).triggerStatusOverTime(Trigger_Point.END_TURN);
        // The tick takes 5% of max HP, floored: an enemy with 1000 max HP would lose 50.
        Assert.Equal(hp - Mathf.FloorToInt(0.05f * Data(enemy).maxHp), Data(enemy).currentHP);
        PassTurn(enemy);
        Assert.True(Data(enemy).isBurn);
        PassTurn(enemy);
        Assert.False(Data(enemy).isBurn);
        Assert.Null(enemy.transform.Find("FXw_BurnFx"));

        // A resist of 1 on the burn slot, lasting 99, makes the next cast fail to apply.
        Data(enemy).DebuffResists[(int)Debuff_Type.BURN].addStatus(new OverTimeEffectData(null, 1f, 99, false, false));
        Cast(burn, Player(0));
        Assert.False(Data(enemy).isBurn);
    }

    [Fact]
    public void PoisonNeverKills_StunAndStatDebuffsLandAndAreCured()
    {
        EnterHeld();
        GameObject enemy = Enemy(0);
        // One process lays four effects, each a name then its values, with 3;0 last; injuray's 50
        // comes off ATK, and slow lands a DEX debuff.
        Cast(new StatusFxProcess(Proc(PROC_TYPE.STATUS_FX, BattleUnitHandler.SINGLE_ENEMY, "poison", "100;0;90;0", "stun", "100;0;0;0", "injuray", "100;0;50;0", "slow", "100;0;20;0", "3;0"), Skill_Type.PASSIVE, 1), Player(0));
        float atk = Data(enemy).ATK.getValue(null);
        Assert.True(Data(enemy).isPoisoned && Data(enemy).isStunned && Data(enemy).ATK.hasDebuff && Data(enemy).DEX.hasDebuff);
        Assert.Equal(Data(enemy).ATK.baseValue - 50, atk, 1);
        Data(enemy).triggerStatusOverTime(Trigger_Point.END_TURN);
        Data(enemy).triggerStatusOverTime(Trigger_Point.END_TURN);
        // Two ticks of 90% would go past zero, yet HP stops at 1.
        Assert.Equal(1, Data(enemy).currentHP);

        // Cast by another enemy on all its allies, the cure names poison, stun and injuray but not
        // slow, so the DEX debuff stays.
        Cast(new HealStatusFxProcess(Proc(PROC_TYPE.HEAL_STATUS, BattleUnitHandler.ALL_ALLIES, "poison", "stun", "injuray"), Skill_Type.PASSIVE, 1), Enemy(1));
        Assert.False(Data(enemy).isPoisoned || Data(enemy).isStunned || Data(enemy).ATK.hasDebuff);
        Assert.True(Data(enemy).DEX.hasDebuff);
    }

    [Fact]
    public void PoisonsPiledUpOverABattleTickAsOne()
    {
        EnterHeld();
        GameObject enemy = Enemy(0);
        StatusFxProcess poison = new StatusFxProcess(Proc(PROC_TYPE.STATUS_FX, BattleUnitHandler.SINGLE_ENEMY, "poison", "100;0;3;0", "", "", "", "", "", "", "99;0"), Skill_Type.PASSIVE, 1);
        // Seventeen casts pile up poisons, yet one end-of-turn tick takes a single 3% of max HP.
        for (int i = 0; i < 17; i++) Cast(poison, Player(0));
        int hp = Data(enemy).currentHP;
        Data(enemy).triggerStatusOverTime(Trigger_Point.END_TURN);
        Assert.Equal(hp - Mathf.FloorToInt(0.03f * Data(enemy).maxHp), Data(enemy).currentHP);
    }

    /// <summary>The failures that the game logs while the action runs.</summary>
    static string Failures(System.Action action)
    {
        System.IO.TextWriter console = System.Console.Out;
        System.IO.StringWriter log = new System.IO.StringWriter();
        System.Console.SetOut(log);
        try { action(); }
        finally { System.Console.SetOut(console); }
        // Console output is captured and always restored in finally; only lines starting with
        // [Exception] are kept, so an empty string means no failure was logged.
        return string.Join("\n", log.ToString().Split('\n').Where(line => line.StartsWith("[Exception]")));
    }

    [Fact]
    public void AStepWithoutItsValuesOrTurnsAppliesNothing()
    {
        EnterHeld();
        GameObject player = Player(0), enemy = Enemy(0);
        StatusFxProcess noTurns = new StatusFxProcess(Proc(PROC_TYPE.STATUS_FX, BattleUnitHandler.SINGLE_ENEMY, "poison", "100;0;3;0"), Skill_Type.PASSIVE, 1);
        // Without the turns field generateTask returns null and nothing is applied.
        Assert.Null(noTurns.generateTask(player));
        Assert.False(Data(enemy).isPoisoned);

        Assert.Equal("", Failures(() =>
        {
            // Each process gets no fields at all; the assert needs all five casts to log no
            // exception.
            Cast(new StatusFxProcess(Proc(PROC_TYPE.STATUS_FX, BattleUnitHandler.ALL_ALLIES), Skill_Type.PASSIVE, 1), player);
            Cast(new StatusResistanceFxProcess(Proc(PROC_TYPE.STATUS_RESISTANCE_FX, BattleUnitHandler.ALL_ALLIES), Skill_Type.PASSIVE, 1), player);
            Cast(new DmgReductionProcess(Proc(PROC_TYPE.DMG_REDUCTION, BattleUnitHandler.ALL_ALLIES), Skill_Type.PASSIVE, 1), player);
            Cast(new LeechMpFxProcess(Proc(PROC_TYPE.LEECH_MP_FX, BattleUnitHandler.SELF), Skill_Type.PASSIVE, 1), player);
            Cast(new ShieldFxProcess(Proc(PROC_TYPE.SHIELD_FX, BattleUnitHandler.SELF), Skill_Type.PASSIVE, 1), player);
        }));
    }

    [Fact]
    public void AShieldTakesAHitUntilItBreaks()
    {
        EnterHeld();
        GameObject player = Player(2);
        Cast(new ShieldFxProcess(Proc(PROC_TYPE.SHIELD_FX, BattleUnitHandler.SELF, "150;0", "0;0", "5", "1", "3;0"), Skill_Type.PASSIVE, 1), player);
        int hp = Data(player).currentHP;
        // With these fields the first hit at 1x is taken whole by the shield, and the second
        // empties the shield group.
        int taken = Enemy(0).GetComponent<BattleUnitControl>().dealDamage(player, 1f, false);
        Assert.Equal(0, taken);
        Assert.Equal(hp, Data(player).currentHP);
        Assert.False(Data(player).getStatusOverTimeGroup<ShieldGroup>().isEmpty);
        Enemy(0).GetComponent<BattleUnitControl>().dealDamage(player, 1f, false);
        Assert.True(Data(player).getStatusOverTimeGroup<ShieldGroup>().isEmpty);
    }

    [Fact]
    public void ReflectHurtsTheAttackerAndLeechHealsTheStriker()
    {
        EnterHeld();
        GameObject player = Player(2), enemy = Enemy(0);
        Cast(new ReflectFxProcess(Proc(PROC_TYPE.REFLECT_FX, BattleUnitHandler.SELF, "50;0", "", "100;0", "3;0"), Skill_Type.PASSIVE, 1), player);
        int enemyHp = Data(enemy).currentHP;
        int taken = enemy.GetComponent<BattleUnitControl>().dealDamage(player, 1f, false);
        // Reflect's 50 sends back half the damage, floored: 81 taken costs the attacker 40.
        Assert.Equal(enemyHp - Mathf.FloorToInt(taken * 0.5f), Data(enemy).currentHP);

        Cast(new LeechHpFxProcess(Proc(PROC_TYPE.LEECH_HP_FX, BattleUnitHandler.SELF, "50;0", "100;0", "3;0"), Skill_Type.PASSIVE, 1), player);
        int hp = Data(player).currentHP;
        int made = player.GetComponent<BattleUnitControl>().dealDamage(enemy, 1f, false);
        // Leech heals half the damage dealt, floored, and never past max HP.
        Assert.Equal(Mathf.Min(Data(player).maxHp, hp + Mathf.FloorToInt(made * 0.5f)), Data(player).currentHP);
    }

    [Fact]
    public void ABuffRaisesAStatForItsTurns_AHealRestoresHp()
    {
        EnterHeld();
        GameObject player = Player(0);
        float atk = Data(player).ATK.getValue(null);
        Cast(new BuffFxProcess(Proc(PROC_TYPE.BUFF_FX, BattleUnitHandler.SELF, "atk", "50;0", "", "", "", "", "", "", "1;0"), Skill_Type.PASSIVE, 1), player);
        // The 50 adds half of the base ATK to its current value; after one PassTurn the buff is
        // gone.
        Assert.Equal(atk + Data(player).ATK.baseValue * 0.5f, Data(player).ATK.getValue(null), 1);
        PassTurn(player);
        Assert.Equal(atk, Data(player).ATK.getValue(null), 1);

        // setHP takes a share of max HP; at half, the heal can add its full 100.
        Data(player).setHP(0.5f);
        int hp = Data(player).currentHP;
        Cast(new RecoverFxProcess(Proc(PROC_TYPE.RECOVER_FX, BattleUnitHandler.ALL_ALLIES, "100;0", "100;0", "", "", "", "", "0;0"), Skill_Type.PASSIVE, 1), Player(1));
        Assert.Equal(hp + 100, Data(player).currentHP);
    }

    [Fact]
    public void AReviveRaisesAFallenAlly_OrSpawnsAnotherMonsterInItsSlot()
    {
        EnterHeld();
        GameObject fallen = Player(0);
        Data(fallen).setHP(0f);
        Cast(new ReviveFxProcess(Proc(PROC_TYPE.REVIVE_FX, BattleUnitHandler.KO_ALLIES, "50;0", "0;0", "0", "100;0"), Skill_Type.PASSIVE, 1), Player(1));
        // Reviving with 50 brings the fallen ally back at half its HP.
        Assert.Equal(0.5f, Data(fallen).HPPercent, 2);

        GameObject harpy = Enemy(0);
        Data(harpy).setHP(0f);
        // A non-zero third field names a unit to spawn; 5003 takes the harpy's place at formation
        // index 0, alive.
        Cast(new ReviveFxProcess(Proc(PROC_TYPE.REVIVE_FX, BattleUnitHandler.KO_ALLIES, "50;0", "0;0", "5003", "100;0"), Skill_Type.PASSIVE, 1), Enemy(1));
        GameObject imp = Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>().getUnitFromFormationIndex(UNIT_SIDE.OPPONENT, 0);
        Assert.Equal(5003u, Data(imp).unitData.unit.ID);
        Assert.False(Data(imp).isKOed);
    }

    /// <summary>
    /// The index and target default to -1 and null for the conditions that do not read them.
    /// </summary>
    static bool Pass(AICondition condition, GameObject owner, int turn, int index = -1, GameObject target = null)
    {
        return condition.isConditionPass(owner, turn, index, target);
    }

    /// <summary>
    /// Builds condition data holding only valueX, the one field these conditions are given.
    /// </summary>
    static UnitAIConditionData X(string value) { return new UnitAIConditionData { valueX = value }; }

    [Fact]
    public void EachAIConditionKeepsItsRule()
    {
        EnterHeld();
        GameObject owner = Enemy(0);
        BattleControl control = Service.Get<BattleService>().battleManager.GetComponent<BattleControl>();
        Assert.True(Pass(new TurnXCondition(X("2")), owner, 2) && !Pass(new TurnXCondition(X("2")), owner, 3));
        // EveryXTurn with 3 passes on turn 6 but not on 0 or 4, so turn zero never counts.
        Assert.True(Pass(new EveryXTurnCondition(X("3")), owner, 6) && !Pass(new EveryXTurnCondition(X("3")), owner, 0) && !Pass(new EveryXTurnCondition(X("3")), owner, 4));

        Data(owner).setHP(0.4f);
        Assert.True(Pass(new HPLowerThanXCondition(X("50")), owner, 1) && !Pass(new HPHigherThanXCondition(X("80")), owner, 1));
        // At 40% HP the owner is under 50 and not over 80; with index 1 the condition reads
        // another unit, whose HP is over 80.
        Assert.True(Pass(new HPHigherThanXCondition(X("80")), owner, 1, 1) && !Pass(new HPLowerThanXCondition(X("50")), owner, 1, 1));

        TargetOnStatusXCondition onStatus = new TargetOnStatusXCondition(X("burn;stun"));
        Assert.False(Pass(onStatus, owner, 1, 1));
        Data(Enemy(1)).addStatusOverTime<StunGroup>(new OverTimeEffectData(null, 2));
        // A stun on Enemy(1) alone is enough to pass burn;stun with index 1.
        Assert.True(Pass(onStatus, owner, 1, 1));

        CastedSkillXCondition casted = new CastedSkillXCondition(X("501;502"));
        control.addSkillToSkillCastedList(501);
        Assert.False(Pass(casted, owner, 1));
        control.resetSkillCastedList();
        control.addSkillToSkillCastedList(502);
        // 501 alone does not meet 501;502, while 502 alone, after the list is reset, does.
        Assert.True(Pass(casted, owner, 1));
        casted.reset();
        // reset on the condition makes it fail again with 502 still listed.
        Assert.False(Pass(casted, owner, 1));

        XTimeOfComboCastedCondition combos = new XTimeOfComboCastedCondition(X("2"));
        control.comboCastedCount = 1;
        Assert.False(Pass(combos, owner, 1));
        control.comboCastedCount = 2;
        Assert.True(Pass(combos, owner, 1));

        TargetIsKilledCondition killed = new TargetIsKilledCondition(X(""));
        // It passes for Enemy(1) given as target with index 1, but not for the owner, and not
        // without a target.
        Assert.True(Pass(killed, owner, 1, 1, Enemy(1)) && !Pass(killed, owner, 1, 1, Enemy(0)) && !Pass(killed, owner, 1));
        DodgedAnAttackCondition dodged = new DodgedAnAttackCondition(X(""));
        Assert.False(Pass(dodged, owner, 1));
        Data(owner).dodgedAnAttack = true;
        Assert.True(Pass(dodged, owner, 1));
    }

    [Fact]
    public void AnEventAIInsertsItsSkill_AFallenGoblinExplodes()
    {
        // The battle is not held here, so it runs as in play.
        BattleTests.EnterQuest(102);
        GameObject goblin = Enemy(1);
        Data(Enemy(0)).setHP(0f);
        int[] hp = Enumerable.Range(0, 3).Select(i => Data(Player(i)).currentHP).ToArray();
        // The first enemy is KOed and the goblin left at 1% of its HP, so the hit of 5 kills it.
        Data(goblin).setHP(0.01f);
        Player(0).GetComponent<BattleUnitControl>().dealDamage(goblin, 5f, false);
        // Up to 600 steps run until every player has lost HP to the explosion.
        for (int i = 0; i < 600 && Enumerable.Range(0, 3).All(p => Data(Player(p)).currentHP == hp[p]); i++) EngineLoop.Step();
        Assert.True(Enumerable.Range(0, 3).All(p => Data(Player(p)).currentHP < hp[p]));
        Assert.True(Data(goblin).isKOed);
    }

    [Fact]
    public void SkillTextsFillTheirDescriptionsWithTheLevelsValues()
    {
        World.Boot();
        // Each description fills its placeholders from the skill's level-1 values.
        Assert.Equal("Strikes an enemy twice for 150% of attack; may burn it (80% chance).", Text(101, 1));
        Assert.Equal("Heals all allies for 200 HP and cures their statuses.", Text(141, 1));
        Assert.Equal("Below half HP: heals 150 HP and raises a 200 HP shield.", Text(122, 1));
        Assert.Equal("Drains 20 HP on attack; combo cooldown -20%.", Text(113, 1));
        Assert.Equal("Hits all enemies for 100%, draining 5% of their HP.", Text(131, 1));
        Assert.Equal("Attack +10%, critical chance +5%; may ignore energy fields (50%).", Text(102, 1));
    }

    /// <summary>
    /// Parses a skill object at the given level with a null second argument and returns its filled
    /// description.
    /// </summary>
    static string Text(uint skillId, int level)
    {
        return new SkillDataParser(new UnitSkillObject(skillId, level), null).GetProcessedValue();
    }
}
