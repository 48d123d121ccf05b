/*
 * End-to-end tests that drive the game's tutorial through its UI, checking which checkpoint and
 * step the player reaches and what the game records. Every test starts from World.Reset, directly
 * or through BootAt, which starts a server, seeds a saved checkpoint, cleared quests and trigger
 * points, and waits for login. Input goes through Tap, Taps and Follow. Waiting goes through
 * World.RunUntil, World.Frames or Run, which advance the engine loop until the game reaches the
 * expected state. Helpers read the shared services on every access, so they see whatever world the
 * last reset or restart built.
 */
using System.Linq;
using EvbeDor;
using UnityEngine;
using Xunit;

/// <summary>
/// Shared state lives in the static services and world, not in fields, so each test must reset the
/// world before using these helpers.
/// </summary>
public class TutorialTests
{
    /// <summary>
    /// Looked up on each access, so it follows the service that the latest World.Reset or
    /// World.Restart created.
    /// </summary>
    static TutorialService Tutorial
    {
        get { return Service.Get<TutorialService>(); }
    }

    /// <summary>
    /// Id of the tutorial's current checkpoint; it throws if getCurrTutoCP is still null, which is
    /// why BootAt waits for it.
    /// </summary>
    static int Checkpoint
    {
        get { return Tutorial.getCurrTutoCP.GetId(); }
    }

    /// <summary>
    /// The current game player, fetched fresh each time like the services above.
    /// </summary>
    static GamePlayer Player
    {
        get { return GameUtility.GetGamePlayer(); }
    }

    /// <summary>Taps an object once it shows and takes taps, the tutorial's blocker aside, as host/ does.</summary>
    static void Tap(string name)
    {
        // Stays null until the wait loop below finds a match; the loop only exits once it is set.
        GameObject target = null;
        // Wall-clock limit of 30 seconds, not a frame count, so a slow engine step shortens how
        // many frames get tried.
        System.DateTime end = System.DateTime.UtcNow.AddSeconds(30);
        // Keeps looping until the UI camera takes input and an enabled collider with this exact
        // name passes IsOverBlocking; the assignment inside the condition keeps the match for the
        // taps below.
        while (!(UICamera.AcceptsInput && (target = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).Select(c => c.gameObject).FirstOrDefault(go => go.name == name && Service.Get<PopupService>().IsOverBlocking(go))) != null))
        {
            // On timeout the failure lists every enabled collider's name, to show what was on
            // screen instead.
            Assert.True(System.DateTime.UtcNow < end, "nothing to tap named " + name + " among " + string.Join(", ", Object.FindObjectsOfType<Collider>().Where(c => c.enabled).Select(c => c.gameObject.name)));
            // Advances the game one step per try, then yields the thread briefly so the 30-second
            // limit is not burnt in a tight spin.
            EngineLoop.Step();
            System.Threading.Thread.Sleep(1);
        }
        // Press, release, then click, in the order a real touch produces them; receivers that lack
        // a handler are skipped rather than raising an error.
        target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        target.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>Taps the objects that the tutorial's arrow points at, in turn.</summary>
    static void Follow(params string[] names)
    {
        foreach (string name in names)
        {
            // Waits without a limit of its own for a label named Arrow whose text is exactly "tap
            // " plus the name, so a step only taps once the tutorial points at that object.
            World.RunUntil(() => Object.FindObjectsOfType<UILabel>().Any(l => l.name == "Arrow" && l.text == "tap " + name));
            // The arrow only gates the wait; the tap itself still needs the object to pass the
            // blocker check in Tap.
            Tap(name);
        }
    }

    static void Taps(params string[] names)
    {
        // Unlike Follow, this taps without waiting for an arrow, for steps the tutorial does not
        // point at or where a test does not check the pointing.
        foreach (string name in names) Tap(name);
    }

    /// <summary>Taps through the stories on screen, one a frame.</summary>
    static void TapEachStory()
    {
        // Stops as soon as no enabled StoryNextButton collider exists, so it taps nothing when no
        // story is open.
        while (Showing("StoryNextButton"))
        {
            Tap("StoryNextButton");
            // Lets one frame pass so the next story, or the screen behind it, can appear before
            // the button is looked for again.
            World.Frames(1);
        }
    }

    static bool Showing(string name)
    {
        // Only checks that an enabled collider has the name; unlike Tap it ignores the input state
        // and the blocker.
        return Object.FindObjectsOfType<Collider>().Any(c => c.enabled && c.gameObject.name == name);
    }

    static void Run(System.Func<bool> done, int frames = 20000)
    {
        // done is checked before each step, so a condition already true costs no steps; at most
        // frames steps run, 20000 by default.
        for (int i = 0; i < frames && !done(); i++) EngineLoop.Step();
        // done is called once more here, so a predicate with side effects, such as WinQuest's tap,
        // runs one extra time.
        Assert.True(done(), "the game did not get there");
    }

    /// <summary>Plays a quest from the map to its reward screen, going on between waves.</summary>
    static void WinQuest(uint questId)
    {
        // Starts the battle from the quest's map node, for example "QuestNode102" for quest 102.
        Taps("QuestNode" + questId, "StartBattleButton");
        Run(() =>
        {
            // Taps ProceedButton whenever it is up between waves; the loop ends once the reward
            // scene is current.
            if (Showing("ProceedButton")) Tap("ProceedButton");
            return Service.Get<SceneService>().CurrentScene == SceneService.BATTLE_REWARD_SCENE;
        });
        // Guards against reaching the reward screen through a loss.
        Assert.True(Player.GetBattleData().result.victory);
        // Two frames give the reward scene time to start the tutorial's step before the caller
        // checks the checkpoint.
        World.Frames(2);
    }

    /// <summary>A player who saved the checkpoint, with the quests before the given one cleared and the tutorial's party, boots to the main screen.</summary>
    static GameServer BootAt(TutorialCPStateID checkpoint, uint nextQuest = 101, params TutorialCPStateID[] done)
    {
        // Throws away the previous test's world, so each boot starts from a fresh player and
        // services.
        World.Reset();
        // The returned server is handed to the caller, whose using block disposes it; the out
        // value is not needed.
        GameServer server = World.StartServer(out _);
        World.Start();
        // A fixed seed keeps battle randomness the same on every run, so WinQuest and the
        // tutorial's battles play out alike.
        Random.seed = 7;
        // The checkpoint and trigger points are saved before waiting for login, so the tutorial
        // resumes from them.
        Player.TutorialStepCompleted((int)checkpoint);
        foreach (TutorialCPStateID point in done) Player.SaveTriggerPoint((int)point);
        // Clears quests 101 up to nextQuest minus one: with nextQuest 104 that is 101, 102 and
        // 103; with the default 101 none are cleared.
        for (uint quest = 101; quest < nextQuest; quest++) Player.RecordQuestCleared(quest, 3);
        // Both conditions are needed: InitTutorialCharacterData and the Checkpoint property need a
        // logged-in player and a current checkpoint.
        World.RunUntil(() => Service.Get<GameServerService>().IsLoggedIn && Tutorial.getCurrTutoCP != null);
        Tutorial.InitTutorialCharacterData();
        // Raises every unit by the experience of level 8 so the party can win the early quests
        // that WinQuest plays.
        foreach (Unit unit in Player.GetAllUnits().Values) unit.AddExp(unit.GetLevelXP(8));
        return server;
    }

    /// <summary>The knight at its maximum level with its evolution's materials: the evolution lesson starts at the next scene load.</summary>
    static void StartTheEvolutionLesson()
    {
        // Takes the first unit with the knight's id; it throws if the tutorial's party did not
        // include one.
        Unit knight = Player.GetAllUnits().Values.First(u => u.unit_id == TutorialService.KNIGHT_1);
        // Adds the experience of the knight's MaxLevel, which brings it to its maximum level.
        knight.AddExp(knight.GetLevelXP(knight.getMetaUnit().MaxLevel));
        Player.AddEvolutionItem(4001, 1);
        Player.AddEvolutionItem(4002, 1);
        // Leaving and coming back reloads the main scene; the summary says the evolution lesson
        // starts at that load.
        Taps("GachaButton", "HomeButton");
        // Blocks until the lesson is the current checkpoint, so callers can start tapping through
        // it.
        World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.TriggerEvolve);
    }

    /// <summary>With a later lesson under way, the gem converter's from the debug console, a gold shortage on a unit's popup leaves it going.</summary>
    static void AGoldShortageLeavesALaterLessonUnderWay(params string[] popupTaps)
    {
        // Empties resource1 so the unit action tapped next falls short and the gem converter
        // lesson can start.
        Player.resources["resource1"] = 0;
        // The console arms the gem converter trigger; it does not start the lesson by itself.
        Taps("DebugConsoleButton", "DebugGemConverterTrigger");
        Taps(popupTaps);
        // Confirms the unit action; the checkpoint assertion below shows the shortage is what
        // started the lesson.
        Tap("YesButton");
        Assert.Equal((int)TutorialCPStateID.GemConverterTrigger, Checkpoint);
        TapEachStory();
        Follow("GoldConverterButton");
        // Passes only once the gem converter trigger point is recorded as completed.
        World.RunUntil(() => Tutorial.IsTriggerPointCompleted((int)TutorialCPStateID.GemConverterTrigger));
    }

    [Fact]
    public void ANewPlayerSignsInFightsTheBossAndWakesUpOnTheMainScreen()
    {
        // A fresh world with no saved step, so the game starts at its sign-in screens.
        World.Reset();
        using (World.StartServer(out _))
        {
            World.Start();
            // Agreement, guest sign-in, name confirmation and final confirmation, in the order the
            // screens appear.
            Taps("AgreeButton", "GuestButton", "ConfirmNameButton", "YesButton");
            World.RunUntil(() => Service.Get<SceneService>().CurrentScene == SceneService.BATTLE_SCENE);
            // By the time the first battle loads, the hard tutorial's checkpoint is already the
            // player's last completed step.
            Assert.Equal((int)TutorialCPStateID.HardTutorialCheckpoint, Player.GetLastCompletedTutorialStep());
            Tap("AutoButton");
            // The auto-played boss battle may take many frames, so it uses Run's larger budget.
            Run(() => Service.Get<SceneService>().CurrentScene == SceneService.BATTLE_REWARD_SCENE);
            Tap("StoryNextButton");
            // The main scene alone is not enough; the checkpoint must also move on to
            // Incarnam1BattleCheckpoint.
            World.RunUntil(() => Service.Get<SceneService>().IsMainScene() && Checkpoint == (int)TutorialCPStateID.Incarnam1BattleCheckpoint);
            Assert.Equal((int)TutorialCPStateID.Incarnam1BattleCheckpoint, Player.GetLastCompletedTutorialStep());
        }
    }

    [Fact]
    public void ABootTakesThePlayerBackToTheSavedStepsPlace()
    {
        // Each pair is a saved step and the scene a boot must land on for it.
        foreach ((TutorialCPStateID step, string scene) in new[] { (TutorialCPStateID.SettingUp, "StartScene"),
            (TutorialCPStateID.HardTutorialCheckpoint, SceneService.BATTLE_SCENE), (TutorialCPStateID.Incarnam1BattleCheckpoint, SceneService.MAIN_SCENE) })
        {
            World.Reset();
            using (World.StartServer(out _))
            {
                World.Start();
                // Set before any frames run, so the first scene load already sees the saved step.
                Player.TutorialStepCompleted((int)step);
                World.Frames(3);
                // Three frames give the boot time to choose its scene.
                Assert.Equal(scene, Service.Get<SceneService>().CurrentScene);
                Assert.Equal((int)step, Checkpoint);
                // At SettingUp the agreement is tapped; other steps wait for login so the boot
                // ends in a settled state before the server is disposed.
                if (step == TutorialCPStateID.SettingUp) Tap("AgreeButton");
                else World.RunUntil(() => Service.Get<GameServerService>().IsLoggedIn);
            }
        }
    }

    [Fact]
    public void TheFirstQuestCoachesTheBattleStepByStep()
    {
        using (BootAt(TutorialCPStateID.Incarnam1BattleCheckpoint))
        {
            // The arrow must point at each object in turn before it is tapped.
            Follow("QuestNode101", "StartBattleButton");
            Taps("StoryNextButton", "ProceedButton");
            // Opens the chain window, then closes the combo panel, each only after the arrow
            // points at it.
            Follow("GRP_ChainWindowTriggerButton", "ComboCloseButton");
            World.RunUntil(() => Object.FindObjectsOfType<UILabel>().Any(l => l.text == "swipe up Avatar0"));
            // The swipe is sent straight to the avatar as a drag of 50 upward, after the
            // tutorial's prompt is shown.
            GameObject.Find("Avatar0").SendMessage("OnDrag", new Vector2(0, 50));
            Tap("ProceedButton");
            // The arrow must lead to the avatars in the order 1, 0, 2.
            Follow("Avatar1", "Avatar0", "Avatar2");
            Run(() => Service.Get<SceneService>().CurrentScene == SceneService.BATTLE_REWARD_SCENE);
            // The saved step moves on only after the reward scene, so this waits separately.
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.Incarnam1Checkpoint);
            Assert.Equal((int)TutorialCPStateID.Incarnam1Checkpoint, Player.GetLastCompletedTutorialStep());
        }
    }

    [Fact]
    public void WhileAnArrowIsUpATapElsewhereReachesNothingAndTheArrowedTapGoesOn()
    {
        using (BootAt(TutorialCPStateID.Incarnam1BattleCheckpoint))
        {
            // The arrow layer's presence shows a lesson is pointing at something before the
            // blocker is checked.
            World.RunUntil(() => GameObject.Find("TutorialArrowLayer") != null);
            // GachaButton is not over the blocker, so Tap cannot reach it while the arrow is up.
            Assert.False(Service.Get<PopupService>().IsOverBlocking(GameObject.Find("GachaButton")));
            Follow("QuestNode101", "StartBattleButton");
            World.RunUntil(() => Service.Get<SceneService>().CurrentScene == SceneService.BATTLE_SCENE);
        }
    }

    [Fact]
    public void TheSecondQuestsResultLeadsToLevellingAUnitWithAPotion()
    {
        // Booting with quest 101 cleared puts quest 102 next on the map.
        using (BootAt(TutorialCPStateID.PreventExit, 102))
        {
            // Unit id 11 is the unit the lesson levels; its experience is compared before and
            // after.
            Unit squire = Player.GetAllUnits().Values.First(u => u.unit_id == 11);
            WinQuest(102);
            // The second quest's result starts the Incarnam2 lesson.
            Assert.Equal((int)TutorialCPStateID.Incarnam2Checkpoint, Checkpoint);
            // Read after the battle, so the battle's own experience does not count toward the
            // increase checked below.
            int exp = squire.exp;
            // The whole lesson's path, tapped without waiting for arrows, from the result story to
            // the potion.
            Taps("StoryNextButton", "HomeButton", "StoryNextButton", "MenuButton", "UnitButton", "UnitListItem_11", "EnhanceButton", "LevelUpUnit_11", "Potion_2001", "StoryNextButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            Assert.True(squire.exp > exp);
            // PreventExit alone does not prove the lesson ended, so its trigger point is also
            // checked.
            Assert.True(Tutorial.IsTriggerPointCompleted((int)TutorialCPStateID.Incarnam2Checkpoint));
        }
    }

    [Fact]
    public void APotionThatLeavesTheUnitShortOfItsNextLevelIsFollowedByAnother()
    {
        using (BootAt(TutorialCPStateID.PreventExit, 102))
        {
            Unit squire = Player.GetAllUnits().Values.First(u => u.unit_id == 11);
            WinQuest(102);
            Tap("StoryNextButton");
            Follow("HomeButton");
            Tap("StoryNextButton");
            Follow("MenuButton", "UnitButton", "UnitListItem_11", "EnhanceButton", "LevelUpUnit_11");
            // 600 short: the first potion's 500 does not level the squire up, the second does.
            squire.exp = squire.GetLevelXP(squire.GetCurrentLevel() + 1) - 600;
            // Read after the exp change, so it is the level the potions start from.
            int level = squire.GetCurrentLevel();
            // Following twice means the arrow must come back to the potion after the first one
            // falls short.
            Follow("Potion_2001", "Potion_2001");
            Tap("StoryNextButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            // Exactly one level: the second potion must not skip a level, nor fail to add one.
            Assert.Equal(level + 1, squire.GetCurrentLevel());
        }
    }

    [Fact]
    public void TheThirdQuestsResultLeadsToEquippingAWeapon()
    {
        // Quests 101 to 102 cleared, so quest 103 is next.
        using (BootAt(TutorialCPStateID.PreventExit, 103))
        {
            WinQuest(103);
            Taps("StoryNextButton", "HomeButton", "MenuButton", "UnitButton", "UnitListItem_11", "WeaponEquipButton", "Equipment_1000", "StoryNextButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            // The weapon lesson equips equipment 1000 on unit 11.
            Assert.Equal(1000u, Player.GetAllUnits().Values.First(u => u.unit_id == 11).GetWeapon().equipmentId);
            // The weapon lesson belongs to the Incarnam13 checkpoint, whose trigger point must be
            // recorded.
            Assert.True(Tutorial.IsTriggerPointCompleted((int)TutorialCPStateID.Incarnam13Checkpoint));
        }
    }

    [Fact]
    public void AResultsStoryLeftForTheNextQuestLeavesTheNextResultsArrowToItsTap()
    {
        using (BootAt(TutorialCPStateID.PreventExit, 102))
        {
            WinQuest(102);
            // Quest 1-2's story is left on screen for the next quest; quest 1-3's result tells its own beside it.
            Tap("NextLevelButton");
            // The same loop WinQuest uses, without its map taps and victory check.
            Run(() =>
            {
                if (Showing("ProceedButton")) Tap("ProceedButton");
                return Service.Get<SceneService>().CurrentScene == SceneService.BATTLE_REWARD_SCENE;
            });
            // Both stories must be on screen together: the one left from quest 102 and quest 103's
            // own.
            World.RunUntil(() => Object.FindObjectsOfType<StoryTellingHandler>().Length == 2);
            TapEachStory();
            Follow("HomeButton");
            // Waits until the Incarnam13 lesson has moved past its battle-reward sequence before
            // checking the arrow moves on.
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.Incarnam13Checkpoint && Tutorial.getCurrTutoCP.getCurSeq.GetId() != (int)Incarnam13CPState.SeqStateID.BattleReward);
            // The arrow reaching MenuButton shows the result's arrow was left to its own tap.
            Follow("MenuButton");
        }
    }

    [Fact]
    public void TheFourthQuestsResultLeadsToPromotingTheKnight()
    {
        // Quests 101 to 103 cleared, so quest 104 is next.
        using (BootAt(TutorialCPStateID.PreventExit, 104))
        {
            WinQuest(104);
            Taps("StoryNextButton", "HomeButton", "MenuButton", "UnitButton", "UnitListItem_1", "PromoteButton", "YesButton", "StoryNextButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            // One promotion on the knight.
            Assert.Equal(1, Player.GetAllUnits().Values.First(u => u.unit_id == TutorialService.KNIGHT_1).promotion);
            // The promotion material is used up by the promotion.
            Assert.Equal(0, Player.GetItemAmount(GameConstant.PROMOTION_MATERIAL_ID));
        }
    }

    [Fact]
    public void TheFifthQuestShowsTheEarlyBirdThenAFreeRegularSummonEndsTheFirstOnboarding()
    {
        using (BootAt(TutorialCPStateID.PreventExit, 105))
        {
            WinQuest(105);
            // The fifth quest's result starts the Incarnam5 checkpoint.
            Assert.Equal((int)TutorialCPStateID.Incarnam5Checkpoint, Checkpoint);
            Tap("HomeButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.RegGachaCheckpoint);
            // The early bird is shown as an info popup at the regular summon checkpoint.
            Assert.NotNull(GameObject.Find("InfoPopup"));
            // Counted before the free summon, which must add exactly one unit.
            int units = Player.GetAllUnits().Count;
            Taps("InfoPopupButton", "GachaButton", "HonorFreeButton", "SummonButton", "GachaOkButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.IdleCheckpoint);
            Assert.Equal(units + 1, Player.GetAllUnits().Count);
            // The free regular summon's claim is recorded in the player's settings.
            Assert.Equal(1, Player.GetSetting(GameConstant.KEY_TUTORIAL_REG_GACHA_CLAIM));
        }
    }

    [Fact]
    public void ALaterDaysFirstMainScreenGivesThatDaysRewardOnce()
    {
        using (BootAt(TutorialCPStateID.InGGame))
        {
            // A claim count of 1 with an earlier last claim makes this main screen a later day's
            // first.
            Player.SaveExtraInfo("daily_login", "claims", new System.Collections.Generic.Dictionary<string, object> { { "count", 1 }, { "last", "2000-01-01" } });
            int gems = Player.premium_currency;
            Service.Get<SceneService>().EnterMainScreen(false);
            // Day two's reward is 10 gems.
            World.RunUntil(() => Player.premium_currency == gems + 10);
            // The day's second main screen gives nothing; day 2's gems are the server's: the values it syncs with its
            // next answer keep them.
            Service.Get<SceneService>().EnterMainScreen(false);
            World.Frames(2);
            // Waits for a full server reply so values the server syncs back are applied before the
            // check.
            HttpTask next = Service.Get<GameServerService>().GetPVPMain();
            World.RunUntil(() => next.Response != null);
            Assert.Equal(gems + 10, Player.premium_currency);
            // The claim count moves from 1 to 2 once, not again on the second main screen.
            Assert.Equal(2, new DictionaryExtended(Player.GetExtraInfo("daily_login", "claims")).Get<int>("count"));
        }
    }

    [Fact]
    public void AFeatureIsIntroducedOnceThePlayersLevelOpensIt()
    {
        // The other level-gated lessons are marked done so only the vortex lesson can start.
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 106, TutorialCPStateID.SkillUpgradeTrigger, TutorialCPStateID.GemConverterTrigger, TutorialCPStateID.ArenaTrigger))
        {
            // Sets the player's experience to exactly the amount at the vortex's unlock level.
            Player.exp = Player.GetExpAtLevel(GameUtility.GetUnlockVortexExpLevel(VortexType.Exp));
            // Leaving and coming back reloads the main scene, where the level check runs.
            Taps("GachaButton", "HomeButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.VortexTrigger);
            Taps("StoryNextButton", "VortexButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            Assert.True(Tutorial.IsTriggerPointCompleted((int)TutorialCPStateID.VortexTrigger));
        }
    }

    [Fact]
    public void TheGemConverterIsShownWithItsPopupOpenedOnce()
    {
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 106))
        {
            // Two stories, then the converter button, tapped in the lesson's order.
            Taps("DebugConsoleButton", "DebugGemConverterTrigger", "StoryNextButton", "StoryNextButton", "GoldConverterButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            // Exactly one active label with the converter's text: the popup opened once, not
            // twice.
            Assert.Single(Object.FindObjectsOfType<UILabel>().Where(l => l.gameObject.activeInHierarchy && l.text == "Turn a gem into 100 gold."));
        }
    }

    [Fact]
    public void TheGemConverterLessonLeftForTheSkillLessonLeavesTheSkillLessonsArrows()
    {
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 106))
        {
            // The skill trigger is armed while the gem converter lesson is still the current one.
            Taps("DebugConsoleButton", "DebugGemConverterTrigger", "DebugSkillUpgradeTrigger");
            TapEachStory();
            // The arrows that appear lead to the skill lesson's buttons.
            Follow("MenuButton", "UnitButton");
            Assert.Equal((int)TutorialCPStateID.SkillUpgradeTrigger, Checkpoint);
        }
    }

    [Fact]
    public void TheSkillLessonRaisesASkill()
    {
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 106))
        {
            Unit squire = Player.GetAllUnits().Values.First(u => u.unit_id == 11);
            Taps("DebugConsoleButton", "DebugSkillUpgradeTrigger", "StoryNextButton", "MenuButton", "UnitButton", "UnitListItem_11", "SkillTab", "SkillPlusButton", "StoryNextButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            // The first skill goes from level 1 to level 2 through the lesson.
            Assert.Equal(2, squire.GetSkillLevel(squire.getMetaUnit().Skills[0]));
        }
    }

    [Fact]
    public void ALessonLeftForAnotherFromTheConsoleStaysLeftAfterASceneLoad()
    {
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 106))
        {
            // The arena trigger is armed, then the skill trigger takes over, then the gacha scene
            // loads.
            Taps("DebugConsoleButton", "DebugArenaTrigger", "DebugSkillUpgradeTrigger", "GachaButton");
            // Each scene load gets two frames to settle before the next tap.
            World.Frames(2);
            Tap("HomeButton");
            World.Frames(2);
            // The arena lesson that was left does not come back with the scenes loaded: the skill lesson goes on.
            Tap("StoryNextButton");
            Follow("MenuButton", "UnitButton", "UnitListItem_11", "SkillTab", "SkillPlusButton");
            Tap("StoryNextButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            // The arena lesson was left, so its trigger point is not recorded.
            Assert.False(Tutorial.IsTriggerPointCompleted((int)TutorialCPStateID.ArenaTrigger));
        }
    }

    [Fact]
    public void AUnitAtItsMaximumLevelIsEvolvedThroughTheLesson()
    {
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 106))
        {
            StartTheEvolutionLesson();
            // Stops at the lesson's last words without tapping them.
            Taps("StoryNextButton", "MenuButton", "UnitButton", "UnitListItem_1", "EvolveButton", "YesButton");
            // Quitting at the lesson's last words: after a restart it is played again and ends, its unit evolved.
            World.Restart();
            // After the restart the lesson's last words are played again and need these taps to
            // finish.
            Taps("StoryNextButton", "MenuButton", "UnitButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            // Unit id 323 is what the knight evolves into.
            Assert.Contains(Player.GetAllUnits().Values, u => u.unit_id == 323);
            Assert.True(Tutorial.IsTriggerPointCompleted((int)TutorialCPStateID.TriggerEvolve));
        }
    }

    [Fact]
    public void AGoldShortageAfterTheEvolutionLessonLeavesALaterLessonUnderWay()
    {
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 106))
        {
            StartTheEvolutionLesson();
            Tap("StoryNextButton");
            Follow("MenuButton", "UnitButton", "UnitListItem_1", "EvolveButton", "YesButton");
            Tap("StoryNextButton");
            // The evolution lesson is done before the second knight is added.
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            // A second knight, as the class pick gives one, evolves for gold.
            Player.AddUnit(TutorialService.KNIGHT_1, true, true, true);
            // The second evolution goes through the unit's evolve button.
            AGoldShortageLeavesALaterLessonUnderWay("UnitButton", "UnitListItem_1", "EvolveButton");
        }
    }

    [Fact]
    public void AUnitWhoseShardsAreEnoughIsSummonedThroughTheLesson()
    {
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 106))
        {
            // Unit 483 is added as not yet acquired.
            Player.AddUnit(483, false, false, true);
            Unit lord = Player.GetAllUnits().Values.First(u => u.unit_id == 483);
            // Shards equal to the unit's shard amount, so it can be summoned from shards.
            lord.shards = GameUtility.GetShardAmount(483);
            Taps("GachaButton", "HomeButton");
            // A scene reload starts the summon lesson.
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.TriggerSummon);
            Tap("StoryNextButton");
            Follow("MenuButton", "UnitButton", "UnitListItem_483", "YesButton");
            Taps("GachaUnitPopupButton", "StoryNextButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            // The summon lesson acquires the unit.
            Assert.True(lord.is_aquired);
            Player.AddUnit(283, false, false, true);
            Player.GetAllUnits().Values.First(u => u.unit_id == 283).shards = GameUtility.GetShardAmount(283);
            // A second shard-ready unit makes the gold shortage happen on its summon.
            AGoldShortageLeavesALaterLessonUnderWay("UnitButton", "UnitListItem_283");
        }
    }

    [Fact]
    public void TheHeroicDungeonOpensAtTheFirstResultAfterTheChapter()
    {
        // Quests 101 to 114 cleared, so quest 115 ends the chapter.
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 115))
        {
            WinQuest(114);
            // Quest 114 won again opens nothing.
            Assert.Equal((int)TutorialCPStateID.IdleCheckpoint, Checkpoint);
            Taps("HomeButton");
            WinQuest(115);
            // Quest 115's first win starts the heroic dungeon lesson.
            Assert.Equal((int)TutorialCPStateID.HeroicDungeonTrigger, Checkpoint);
            Taps("StoryNextButton", "NextLevelButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            Assert.True(Tutorial.IsTriggerPointCompleted((int)TutorialCPStateID.HeroicDungeonTrigger));
        }
    }

    [Fact]
    public void TheHeroicDungeonLeftAtItsRewardEndsAfterARestart()
    {
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 115))
        {
            WinQuest(115);
            Assert.Equal((int)TutorialCPStateID.HeroicDungeonTrigger, Checkpoint);
            // Restarting while still on the reward screen, with the lesson started but not
            // finished.
            World.Restart();
            // Checkpoint is read only once getCurrTutoCP exists after the restart.
            World.RunUntil(() => Tutorial.getCurrTutoCP != null && Checkpoint == (int)TutorialCPStateID.PreventExit);
            Assert.True(Tutorial.IsTriggerPointCompleted((int)TutorialCPStateID.HeroicDungeonTrigger));
        }
    }

    [Fact]
    public void TheFirstVillageVisitCollectsEachResourceThenShowsTheApothecary()
    {
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 106))
        {
            // The village's resource buildings in order, then the apothecary.
            Taps("VillageButton", "StoryNextButton", "FarmButton", "ForestButton", "MineButton", "RiverButton", "StoryNextButton", "ApothecaryButton");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.PreventExit);
            Assert.True(Tutorial.IsTriggerPointCompleted((int)TutorialCPStateID.Village));
            // The collection step adds at least some resource5.
            Assert.True(Player.resources["resource5"] > 0);
        }
    }

    [Fact]
    public void TheSecondOnboardingEndsTheTutorial()
    {
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 106))
        {
            // The second onboarding's battle is auto-played to its reward.
            Taps("DebugConsoleButton", "DebugSecondOnboarding", "AutoButton");
            Run(() => Service.Get<SceneService>().CurrentScene == SceneService.BATTLE_REWARD_SCENE);
            Tap("HomeButton");
            Follow("GachaButton");
            // The free premium summon, stopping before the tutorial's last words.
            Taps("StoryNextButton", "PremiumFreeButton", "SummonButton", "GachaOkButton");
            // Quitting at the end of the premium summon: after a restart the tutorial's last words go on to the class pick.
            World.Restart();
            // The class pick, after the restart, ends the tutorial.
            Taps("StoryNextButton", "Class2");
            World.RunUntil(() => Checkpoint == (int)TutorialCPStateID.InGGame);
            Assert.True(Tutorial.isTutorialCompleted);
            Assert.Equal(1, Player.GetSetting(GameConstant.KEY_TUTORIAL_PREMIUM_GACHA_CLAIM));
        }
    }

    [Fact]
    public void ALessonLeftHalfWayIsPlayedAgainAfterARestart()
    {
        using (BootAt(TutorialCPStateID.PreventExit, 104))
        {
            WinQuest(104);
            Taps("StoryNextButton", "HomeButton", "MenuButton");
            // Waits until the sub-checkpoint before IncarnamEndSeqState is saved.
            World.RunUntil(() => Player.GetLastCompletedTutorialSubCheckpoint() == (int)Incarnam4CPState.SeqStateID.IncarnamEndSeqState);
            // Saving is off during the lesson: what the game saved is the checkpoint's step before it.
            Service.Get<SceneService>().EnterMainScreen(false);
            // Reloading the main screen resumes the lesson once its arrow layer and menu are back.
            World.RunUntil(() => Showing("MenuButton") && GameObject.Find("TutorialArrowLayer") != null);
            // The lesson resumes at the saved sub-checkpoint rather than at its start.
            Assert.Equal((int)Incarnam4CPState.SeqStateID.IncarnamEndSeqState, Tutorial.getCurrTutoCP.getCurSeq.GetId());
        }
    }

    [Fact]
    public void ATriggerForADoneCheckpointIsIgnored()
    {
        // Arena trigger point already marked done before boot.
        using (BootAt(TutorialCPStateID.IdleCheckpoint, 106, TutorialCPStateID.ArenaTrigger))
        {
            Taps("DebugConsoleButton", "DebugArenaTrigger");
            // Five frames to let any lesson start if it were going to.
            World.Frames(5);
            Assert.Equal((int)TutorialCPStateID.IdleCheckpoint, Checkpoint);
            // No story layer: the trigger started nothing.
            Assert.Null(GameObject.Find("StoryTellingLayer"));
        }
    }
}
