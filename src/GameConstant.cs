/// <summary>The game's fixed ids and keys: meta ids that the code names, game_variables rows, and saved-state keys.</summary>
public static class GameConstant
{
    // game_variables rows
    public const int CUSTOM_VARIABLE_UNLOCK_VORTEX_EVOLVE = 1;
    /// <summary>
    /// Ids of rows in the game_variables table, read through GamePlayer.CustomVariable, which takes
    /// the row's Value string.
    /// </summary>
    public const int CUSTOM_VARIABLE_UNLOCK_VORTEX_EXP = 2;
    public const int CUSTOM_VARIABLE_UNLOCK_VORTEX_GOLD = 3;
    public const int CUSTOM_VARIABLE_UNLOCK_SKILL = 4;
    public const int CUSTOM_VARIABLE_UNLOCK_ARENA = 5;
    public const int CUSTOM_VARIABLE_UNLOCK_GOLD_CONVERTER = 6;
    public const int CUSTOM_VARIABLE_UNLOCK_MERCHANT = 7;
    /// <summary>
    /// RunDefaultStateScript splits this row's value at ';' and each part at ':', so a value like
    /// a:10;b:5 sets two resources; a part without ':' or with a non-integer amount throws.
    /// </summary>
    public const int CUSTOM_VARIABLE_START_RESOURCES = 8;
    /// <summary>
    /// Parsed with int.Parse into premium_currency, so the value must be one plain integer.
    /// </summary>
    public const int CUSTOM_VARIABLE_START_PREMIUM_CURRENCY = 9;
    public const int LOADING_SCREEN_TIP_COUNT_ID = 10;
    public const int FRONT_ALLY_ATK_BUFF = 11;
    public const int MID_ALLY_DEF_BUFF = 12;
    public const int BACK_ALLY_DEF_BUFF = 13;
    public const int BACK_ALLY_REC_BUFF = 14;
    public const int COMBO_COOLDOWN = 15;
    public const int COMBO_COOLDOWN_PER_10_REC = 16;

    // units and quests that the code names
    public static readonly uint[] INIT_CHARACTER_UNIT_ID_LIST = { 1, 2, 3 };
    /// <summary>
    /// Units that RunDefaultStateScript gives every new player, in this order; each joins the squad
    /// while it has fewer than five members.
    /// </summary>
    public static readonly uint[] INIT_HARDCODED_UNIT_ID_LIST = { 11, 12 };
    /// <summary>
    /// Static and not readonly, like several fields below, so it can be reassigned at run time,
    /// unlike the const values.
    /// </summary>
    public static uint TUTORIAL_ENHANCE_UNIT_ID = 11;
    public static uint TUTORIAL_START_BOSS_TERRAIN_ID = 900;
    public static uint TUTORIAL_INCARNAM_NODE_3 = 103;
    public const uint TUTORIAL_POTION_ID = 2001;
    public const int GOLD_PER_GEM = 100;
    /// <summary>
    /// Promote takes one of this item per promotion, besides the gold.
    /// </summary>
    public const uint PROMOTION_MATERIAL_ID = 2102;

    // keys of the saved state and of PlayerPrefs
    public static string KEY_LANGUAGE = "language";
    /// <summary>
    /// Settings key set to 1 for a new player; GetSetting gives 0 for a key that was never set.
    /// </summary>
    public const string KEY_PUSHNOTIF_SETTING = "push_notification";
    public const string KEY_TUTORIAL_REG_GACHA_CLAIM = "tutorial_reg_gacha_claim";
    public const string KEY_TUTORIAL_PREMIUM_GACHA_CLAIM = "tutorial_premium_gacha_claim";
    public const string KEY_NEXT_ZONE = "next_zone";
    public static string KEY_NEXT_ZONE_ID = "next_zone_id";
    public static string KEY_CURRENT_ZONE_ID = "current_zone_id";
    /// <summary>
    /// Key inside each level_stats history entry; RecordQuestCleared stores the best star count
    /// under it.
    /// </summary>
    public static string KEY_LEVEL_STARS_GAINED = "stars";
    public const string KEY_PVP_MAIN_DATA = "pvp_main";
    public const string KEY_ARENA_END_BATTLE_RESPONSE = "arena_end_battle";
    /// <summary>
    /// Key in the arena data where SelectAlly stores its pick; GamePlayer saves that entry as
    /// selected_ally.
    /// </summary>
    public const string KEY_SELECTED_ALLY = "selected_ally";

    public const string SQLITE_DB_FILE_NAME = "localization.db";
    /// <summary>
    /// Static rather than const, so its value can be changed while the game runs.
    /// </summary>
    public static int DLC_PARALLEL_TASK_COUNT = 3;
}

/// <summary>Keys of the localized texts that the code names.</summary>
public static class LocalizationConstant
{
    /// <summary>
    /// Format strings whose {0} is filled with an id, so string.Format of UNITNAME_{0} with 12
    /// gives UNITNAME_12.
    /// </summary>
    public const string UNIT_NAME_TEXT = "UNITNAME_{0}";
    public const string UNIT_SKILL_DESCRIPTION_TEXT = "UNITSKILLDESC_{0}";
    public static string OK_TEXT = "BUTTON_OK";
    public static string YES_TEXT = "BUTTON_YES";
    public static string NO_TEXT = "BUTTON_NO";
    public static string POPUP_ERROR_TEXT = "POPUP_ERROR";
    public static string POPUP_CONNECTION_ERROR_TEXT = "POPUP_CONNECTION_ERROR";
    public static string POPUP_CONNECTION_ERROR_DESCRIPTION_TEXT = "POPUP_CONNECTION_ERROR_DESCRIPTION";
    public static string POPUP_DOWNLOAD_TEXT = "POPUP_DOWNLOAD";
    public static string POPUP_DOWNLOAD_FAILED_TEXT = "POPUP_DOWNLOAD_FAILED";
    public static string DOWNLOADING_ASSETS_TEXT = "DOWNLOADING_ASSETS";
    public static string HD_DOWNLOAD_TITLE_TEXT = "HD_DOWNLOAD_TITLE";
    public static string HD_DOWNLOAD_TEXT = "HD_DOWNLOAD";
}

/// <summary>Battle camera settings and resource folders.</summary>
public static class PriritraConstant
{
    public static float CAMERA_ZOOM_IN_DISTANCE = 2f;
    public static float CAMERA_ZOOM_ROTATION = 10f;
    public static float CAMERA_ZOOM_TIME = 0.3f;
    public const int COMBO_BUFF_TURN = 3;
    /// <summary>
    /// Ends with a slash, so a font name can be appended directly.
    /// </summary>
    public const string FONT_DIRECTORY = "Fonts/";
}

/// <summary>The languages of the text sheets; the names are the sheet's column headers.</summary>
public enum Language { DEFAULT, ENGLISH, FRENCH, ITALIAN, JAPANESE, PORTUGUESE, RUSSIAN, SIMPLIFIEDCHINESE, SPANISH, TRADITIONALCHINESE }

/// <summary>
/// Three integer colour channels; nothing here bounds their values.
/// </summary>
public struct RGB
{
    public int R;
    public int G;
    public int B;
}
