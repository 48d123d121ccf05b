/*
 * End-to-end battle tests that boot the whole game in the World harness, drive it by taps and
 * engine steps, and read the outcome back through services, components and the player's saved
 * data. Most tests start from EnterQuest, which brings a fresh player from the map into a quest's
 * first fighting wave; Run then steps the engine until a condition holds or a frame budget is
 * spent. Control and Units look up the battle manager on each use, because a retry or a resume
 * builds a new one and the tests compare against old instances.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvbeDor;
using UnityEngine;
using Xunit;

public class BattleTests
{
    /// <summary>
    /// Read anew on every use: a retry or a resumed quest creates another battle manager, and a
    /// reference kept from before would point at the lost one.
    /// </summary>
    static BattleControl Control
    {
        get { return Service.Get<BattleService>().battleManager.GetComponent<BattleControl>(); }
    }

    static BattleUnitHandler Units
    {
        get { return Service.Get<BattleService>().battleManager.GetComponent<BattleUnitHandler>(); }
    }

    static BattleUnitData Data(GameObject unit)
    {
        return unit.GetComponent<BattleUnitData>();
    }

    /// <summary>A new player with the Knight in the squad enters a quest from the map, until its first wave fights.</summary>
    public static void EnterQuest(uint questId, bool cleared = false, System.Action beforeBoot = null)
    {
        World.Reset();
        beforeBoot?.Invoke();
        World.Start();
        World.Frames(1);
        Random.seed = 7;
        GamePlayer player = GameUtility.GetGamePlayer();
        player.AddUnit(1, true, true, false);
        player.m_curNormalNode = (int)questId;
        // A cleared quest is recorded before the map is entered; tests that need the later waves,
        // rewards or resume use it.
        if (cleared)
        {
            player.RecordQuestCleared(questId, 1);
        }
        Service.Get<SceneService>().EnterMainScreen(false);
        World.Tap("QuestNode" + questId);
        World.Tap("StartBattleButton");
        // Returns once the controller's state is a PVECombatFlowStateTask, the point where the
        // first wave can act.
        World.RunUntil(() => Control.currentState is PVECombatFlowStateTask);
    }

    [Fact]
    public void AUnitWhoseBundleWasDownloadedFightsAsItsPrefab_AnotherAsAPlaceholder()
    {
        EnterQuest(101, false, () =>
        {
            // Only unit 11 gets a bundle file under the DLC path, so unit 12 has nothing
            // downloaded and must fall back to a placeholder.
            string bundle = LocalPath.DLCPath + "sd/du/k11.assetbundle";
            Directory.CreateDirectory(Path.GetDirectoryName(bundle));
            // The look's prefab carries a sprite, which a placeholder has not.
            File.WriteAllText(bundle, "{\"main\":\"p11\",\"assets\":{\"p11\":{\"type\":\"GameObject\",\"components\":[\"UnityEngine.SpriteRenderer, UnityEngine\"]},\"t11\":{\"type\":\"Texture\"},\"o11\":{\"type\":\"Texture\"}}}");
        });
        // Finds the player unit by unit_id and returns its "Model" child; First throws if no squad
        // unit has that id.
        Transform Model(uint unitId) => Units.playerUnitsList.First(u => Data(u).unitData.playerUnit.unit_id == unitId).transform.Find("Model");
        Assert.NotNull(Model(11).GetComponent<SpriteRenderer>());
        Assert.Null(Model(12).GetComponent<SpriteRenderer>());
    }

    /// <summary>
    /// Steps the engine at most frames times and stops early once done holds; the assert re-checks
    /// done, so a spent budget fails with this message rather than passing silently.
    /// </summary>
    static void Run(System.Func<bool> done, int frames = 5000)
    {
        for (int i = 0; i < frames && !done(); i++) EngineLoop.Step();
        Assert.True(done(), "the battle did not get there");
    }

    [Fact]
    public void UnitsActInDexOrderAndAttackTheFrontOpponent()
    {
        EnterQuest(101);
        // The turn order is taken before the battle runs, so it can be compared with what actually
        // happens.
        List<GameObject> order = Control.generateUnitForOneTurn();
        List<GameObject> acted = new List<GameObject>();
        Run(() =>
        {
            // A unit is recorded on the first frame it is seen in the ATTACK animation, so acted
            // lists the attackers in the order they started.
            foreach (GameObject unit in Units.allUnitsList.Where(u => u.GetComponent<AnimationPlayer>().current == UnitAnimName.ATTACK && !acted.Contains(u)))
                acted.Add(unit);
            // Stops at the second turn or when the wave is wiped out; either way the first turn's
            // attacks are over.
            return Control.turn >= 2 || Units.areAllUnitsInKOState(UNIT_SIDE.OPPONENT);
        });
        // acted must match the start of order: if the wave falls after two attackers, only order's
        // first two are compared.
        Assert.Equal(order.Take(acted.Count), acted);
        // The order's DEX values must be non-increasing, for example 30, 25, 25, 10.
        Assert.True(order.Select(u => Data(u).DEX.getValue(null)).SequenceEqual(order.Select(u => Data(u).DEX.getValue(null)).OrderByDescending(d => d)));
        // The front opponent, index 0, must have lost HP.
        Assert.True(Data(Units.getUnitList(UNIT_SIDE.OPPONENT)[0]).currentHP < Data(Units.getUnitList(UNIT_SIDE.OPPONENT)[0]).maxHp);
    }

    [Fact]
    public void ThreeTappedAvatarsFormACombo_TwoFirstOfOneElementGiveDefence()
    {
        EnterQuest(101);
        List<GameObject> squad = Units.playerUnitsList;
        // Stats are read before the combo so its effect can be measured as a difference.
        float[] def = squad.Select(u => Data(u).DEF.getValue(null)).ToArray();
        float[] atk = squad.Select(u => Data(u).ATK.getValue(null)).ToArray();
        World.Tap("Avatar0");
        World.Tap("Avatar1");
        // Two tapped avatars form no combo yet; the third tap forms exactly one.
        Assert.Empty(((PVEControl)Control).formedComboList);
        World.Tap("Avatar2");
        Assert.Single(((PVEControl)Control).formedComboList);
        // Waits until the combo has been spent and the first unit's DEF has risen.
        Run(() => ((PVEControl)Control).formedComboList.Count == 0 && Data(squad[0]).DEF.getValue(null) > def[0]);
        for (int i = 0; i < 3; i++)
        {
            // Each DEF rises by 20% of its base value, so a base of 50 adds 10, compared to two
            // decimal places; ATK must not change.
            Assert.Equal(def[i] + Data(squad[i]).DEF.baseValue * 0.2f, Data(squad[i]).DEF.getValue(null), 2);
            Assert.Equal(atk[i], Data(squad[i]).ATK.getValue(null));
        }
        Assert.Equal(1, Control.comboCastedCount);
    }

    [Fact]
    public void AClearedWaveLeadsOnToTheNextStageAndTheLastToTheRewards()
    {
        EnterQuest(101, true);
        World.Tap("AutoButton");
        // Kept to check that the first wave's unit is gone once the next stage starts.
        GameObject firstHarpy = Units.getUnitList(UNIT_SIDE.OPPONENT)[0];
        // Gold before the battle, so the reward can be checked as an exact increase.
        int gold = GameUtility.GetGamePlayer().Gold;
        StateTask firstWave = Control.currentState;
        // A new stage shows as a PVECombatFlowStateTask instance different from the first wave's.
        Run(() => Control.currentState is PVECombatFlowStateTask && Control.currentState != firstWave);
        // The stage index counts from zero, so 1 is the second stage.
        Assert.Equal(1, Service.Get<BattleService>().battleManager.GetComponent<StageHandler>().currentStageIndex);
        // == rather than Assert.Null: a destroyed Unity object compares equal to null while the C#
        // reference is still set.
        Assert.True(firstHarpy == null);
        Assert.Equal(2, Units.getUnitList(UNIT_SIDE.OPPONENT).Count(u => !Data(u).isKOed));

        Run(() => Service.Get<SceneService>().CurrentScene == SceneService.BATTLE_REWARD_SCENE);
        StageResult result = GameUtility.GetGamePlayer().GetBattleData().result;
        Assert.True(result.victory);
        // Three stages' worth at least, so the quest has three stages each paying GOLD_PER_STAGE
        // or more.
        Assert.True(result.gold >= 3 * StateTask.GOLD_PER_STAGE);
        Assert.Equal(gold + result.gold, GameUtility.GetGamePlayer().Gold);
        // The map's current node moves on to the next quest, 101 to 102.
        Assert.Equal(102, GameUtility.GetGamePlayer().m_curNormalNode);
    }

    [Fact]
    public void AWonQuestGivesItsDungeonsLoot_ItemsToTheInventoryAndUnitsAsShards()
    {
        EnterQuest(101, true);
        GamePlayer player = GameUtility.GetGamePlayer();
        int items = player.GetItemAmount(2101);
        // Every opponent is left at 1% HP, so auto play wins each wave quickly; the larger budget
        // covers all waves and the reward scene.
        foreach (GameObject unit in Units.getUnitList(UNIT_SIDE.OPPONENT)) Data(unit).setHP(0.01f);
        World.Tap("AutoButton");
        Run(() => Service.Get<SceneService>().CurrentScene == SceneService.BATTLE_REWARD_SCENE, 20000);
        // Item 2101 goes to the inventory, one more than before.
        Assert.Equal(items + 1, player.GetItemAmount(2101));
        Unit shards = player.GetAllUnits().Values.Single(u => u.unit_id == 301);
        // Unit 301 is not owned after the win; it comes as 3 shards and is also listed in the
        // result's loot.
        Assert.False(shards.is_aquired);
        Assert.Equal(3, shards.shards);
        Assert.Contains(player.GetBattleData().result.loot, row => row.ItemId == 301 && row.Amount == 3);
    }

    [Fact]
    public void AQuestCostsItsEnergy_OneThePlayerHasNotTheEnergyForIsRefused()
    {
        EnterQuest(101);
        GamePlayer player = GameUtility.GetGamePlayer();
        // Entering quest 101 has cost 3 energy.
        Assert.Equal(player.GetMaxEnergy() - 3, player.GetCurrentEnergy());
        // Leaves exactly 2 energy, less than the 3 the quest costs.
        player.SpendEnergy(player.GetCurrentEnergy() - 2);
        Service.Get<SceneService>().EnterMainScreen(false);
        World.Tap("QuestNode101");
        World.Tap("StartBattleButton");
        // The start is refused: the map stays, a popup shows, and no energy is spent.
        Assert.Equal(SceneService.MAIN_SCENE, Service.Get<SceneService>().CurrentScene);
        Assert.NotNull(GameObject.Find("InfoPopup"));
        Assert.Equal(2, player.GetCurrentEnergy());
    }

    [Fact]
    public void AQuestsBattleHasAnAllyOfTheLeadersElementBesideTheSquad()
    {
        World.Reset();
        // The server runs only inside this block and is disposed at its end.
        using (World.StartServer(out _))
        {
            World.Start();
            GamePlayer player = GameUtility.GetGamePlayer();
            player.TutorialStepCompleted((int)TutorialCPStateID.IdleCheckpoint);
            // The ally is picked from the friends list, so its loading from the server must finish
            // before the quest is entered.
            World.RunUntil(() => player.getFriends().Count > 0);
            World.Tap("QuestNode101");
            World.Tap("StartBattleButton");
            World.RunUntil(() => Control.currentState is PVECombatFlowStateTask);
            // The ally takes the formation's last slot, index FORMATION_SIZE - 1.
            Unit ally = Data(Units.playerUnitsMap[BattleUnitHandler.FORMATION_SIZE - 1]).unitData.playerUnit;
            Assert.Equal(player.GetCurrentLeaderUnit().getMetaUnit().UnitElement, ally.getMetaUnit().UnitElement);
            // Mission-entry tracking is written as a CSV under the persistent data path; the
            // ally's unit_id must appear in it as a quoted field.
            string missions = System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "tracking", EvbeDor.Analytics.TrackingConstants.MISSION_ENTER + ".csv"));
            Assert.Contains("\"" + ally.unit_id + "\"", missions);
        }
    }

    [Fact]
    public void AnEliteDungeonOpensAfterChapter1_ItsNodesEliteButtonEntersIt()
    {
        EnterQuest(101, true);
        GamePlayer player = GameUtility.GetGamePlayer();
        // Quests 102 to 114 cleared, thirteen in all, leave the elite dungeon closed; only
        // clearing 115 below opens node 151.
        for (uint quest = 102; quest <= 114; quest++) player.RecordQuestCleared(quest, 1);
        Service.Get<SceneService>().EnterMainScreen(false);
        Assert.Null(GameObject.Find("QuestNode151"));
        World.Tap("QuestNode101");
        World.Tap("EliteDungeonButton");
        // While closed, the start panel shows no label containing "elite".
        Assert.Null(GameObject.Find("StartBattleButton").transform.parent.GetComponentsInChildren<UILabel>().FirstOrDefault(l => l.text.Contains("elite")));
        player.RecordQuestCleared(115, 1);
        Service.Get<SceneService>().EnterMainScreen(false);
        Assert.NotNull(GameObject.Find("QuestNode151"));
        World.Tap("QuestNode101");
        World.Tap("EliteDungeonButton");
        World.Tap("StartBattleButton");
        World.RunUntil(() => Control.currentState is PVECombatFlowStateTask);
        // The battle runs as quest 151 with three opponents in its wave.
        Assert.Equal(151u, player.GetBattleData().qid);
        Assert.Equal(3, Units.getUnitList(UNIT_SIDE.OPPONENT).Count);
    }

    [Fact]
    public void AnOpenedVortexIsEnteredAsAQuest_ItsWinGivesItsKindsReward()
    {
        // Booted without EnterQuest, because a vortex is entered from its own button, not from a
        // quest node.
        World.Boot();
        World.Frames(1);
        GamePlayer player = GameUtility.GetGamePlayer();
        player.AddUnit(1, true, true, false);
        // Experience is set to the level that unlocks the Evolve vortex; the gold vortex stays
        // locked with an "opens at level" label.
        player.exp = player.GetExpAtLevel(GameUtility.GetUnlockVortexEvolveLevel(VortexType.Evolve));
        Service.Get<SceneService>().EnterMainScreen(false);
        World.Tap("VortexButton");
        Assert.Null(GameObject.Find("VortexGoldButton"));
        Assert.Contains("opens at level", GameObject.Find("VortexGold").GetComponent<UILabel>().text);
        World.Tap("VortexEvolveButton");
        World.RunUntil(() => Service.Get<BattleService>().battleManager != null && Control.currentState is PVECombatFlowStateTask);
        Run(() =>
        {
            // Once the battle scene is left, the run ends only if it led to the reward scene.
            if (Service.Get<SceneService>().CurrentScene != SceneService.BATTLE_SCENE) return Service.Get<SceneService>().CurrentScene == SceneService.BATTLE_REWARD_SCENE;
            // On every step the opponents still standing are put at 1% HP, and ProceedButton is
            // tapped whenever it shows, so each wave ends quickly.
            foreach (GameObject unit in Units.getUnitList(UNIT_SIDE.OPPONENT).Where(u => !Data(u).isKOed)) Data(unit).setHP(0.01f);
            if (GameObject.Find("ProceedButton") != null) World.Tap("ProceedButton");
            return false;
        }, 20000);
        // The vortex battle is recorded as quest 91, and its reward is two each of evolution items
        // 4001 and 4002.
        Assert.Equal(91u, player.GetBattleData().qid);
        Assert.Equal(2, player.GetEvolutionItemAmount(4001));
        Assert.Equal(2, player.GetEvolutionItemAmount(4002));
    }

    [Fact]
    public void AFallenPartyGetsTheRetryPopup_RetryStartsTheQuestAgain()
    {
        EnterQuest(105);
        // Every squad member is left at 1% HP so the opponents knock the party out.
        foreach (GameObject unit in Units.playerUnitsList) Data(unit).setHP(0.01f);
        Run(() => GameObject.Find("BattleRetryMenuLayer") != null);
        Assert.True(Units.areAllUnitsInKOState(UNIT_SIDE.PLAYER));
        // Kept to prove that the retry builds a new battle manager rather than reusing the lost
        // one.
        GameObject lost = Service.Get<BattleService>().battleManager;
        World.Tap("RetryButton");
        Run(() => Control.currentState is PVECombatFlowStateTask);
        Assert.NotEqual(lost, Service.Get<BattleService>().battleManager);
        Assert.False(Units.areAllUnitsInKOState(UNIT_SIDE.PLAYER));
    }

    [Fact]
    public void AQuestLeftInTheMiddleResumesAtItsWaveWithTheSquadsHpAndMp()
    {
        EnterQuest(101, true);
        World.Tap("AutoButton");
        StateTask firstWave = Control.currentState;
        Run(() => Control.currentState is PVECombatFlowStateTask && Control.currentState != firstWave);
        // Auto is switched off again so nothing changes the set HP before quitting.
        World.Tap("AutoButton");
        Data(Units.playerUnitsList[0]).setHP(0.5f);
        World.Tap("PauseButton");
        World.Tap("QuitButton");
        // The resume data is saved when the quest is quit from the pause menu: wave 1 and the
        // first unit's 50% HP.
        BattleResumeData left = GameUtility.GetGamePlayer().GetBattleData().resumeData;
        Assert.Equal(1, left.currentWave);
        Assert.Equal(0.5f, left.unitResumeDataList[0].currentHP, 2);

        World.Frames(2);
        World.Tap("QuestNode101");
        World.Tap("ResumeBattleButton");
        Run(() => Control.currentState is PVECombatFlowStateTask);
        Assert.Equal(1, Service.Get<BattleService>().battleManager.GetComponent<StageHandler>().currentStageIndex);
        Assert.Equal(0.5f, Data(Units.playerUnitsList[0]).HPPercent, 2);
        // MP is restored from the saved resume data as well.
        Assert.Equal(left.unitResumeDataList[1].currentMP, Data(Units.playerUnitsList[1]).MPPercent, 2);
    }

    [Fact]
    public void AQuestLeftByQuittingTheGameResumesAtItsWaveAfterARestart()
    {
        EnterQuest(101, true);
        GameUtility.GetGamePlayer().TutorialStepCompleted((int)TutorialCPStateID.InGGame);
        World.Tap("AutoButton");
        StateTask firstWave = Control.currentState;
        Run(() => Control.currentState is PVECombatFlowStateTask && Control.currentState != firstWave);
        Data(Units.playerUnitsList[0]).setHP(0.5f);
        // Quits the whole game loop while a wave is in progress.
        EngineLoop.Quit();

        // The data folder is kept across the reset, so the restarted game reads what the quit game
        // saved.
        string data = Application.DataFolder;
        World.Reset();
        Application.DataFolder = data;
        World.Start();
        World.RunUntil(() => GameObject.Find("QuestNode101") != null);
        World.Tap("QuestNode101");
        World.Tap("ResumeBattleButton");
        Run(() => Control.currentState is PVECombatFlowStateTask);
        Assert.Equal(1, Service.Get<BattleService>().battleManager.GetComponent<StageHandler>().currentStageIndex);
        Assert.Equal(0.5f, Data(Units.playerUnitsList[0]).HPPercent, 2);
    }

    [Fact]
    public void AUnitDraggedIntoTheSquadInPlaceOfAMemberFightsInTheNextBattle()
    {
        World.Boot();
        World.Frames(1);
        GamePlayer player = GameUtility.GetGamePlayer();
        // The new unit 483 is added without a squad place; first is the unit it will replace.
        Unit lord = player.AddUnit(483, true, false, false);
        Unit first = player.GetAllUnits().Values.First();
        List<Unit> squad = player.GetSquadUnits();
        Service.Get<SceneService>().EnterMainScreen(false);
        World.Frames(2);
        World.Tap("MenuButton");
        World.Tap("UnitButton");
        // Drags the new unit's list item up by (count - 1) rows; with five units that is four
        // rows. The assert expects it in first's place, with the rest of the squad unchanged.
        GameObject.Find("UnitListItem_483").SendMessage("OnDrag", new Vector2(0, (player.GetAllUnits().Count - 1) * UIUnitDragListItem.ROW_HEIGHT));
        Assert.Equal(squad.Select(u => u == first ? lord : u), player.GetSquadUnits());

        World.Tap("QuestNode101");
        World.Tap("StartBattleButton");
        World.RunUntil(() => Control.currentState is PVECombatFlowStateTask);
        // The squad, then the ally that fights beside it.
        Assert.Equal(player.GetSquadUnits(), Units.playerUnitsList.Select(u => Data(u).unitData.playerUnit).Take(player.GetSquadUnits().Count));
    }

    [Fact]
    public void TheBossFightsDamageIsScripted()
    {
        World.Boot();
        World.Frames(1);
        // Sets up the tutorial's final boss battle and enters the battle scene directly, without
        // the map.
        GameUtility.GetFinalBossBattleForTutorial();
        Service.Get<SceneService>().EnterBattleScene(false);
        Run(() => GameObject.Find("Message") != null && GameObject.Find("Message").GetComponent<UILabel>().text.StartsWith("Tap three"));
        // The scripted start puts every squad member at 60% HP and the boss at 80%.
        foreach (GameObject unit in Units.playerUnitsList) Assert.Equal(0.6f, Data(unit).HPPercent, 2);
        BattleUnitData boss = Data(Units.getUnitList(UNIT_SIDE.OPPONENT)[0]);
        Assert.Equal(0.8f, boss.HPPercent, 2);
        World.Tap("Avatar3");
        World.Tap("Avatar4");
        World.Tap("Avatar5");
        Run(() => GameObject.Find("Message").GetComponent<UILabel>().text.StartsWith("Swipe"));
        // The combo of avatars 3 to 5 brings the boss down to exactly 30%.
        Assert.Equal(0.3f, boss.HPPercent, 2);
        // The swipe the message asks for finishes the boss and leads to the reward scene.
        GameObject.Find("Avatar0").SendMessage("OnDrag", new Vector2(0, 50));
        Run(() => Service.Get<SceneService>().CurrentScene == SceneService.BATTLE_REWARD_SCENE);
        Assert.True(GameUtility.GetGamePlayer().GetBattleData().result.victory);
    }

    [Fact]
    public void AnArenaBattleEndsWithItsResultSentToTheServer()
    {
        World.Reset();
        using (GameServer server = World.StartServer(out _))
        {
            World.Start();
            GameUtility.GetGamePlayer().TutorialStepCompleted((int)TutorialCPStateID.IdleCheckpoint);
            // The arena needs a login to the server before its button is tapped.
            World.RunUntil(() => Service.Get<GameServerService>().IsLoggedIn);
            World.Tap("ArenaButton");
            World.RunUntil(() => Service.Get<SceneService>().CurrentScene == SceneService.ARENA_SCENE);
            GameObject arena = Service.Get<BattleService>().battleManager;
            PVPControl control = arena.GetComponent<PVPControl>();
            // The popup shows after the battle has ended and its result came back.
            World.RunUntil(() => GameObject.Find("InfoPopup") != null);
            PVPEndBattleResponse response = (PVPEndBattleResponse)GameUtility.GetGamePlayer().GetPVPData(GameConstant.KEY_ARENA_END_BATTLE_RESPONSE);
            // A win must give ARENA_WIN_POINTS and a loss 0 points.
            Assert.Equal(response.win ? GameServer.ARENA_WIN_POINTS : 0, response.arena_points);
            Assert.Equal(SceneService.MAIN_SCENE, Service.Get<SceneService>().CurrentScene);
            World.Frames(1);
            // One frame after returning to the map, the arena's manager has been destroyed and
            // compares equal to null.
            Assert.True(arena == null);
        }
    }
}
