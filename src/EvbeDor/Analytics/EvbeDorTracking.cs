/*
 * Builds one CSV row per game event and hands it to AnalyticsFileManager under a file name from
 * TrackingConstants. Each row starts with a timestamp, or a date for view counts, followed by the
 * player key. Every field passes through quote, so commas and quotes inside a value stay within
 * one field. Most events are appended. View counts are kept per day in s_ViewCounts, saved
 * encrypted in PlayerPrefs and written through Modify. TrackInstall runs once per PlayerPrefs
 * lifetime and then calls TrackLogin, which stores the login time for the next login row.
 */
using EvbeDor.Analytics;
using EvbeDor.Map.MapTree;
using EvbeDor.Missions;
using JsonFx.Json;
using System.Collections.Generic;
using System.Text;
using UnityExtensions;
using UnityEngine;

namespace EvbeDor.Analytics
{
#region Tracking Interface

    /// <summary>
    /// Static, so all callers share s_ViewCounts and the same PlayerPrefs keys; PlayerPrefs is a
    /// Unity main-thread API, so these methods belong on that thread.
    /// </summary>
    public static class EvbeDorTracking
    {
        /// <summary>
        /// Today's view count per trackpoint; null until the first TrackViewCount call, then
        /// reloaded from PlayerPrefs whenever the stored "DATE" differs from today's date string.
        /// </summary>
        private static Dictionary<string, int> s_ViewCounts;

        // VIEW COUNT
        public static void TrackViewCount(string trackpoint)
        {
            // Reload when nothing is in memory yet or the day has rolled over; because the check
            // reads the stored "DATE" rather than a field, a new day is caught even after a
            // restart.
            if (s_ViewCounts == null || !AnalyticsFileManager.getStringForDate().Equals(PlayerPrefs.GetString("DATE")))
            {
                if (PlayerPrefs.HasKey(TrackingConstants.VIEW_COUNT))
                {
                    // Stored counts are encrypted JSON; Decrypt throws EncryptionException if the
                    // saved string cannot be read, and the exception leaves TrackViewCount before
                    // anything is counted.
                    s_ViewCounts = JsonReader.Deserialize<Dictionary<string, int>>(PlayerPrefs.GetString(TrackingConstants.VIEW_COUNT).Decrypt());
                    // Counts from an earlier day are dropped, so numbers restart at 1 each day;
                    // the new date is stored so later calls that day keep their counts.
                    if (!AnalyticsFileManager.getStringForDate().Equals(PlayerPrefs.GetString("DATE")))
                    {
                        s_ViewCounts.Clear();
                        PlayerPrefs.SetString("DATE", AnalyticsFileManager.getStringForDate());
                    }
                }
                else
                {
                    // No saved counts at all: start empty and stamp today's date.
                    s_ViewCounts = new Dictionary<string, int>();
                    PlayerPrefs.SetString("DATE", AnalyticsFileManager.getStringForDate());
                }
            }

            int lastVal = 0;
            // TryGetValue leaves lastVal at 0 for a new trackpoint, so the first view records 1; a
            // trackpoint already seen twice today records 3.
            s_ViewCounts.TryGetValue(trackpoint, out lastVal);
            lastVal += 1;
            s_ViewCounts[trackpoint] = lastVal;
            // Row layout: date, player key, trackpoint, running count for today.
            string tracking = quote(AnalyticsFileManager.getStringForDate()) + "," +
                                quote(EvbeDorUtilities.getPlayerKey()) + "," +
                                quote(trackpoint) + "," +
                                quote(lastVal.ToString());

            // Unlike the other events, this goes through Modify with the trackpoint as an extra
            // argument instead of Append.
            AnalyticsFileManager.Modify(TrackingConstants.VIEW_COUNT, trackpoint, tracking);
            // The whole dictionary is re-encrypted and saved on every call so the count survives a
            // restart; PlayerPrefs.Save flushes it right away.
            PlayerPrefs.SetString(TrackingConstants.VIEW_COUNT, JsonWriter.Serialize(s_ViewCounts).Encrypt());
            PlayerPrefs.Save();
        }

        // INSTALL
        public static void TrackInstall()
        {
            // GetInt returns the -1 default only while the INSTALL key has never been set, so this
            // branch runs once until PlayerPrefs is cleared; the flag is set first, so a repeated
            // call skips even if a later step throws.
            if (PlayerPrefs.GetInt(TrackingConstants.INSTALL, -1) < 0)
            {
                PlayerPrefs.SetInt(TrackingConstants.INSTALL, 1);

                // Row layout: time, player key, platform, device model, OS string, system language
                // name.
                string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                                quote(EvbeDorUtilities.getPlayerKey()) + "," +
                                quote(EvbeDorUtilities.CurrentDevicePlatform()) + "," +
                                quote(SystemInfo.deviceModel) + "," +
                                quote(SystemInfo.operatingSystem) + "," +
                                quote(Application.systemLanguage.ToString());

                AnalyticsFileManager.Save(TrackingConstants.INSTALL, result);
                // Track login because we know an install is successul when the player is created
                TrackLogin();
            }
        }

        // LOGIN
        public static void TrackLogin()
        {
            string result;
            // Null on the very first login; quote turns it into an empty field.
            string lastLoginTime = PlayerPrefs.GetString("LastLoginTime", null);
            string login_time = AnalyticsFileManager.getStringForTime();

            // Track Login
            Player gamePlayer = GameLoader.Instance.GameStateManager.GamePlayer;
            // With no loaded player no login row is written, but LastLoginTime below is still
            // overwritten.
            if (gamePlayer != null)
            {
                string soft_balance = string.Empty;
                // soft_balance stays an empty field when the player has no "resource1" entry.
                if (gamePlayer.resources.ContainsKey("resource1"))
                {
                    soft_balance = gamePlayer.resources["resource1"].ToString();
                }
                // Campaign fields are fixed: type and parameter always "0", participation always
                // 2.
                byte campaignParticipation = 2;
                result = quote(login_time) + "," +						//login_time
                         quote(lastLoginTime) + "," +					//last_login_time
                         quote(EvbeDorUtilities.getPlayerKey()) + "," +//user_id
                         quote(gamePlayer.name) + "," +					//name
                         quote(((int)gamePlayer.account_type).ToString()) + "," +	//account_type
                         quote(gamePlayer.level.ToString()) + "," +		//hero_level
                         quote(gamePlayer.exp.ToString()) + "," +		//hero_exp
                         quote(gamePlayer.social_id) + "," +				//social_id
                         quote(gamePlayer.social_type.ToString()) + "," +//social_type
                         quote(gamePlayer.galnovoLiveUserID) + "," +		//Gumilive account key
                         quote(gamePlayer.premium_currency.ToString()) + "," +	//premium_current
                         quote(soft_balance) + "," +						//soft_balance
                         quote("0") + "," +										//campaign_type
                         quote("0") + "," +										//additional_campaign_parameter
                         quote(campaignParticipation.ToString());				//campaign_participation

                AnalyticsFileManager.Append(TrackingConstants.LOGIN, result);
            }

            // Stored after the row is built, so each row's last_login_time is the previous call's
            // login_time.
            PlayerPrefs.SetString("LastLoginTime", login_time);
            PlayerPrefs.Save();
        }

        // TUTORIAL
        public static void TrackTutorial(int node, int tutorialStep)
        {
            // Row layout: time, player key, node, tutorial step.
            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(node.ToString()) + "," +
                            quote(tutorialStep.ToString());

            AnalyticsFileManager.Append(TrackingConstants.TUTORIAL, result);
        }

        // PLAYER LEVEL
        public static void TrackPlayerLevel(int previousLevel, int currentLevel, int expGained)
        {
            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(previousLevel.ToString()) + "," +
                            quote(currentLevel.ToString()) + "," +
                            quote(expGained.ToString());

            AnalyticsFileManager.Append(TrackingConstants.PLAYER_LEVEL, result);
        }

        // SPENDING EVENT
        public static void TrackResourceSpending(TrackingConstants.SPEND_EVENT eventSpent, TrackingConstants.RESOURCE_TYPE resourceType, int valueSpent)
        {
            // Enums are written as their integer values, e.g. SPEND_EVENT.RETRY_BATTLE as "3" and
            // RESOURCE_TYPE.GOLD as "2", so the numbering in TrackingConstants defines the
            // recorded codes.
            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(((int)eventSpent).ToString()) + "," +
                            quote(((int)resourceType).ToString()) + "," +
                            quote(valueSpent.ToString());

            AnalyticsFileManager.Append(TrackingConstants.SPENDING, result);
        }

        // UNITS
        public static void TrackUnits(int unitID, int unitUID, TrackingConstants.AREA areaChanged, int amountChanged)
        {
            // amountChanged is written as given, including any minus sign; areaChanged is its AREA
            // integer, e.g. MISSION is "2".
            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(unitID.ToString()) + "," +
                            quote(unitUID.ToString()) + "," +
                            quote(((int)areaChanged).ToString()) + "," +
                            quote(amountChanged.ToString());

            AnalyticsFileManager.Append(TrackingConstants.UNITS, result);
        }

        // UNITS EVOLVE
        public static void TrackUnitEvolution(int originalUnitID, int resultantUnitID, List<int> materialsUsed)
        {
            StringBuilder materials = new StringBuilder();
            // Material ids are joined with ';' into one quoted field, e.g. [4, 7, 7] becomes
            // "4;7;7"; repeats are kept, an empty list gives an empty field, and a null list
            // throws at the foreach.
            foreach (int materialId in materialsUsed)
            {
                materials.Append(materialId);
                materials.Append(";");
            }

            // TrimEnd drops the separator left after the last id.
            string materialsString = materials.ToString().TrimEnd(';');

            // Row layout: time, player key, original unit, resulting unit, materials.
            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(originalUnitID.ToString()) + "," +
                            quote(resultantUnitID.ToString()) + "," +
                            quote(materialsString);

            AnalyticsFileManager.Append(TrackingConstants.UNIT_EVOLUTION, result);
        }

        // UNIT FUSION
        public static void TrackUnitFusion(int unitID, int exp, List<int> materialsUsed)
        {
            // Same ';' join as TrackUnitEvolution.
            StringBuilder materials = new StringBuilder();
            foreach (int materialId in materialsUsed)
            {
                materials.Append(materialId);
                materials.Append(";");
            }

            string materialsString = materials.ToString().TrimEnd(';');

            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(unitID.ToString()) + "," +
                            quote(exp.ToString()) + "," +
                            quote(materialsString);
            AnalyticsFileManager.Append(TrackingConstants.UNIT_FUSION, result);
        }

        /// <summary>
        /// Unit slots go in fixed order, the ally first and then unit1 to unit5, each as its
        /// integer id.
        /// </summary>
        public static void TrackMissionEnter(int missionID, int allyUnitID, int unit1ID, int unit2ID, int unit3ID, int unit4ID, int unit5ID)
        {
            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(missionID.ToString()) + "," +
                            quote(allyUnitID.ToString()) + "," +
                            quote(unit1ID.ToString()) + "," +
                            quote(unit2ID.ToString()) + "," +
                            quote(unit3ID.ToString()) + "," +
                            quote(unit4ID.ToString()) + "," +
                            quote(unit5ID.ToString());

            AnalyticsFileManager.Append(TrackingConstants.MISSION_ENTER, result);
        }

        public static void TrackMissionExit(int missionID, bool success, int rewardGold)
        {
            // Success is written as "1" or "0" rather than True/False.
            string successStr = success == true ? "1" : "0";

            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(missionID.ToString()) + "," +
                             quote(successStr) + "," +
                            quote(rewardGold.ToString());

            AnalyticsFileManager.Append(TrackingConstants.MISSION_EXIT, result);
        }

        // ITEMS
        public static void TrackItems(int itemID, int itemUID, TrackingConstants.ITEM_TYPE type, TrackingConstants.AREA areaChanged, int amountChanged)
        {
            // type and areaChanged are written as their enum integers, so a weapon from gacha
            // gives "2" then "3".
            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(itemID.ToString()) + "," +
                            quote(itemUID.ToString()) + "," +
                            quote(((int)type).ToString()) + "," +
                            quote(((int)areaChanged).ToString()) + "," +
                            quote(amountChanged.ToString());

            AnalyticsFileManager.Append(TrackingConstants.ITEMS, result);
        }

        // CRAFTING
        public static void TrackCrafting(List<int> materialsUsed, int output)
        {
            StringBuilder materials = new StringBuilder();
            foreach (int materialId in materialsUsed)
            {
                materials.Append(materialId);
                materials.Append(";");
            }

            string materialsString = materials.ToString().TrimEnd(';');

            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(materialsString) + "," +
                            quote(output.ToString());

            AnalyticsFileManager.Append(TrackingConstants.CRAFTING, result);
        }

        // UNIT EQUIPMENT
        public static void TrackUnitEquipment(int unitID, bool attach)
        {
            // attach is written as "1" when attaching and "0" otherwise.
            string attachStr = attach == true ? "1" : "0";

            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(unitID.ToString()) + "," +
                            quote(attachStr);

            AnalyticsFileManager.Append(TrackingConstants.UNIT_EQUIPMENT, result);
        }

        // BUILDING UPGRADE
        public static void TrackBuildingUpgrade(int buildingID, int buildingLevel)
        {
            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(buildingID.ToString()) + "," +
                            quote(buildingLevel.ToString());

            AnalyticsFileManager.Append(TrackingConstants.BUILDING_UPGRADE, result);
        }

        // PAYMENT
        public static void TrackPayment(string productID, int amount, string locale, string currency, float price)
        {
            // price.ToString() follows the current culture, so the decimal separator can be a
            // comma; quoting keeps it inside one field.
            string result = quote(AnalyticsFileManager.getStringForTime()) + "," +
                            quote(EvbeDorUtilities.getPlayerKey()) + "," +
                            quote(productID) + "," +
                            quote(amount.ToString()) + "," +
                            quote(locale) + "," +
                            quote(currency) + "," +
                            quote(price.ToString());

            AnalyticsFileManager.Append(TrackingConstants.PAYMENT, result);
        }

        /// <summary>
        /// Wraps a value as a CSV field: null becomes an empty field and each embedded double quote
        /// is doubled, so a"b becomes "a""b".
        /// </summary>
        private static string quote(string item)
        {
            return "\"" + (item ?? "").Replace("\"", "\"\"") + "\"";
        }
    }

    #endregion

    /// <summary>
    /// Holds the file names passed as the first argument to AnalyticsFileManager and the enum codes
    /// written into rows. Each enum starts at 1 and counts up by one, so inserting or reordering
    /// members changes the codes recorded for every later member.
    /// </summary>
    public static class TrackingConstants
    {
        //Tracking Files
        public const string INSTALL = "new_install";
        public const string LOGIN = "login";
        public const string TUTORIAL = "tutorial";
        public const string PLAYER_LEVEL = "player_level_ups";
        public const string SPENDING = "spendings";
        public const string UNITS = "units";
        public const string UNIT_EVOLUTION = "units_evolution";
        public const string UNIT_FUSION = "units_fusion";
        public const string MISSION_ENTER = "mission_enter";
        public const string MISSION_EXIT = "mission_exit";
        public const string ITEMS = "items";
        public const string VIEW_COUNT = "clicks_count";
        public const string CRAFTING = "crafting";
        public const string UNIT_EQUIPMENT = "equ_unit_attach";
        public const string BUILDING_UPGRADE = "building_upgrades";
        public const string PAYMENT = "payment";

        //Item Types
        public enum ITEM_TYPE
        {
            CONSUMABLE = 1,
            WEAPON,
            ARMOUR,
            ACCESSORIES,
            MATERIAL,
        }

        //Application Areas
        public enum AREA
        {
            DAILY_LOGIN = 1,
            MISSION,
            GACHA,
            VORTEX,
            INBOX,
            BUNDLE,
            UNITS,
            CRAFT,
            ACHIEVEMENT,
            ARENA
        }

        //Resource Types
        public enum RESOURCE_TYPE
        {
            PREMIUM_CURRENCY = 1,
            GOLD,
            SOCIAL_POINTS,
            ARENA_POINTS,
            SHARD,
            PASS
        }

        //Wallet Earn Types
        public enum EARN_EVENT
        {
            PURCHASE_PRISMS = 1,
            BATTLE,
            EVENT_BATTLE,
            MISSION_LOG,
            INBOX,
            BUNDLE,
            UNIT_SALE,
            TUTORIAL,
            CODE_REDEMPTION,
            BUILDING_TAPPED,
            ACHIEVEMENTS,
            GACHA
        }

        //Wallet Spend Types
        public enum SPEND_EVENT
        {
            EXTEND_FRIEND_LIST = 1,
            EXTEND_UNIT_INVENTORY,
            RETRY_BATTLE,
            HERO_POWER_UP_PURCHASE,
            RESTORE_STAMINA,
            EXPAND_INVENTORY_SLOTS,
            ENHANCE_UNIT,
            EVOLVE_UNIT,
            SOCIAL_GACHA,
            PREMIUM_GACHA,
            BUNDLE,
            RESTORE_ENERGY,
            SHOP_PURCHASE,
            SHOP_REFRESH,
            CRAFT,
            GACHA_NORMAL,
            GACHA_PREMIUM,
            GACHA_VIP,
            UNIT_SKILL,
            UNIT_PROMO,
            UNIT_EVOLVE,
            UNIT_SHARD_SUMMON,
            STAMINA,
            ARENA_STAMINA,
            GOLD,
            EVENTS
        }

        /// <summary>
        /// Maps an equipment Type to an ITEM_TYPE: 3 gives ACCESSORIES and 2 gives ARMOUR, while 1,
        /// any other value and a null item all give WEAPON, so CONSUMABLE and MATERIAL never come
        /// from here.
        /// </summary>
        public static ITEM_TYPE GetEquipmentType(MItemEquipment eq)
        {
            if (eq == null)
            {
                return TrackingConstants.ITEM_TYPE.WEAPON;
            }

            TrackingConstants.ITEM_TYPE type = TrackingConstants.ITEM_TYPE.WEAPON;
            if (eq.Type == 3)
            {
                type = TrackingConstants.ITEM_TYPE.ACCESSORIES;
            }
            else if (eq.Type == 2)
            {
                type = TrackingConstants.ITEM_TYPE.ARMOUR;
            }
            else if (eq.Type == 1)
            {
                type = TrackingConstants.ITEM_TYPE.WEAPON;
            }

            return type;
        }
    }
}
