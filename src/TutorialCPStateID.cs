/// <summary>The tutorial's checkpoints: one id space for every checkpoint the tutorial service registers.</summary>
public enum TutorialCPStateID
{
    SettingUp = 0,
    HardTutorialCheckpoint = 1,
    Incarnam1BattleCheckpoint = 2,
    Incarnam3Checkpoint = 3,
    Incarnam5Checkpoint = 4,
    Incarnam1Checkpoint = 5,
    Incarnam2Checkpoint = 6,
    Incarnam4Checkpoint = 7,
    RegGachaCheckpoint = 8,
    Incarnam13Checkpoint = 9,
    IdleCheckpoint = 10,
    GobultGame = 11,
    Gacha = 12,
    EndTutorial = 13,
    ClassSelect = 14,
    CompleteTutorial = 15,
    InGGame = 16,
    TriggerSummon = 22,
    TriggerEvolve = 23,
    ArenaTrigger = 24,
    VortexTrigger = 25,
    HeroicDungeonTrigger = 26,
    GemConverterTrigger = 27,
    SkillUpgradeTrigger = 28,
    Village = 29,
    PreventExit = 30,
}

/// <summary>The checkpoints that the first onboarding's checkpoints name.</summary>
public class FSM
{
    public enum CPState
    {
        SettingUp = TutorialCPStateID.SettingUp,
        HardTutorialCheckpoint = TutorialCPStateID.HardTutorialCheckpoint,
        Incarnam1BattleCheckpoint = TutorialCPStateID.Incarnam1BattleCheckpoint,
        Incarnam2Checkpoint = TutorialCPStateID.Incarnam2Checkpoint,
        IdleCheckpoint = TutorialCPStateID.IdleCheckpoint,
        PreventExit = TutorialCPStateID.PreventExit,
    }
}

/// <summary>The checkpoints that the second onboarding's checkpoints name.</summary>
public class FSMTutorialService
{
    public enum CPStateID
    {
        GobultGame = TutorialCPStateID.GobultGame,
        Gacha = TutorialCPStateID.Gacha,
        EndTutorial = TutorialCPStateID.EndTutorial,
        ClassSelect = TutorialCPStateID.ClassSelect,
        InGGame = TutorialCPStateID.InGGame,
    }
}

/// <summary>
/// What fires a checkpoint's trigger event (the debug console, a feature's screen, a battle's result), and the
/// trigger points saved when a checkpoint is done: a trigger point is the id of its checkpoint.
/// </summary>
public enum TriggerPointType
{
    TUT_INCARNAM_5 = TutorialCPStateID.Incarnam5Checkpoint,
    TUT_INCARNAM_1 = TutorialCPStateID.Incarnam1Checkpoint,
    TUT_INCARNAM_2 = TutorialCPStateID.Incarnam2Checkpoint,
    TUT_INCARNAM_4 = TutorialCPStateID.Incarnam4Checkpoint,
    TUT_INCARNAM_1_3 = TutorialCPStateID.Incarnam13Checkpoint,
    TUT_EVOLVE = TutorialCPStateID.TriggerEvolve,
    TUT_HEROIC_DUNGEON = TutorialCPStateID.HeroicDungeonTrigger,
    TUT_GEM_CONVERTER = TutorialCPStateID.GemConverterTrigger,
    TUT_SKILL_UPGRADE = TutorialCPStateID.SkillUpgradeTrigger,
    DEBUG_CONSOLE = 100,
    TRIGGER = 101,
    BATTLE_RESULT = 102,
}

/// <summary>The trigger points of the arena and of the tutorial's end.</summary>
public enum TutorialPoint
{
    TUTO_COMPLETED = TutorialCPStateID.CompleteTutorial,
    ARENA_TRIGGER = TutorialCPStateID.ArenaTrigger,
}

/// <summary>Where a tutorial arrow points from its target.</summary>
public enum ArrowDirection { DEFAULT, OPPOSITE, TOP_RIGHT, SLANT_SLIGHTLY }
