// The battle's vocabularies.

public enum UNIT_SIDE { PLAYER, OPPONENT }

/// <summary>The sides under the names the debuffs use: the same values as UNIT_SIDE, so one side has one value.</summary>
public static class Unit_Side
{
    public const UNIT_SIDE PLAYER = UNIT_SIDE.PLAYER;
}

/// <summary>The sides under the names the over-time groups use: the ally side is the player's.</summary>
public static class GroupSide
{
    public const UNIT_SIDE ALLY = UNIT_SIDE.PLAYER;
}

public enum Trigger_Point { NONE, END_TURN, ON_ENTER_BATTLE, ON_ENTER_QUEST, ON_KO, ON_TARGET_KO, PRE_DAMAGE_SUFFERED, POST_DAMAGE_SUFFERED, POST_DO_DAMAGE }

/// <summary>The statuses, in the order of BattleUnitData.DebuffResists' slots.</summary>
public enum Debuff_Type { POISON, WEAKNESS, STUN, SILENCE, INJURY, CONFUSION, SLOW, SICKNESS, BLIND, BURN, CRIPPLE, COUNT, NONE }

public enum PROC_TYPE
{
    DAMAGE_FX, STATUS_FX, BUFF_FX, TAUNT_FX, RECOVER_FX, HEAL_STATUS, STATUS_RESISTANCE_FX, STACK_FX, REDUCE_HP_MP_FX, LEECH_HP_FX,
    HP_MP_ON_HIT_FX, REFLECT_FX, IGNORE_DEF_FX, DMG_REDUCTION, ENERGY_FIELD_FX, IGNORE_ENERGY_FIELD_FX, LEECH_MP_FX, HP_MP_ON_ATTACK_FX,
    SHIELD_FX, SHIELD_BREAK_FX, ELEMENT_WEAKNESS_BONUS_FX, REVIVE_FX, REDUCE_COMBO_COOLDOWN_FX
}

/// <summary>A unit's heroic rush, a passive cast by its AI, or a buff from its gear, place or a combo.</summary>
public enum Skill_Type { TRIGGERED, PASSIVE, BUFF }

/// <summary>When a process runs around the damage; NONE for the ones run on their own (passive buffs).</summary>
public enum SkillCastPoint { NONE, PRE_ATTACK, POST_ATTACK }

public enum Icon_Type { ATK_DOWN, DEF_DOWN, DEX_DOWN, REC_DOWN, ACC_DOWN, DODGE_DOWN, BURN_UP }

public enum JumpingNumType { DAMAGE, RECOVER_HP, RECOVER_MP, REFLECT, MP_BURN }

public enum JumpingTextType { ABSORB, DODGE, CRITICAL }

public enum UnitAnimName { IDLE, ATTACK, SPECIAL, DEATH }

public enum Unit_Relate_Pos_Type { HEAD, WAIST, FEET }

public enum COMBO_BUFF_TYPE { NORMAL, ATK_BUFF, DEF_BUFF, DEX_BUFF, REC_BUFF }

public enum Attack_Type { Melee, Caster }

public enum PriritraLayer { Default = 0, Unit = 8, CutInScene = 9 }

public enum SoundOpt { None, Loop }

public enum StageType { NORMAL, FINAL_BOSS }

public enum EVENT_ID { NONE }

/// <summary>What an AI condition checks; TARGET_IS_KILLED and DODGED_AN_ATTACK are the events that insert a skill.</summary>
public enum AI_CONDITION_TYPE { TURN_X, EVERY_X_TURN, HP_LOWER_THAN_X, HP_HIGHER_THAN_X, TARGET_ON_STATUS_X, CASTED_SKILL_X, X_TIME_OF_COMBO_CASTED, TARGET_IS_KILLED, DODGED_AN_ATTACK }
