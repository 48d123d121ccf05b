/*
 * Forwards game events to several analytics SDKs: EvbeDorTracking, FiveRocks, AppsFlyer, MAT,
 * Metaps and Google Analytics, with each method choosing its own subset of them. Init runs the
 * setup for four of them in sequence. The track methods then call each SDK's static entry points
 * directly, and this class keeps no fields or state between calls. Category, action and label
 * strings are built by concatenating ids, enum names and levels, so one game event takes a
 * different shape at each service. Unsigned ids bound for EvbeDorTracking are turned into int
 * through ToString and int.Parse.
 */
using EvbeDor.Analytics;
using System.Collections.Generic;
using UnityEngine;

public static class AnalyticsManager
{
	/// <summary>
	/// Runs the setup routines in order: AppsFlyer, MAT, FiveRocks, then Metaps. Nothing here
	/// catches exceptions, so one that is thrown in an earlier routine stops the later ones.
	/// </summary>
	public static void Init()
	{
		InitAppsFlyer();
		InitMAT();
		InitFiveRocks();
		InitMetaps();
	}

	/// <summary>
	/// Uses a FiveRocks component already in the scene if there is one. Otherwise it instantiates
	/// the "FiveRocks" prefab from Resources. It then writes the iOS and Android ids and keys into
	/// the component's settings and turns debug off.
	/// </summary>
	private static void InitFiveRocks()
	{
		FiveRocksUnity.Internal.FiveRocksComponent fiveRocksComponent = Object.FindObjectOfType<FiveRocksUnity.Internal.FiveRocksComponent>();
		if (fiveRocksComponent == null)
		{
			// Resources.Load returns null when no asset of that name sits under a Resources
			// folder. That case logs an error and leaves before Instantiate.
			Object @object = Resources.Load("FiveRocks");
			if (@object == null)
			{
				Debug.LogError("FiveRocks prefab not found!");
				return;
			}
			// The cast throws if the loaded asset is not a GameObject. GetComponent returns null
			// when the prefab lacks the component, and the check below then catches that.
			GameObject gameObject = (GameObject)Object.Instantiate(@object);
			fiveRocksComponent = gameObject.GetComponent<FiveRocksUnity.Internal.FiveRocksComponent>();
		}
		if (fiveRocksComponent == null)
		{
			Debug.LogError("FiveRocks object not found!");
			return;
		}
		FiveRocksUnity.Internal.FiveRocksSettings settings = fiveRocksComponent.settings;
		settings.IosSettings.AppId = "YOUR_FIVEROCKS_IOS_APP_ID";
		settings.IosSettings.AppKey = "YOUR_FIVEROCKS_IOS_APP_KEY";
		settings.AndroidSettings.AppId = "YOUR_FIVEROCKS_ANDROID_APP_ID";
		settings.AndroidSettings.AppKey = "YOUR_FIVEROCKS_ANDROID_APP_KEY";
		settings.DebugEnabled = false;
		FiveRocksUnity.FiveRocks.SetGcmSender(string.Empty);
	}

	/// <summary>
	/// Sets the dev key before reporting the launch. trackLogin reports a launch again, so a
	/// session with a login sends two launch reports.
	/// </summary>
	public static void InitAppsFlyer()
	{
		AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.trackAppLaunch();
	}

	/// <summary>
	/// Starts MAT with the advertiser id and conversion key, sets the package name and measures a
	/// session. After that it reads a device id through a Java call and passes it to MAT.
	/// </summary>
	public static void InitMAT()
	{
		MATBinding.Init("YOUR_MAT_ADVERTISER_ID", "YOUR_MAT_CONVERSION_KEY");
		MATBinding.SetPackageName("sg.galnovo.priritra");
		MATBinding.MeasureSession();
		AndroidJavaObject androidJavaObject = new AndroidJavaObject("android.telephony.TelephonyManager", new object[0]);
		if (androidJavaObject != null)
		{
			string deviceId = androidJavaObject.Call<string>("getDeviceId", new object[0]);
			MATBinding.SetDeviceId(deviceId);
		}
	}

	/// <summary>
	/// Metaps setup only turns on its logging.
	/// </summary>
	public static void InitMetaps()
	{
		MetapsAnalyticsScript.SetLogEnabled(true);
	}

	public static void InitGoogleAnalytics()
	{
	}

	/// <summary>
	/// The install event goes to EvbeDor, Metaps and Google only. FiveRocks, AppsFlyer and MAT get
	/// no install event from this method.
	/// </summary>
	public static void trackInstall()
	{
		EvbeDorTracking.TrackInstall();
		MetapsAnalyticsScript.TrackEvent("Players", "Install");
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Init").SetEventAction("FreshInstall"));
	}

	/// <summary>
	/// The player key from EvbeDorUtilities becomes the user id on FiveRocks, MAT, AppsFlyer and
	/// Metaps, and each then gets its login event. Google gets a login event with value 1 but no
	/// user id.
	/// </summary>
	public static void trackLogin()
	{
		EvbeDorTracking.TrackLogin();
		string playerKey = EvbeDor.EvbeDorUtilities.getPlayerKey();
		FiveRocksUnity.FiveRocks.SetUserId(playerKey);
		// This launch report goes out before the AppsFlyer customer id is set two lines later.
		AppsFlyer.trackAppLaunch();
		MATBinding.SetUserId(playerKey);
		MATBinding.MeasureAction("Login");
		AppsFlyer.setCustomerUserID(playerKey);
		AppsFlyer.trackEvent("login", string.Empty);
		MetapsAnalyticsScript.SetUserProfile(playerKey, string.Empty);
		MetapsAnalyticsScript.TrackEvent("Players", "Login");
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Init").SetEventAction("Login").SetEventLabel("Number of Logins").SetEventValue(1L));
	}

	/// <summary>
	/// Builds the label "{node}_{state name}". For example, node 3 whose TutorialCPStateID member
	/// is named Intro gives "3_Intro". Google adds the step, giving "3_Intro_step_2" for step 2.
	/// MAT and Metaps get only the state name, so steps of one node look alike there.
	/// </summary>
	public static void trackTutorial(int node, int step)
	{
		EvbeDorTracking.TrackTutorial(node, step);
		// Casting an int to an enum never fails. A node with no matching member prints as its
		// number, so node 99 gives "99_99".
		TutorialCPStateID tutorialCPStateID = (TutorialCPStateID)node;
		FiveRocksUnity.FiveRocks.TrackEvent("Players", "Tutorial", string.Format("{0}_{1}", node, tutorialCPStateID), string.Empty, string.Format("{0}_{1}", node, tutorialCPStateID), 1L, null, 0L, null, 0L);
		MATBinding.MeasureActionWithRefId("Tutorial", tutorialCPStateID.ToString());
		MetapsAnalyticsScript.TrackEvent("Tutorial", tutorialCPStateID.ToString());
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Players").SetEventAction("Tutorial").SetEventLabel(string.Format("{0}_{1}", node, tutorialCPStateID) + "_step_" + step).SetEventValue(1L));
	}

	/// <summary>
	/// Unlike trackTutorial, this sends nothing to EvbeDorTracking.
	/// </summary>
	public static void trackTutorialComplete()
	{
		FiveRocksUnity.FiveRocks.TrackEvent("TutorialCompleted", 1L);
		MATBinding.MeasureAction("TutorialCompleted");
		MetapsAnalyticsScript.TrackEvent("Tutorial", "Completed");
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Players").SetEventAction("TutorialCompleted").SetEventLabel("Number of Tutorial Completions").SetEventValue(1L));
	}

	/// <summary>
	/// The friend count goes only to FiveRocks.
	/// </summary>
	public static void trackTotalFriend()
	{
		int totalFriend = GameUtility.GetGamePlayer().GetTotalFriend();
		FiveRocksUnity.FiveRocks.SetUserFriendCount(totalFriend);
	}

	public static void trackPlayerLevel()
	{
		int currentLevel = GameUtility.GetGamePlayer().GetCurrentLevel();
		// This reuses the three-argument overload with equal levels. With no level change, only
		// EvbeDor and SetUserLevel are called, which leaves the Metaps level event to the
		// next lines.
		trackPlayerLevel(currentLevel, currentLevel, 0);
		FiveRocksUnity.FiveRocks.SetUserLevel(currentLevel);
		// MAT receives the game player's name as its user name.
		MATBinding.SetUserName(GameUtility.GetGamePlayer().name);
		MetapsAnalyticsScript.TrackEvent("Players", "Level", currentLevel);
		// Google's event value here is the level itself, not a count of one.
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Players").SetEventAction("Game Start").SetEventLabel("Player Level").SetEventValue(currentLevel));
	}

	/// <summary>
	/// EvbeDor always gets both levels and expGained, and FiveRocks always gets the current level.
	/// MAT and Metaps hear only of a real change. Going from 4 to 5 sends "Player-Level" with ref
	/// id "5" and a Metaps level event of 5. Going from 5 to 5 sends neither.
	/// </summary>
	public static void trackPlayerLevel(int previousLevel, int currentLevel, int expGained)
	{
		EvbeDorTracking.TrackPlayerLevel(previousLevel, currentLevel, expGained);
		FiveRocksUnity.FiveRocks.SetUserLevel(currentLevel);
		if (previousLevel != currentLevel)
		{
			MATBinding.MeasureActionWithRefId("Player-Level", currentLevel.ToString());
			MetapsAnalyticsScript.TrackEvent("Players", "Level", currentLevel);
		}
	}

	/// <summary>
	/// mission is dereferenced without a check, so it must not be null. Quests use mission.ID cast
	/// to int, and other missions use NodeId. For level 7 and mission 12, the Google label is
	/// "level_7_mission_12_level_7".
	/// </summary>
	public static void trackPlayerLevelUp(bool isQuest, MLevelStats mission, uint leaderID, int level)
	{
		int missionId = isQuest ? ((int)mission.ID) : mission.NodeId;
		FiveRocksUnity.FiveRocks.TrackEvent("Players", "Level Up", "level_" + level.ToString(), "mission_" + missionId, "level_" + level.ToString(), 1L, null, 0L, null, 0L);
		MetapsAnalyticsScript.TrackEvent("Players", "Level Up", level);
		string label = "level_" + level.ToString() + "_mission_" + missionId + "_level_" + level.ToString();
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Level Up").SetEventAction("Game Start").SetEventLabel(label).SetEventValue(1L));
	}

	/// <summary>
	/// location names the FiveRocks and Metaps view events and is also logged to Google as the
	/// screen name.
	/// </summary>
	public static void trackViewCount(string location)
	{
		EvbeDorTracking.TrackViewCount(location);
		FiveRocksUnity.FiveRocks.TrackEvent("Players", "View", location, string.Empty, 0L);
		MetapsAnalyticsScript.TrackEvent("Players", "View_" + location);
		GoogleAnalyticsV3.getInstance().LogScreen(location);
	}

	/// <summary>
	/// The Facebook user id goes only to MAT. The other services get a plain counting event.
	/// </summary>
	public static void trackFacebookLogin(string userID)
	{
		MATBinding.SetFacebookUserId(userID);
		FiveRocksUnity.FiveRocks.TrackEvent("Players", "Facebook Login", 1L);
		MetapsAnalyticsScript.TrackEvent("Players", "Facebook Login");
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Players").SetEventAction("Facebook Login").SetEventLabel("Number of Logins").SetEventValue(1L));
	}

	/// <summary>
	/// Reports the purchase to all six services. AppsFlyer gets the currency code first and then
	/// the price as text, and float.ToString follows the current culture's decimal separator.
	/// </summary>
	public static void trackPayment(string currency, string locale, float price, string productId, string productName, int amount)
	{
		EvbeDorTracking.TrackPayment(productId, amount, locale, currency, price);
		AppsFlyer.setCurrencyCode(currency);
		AppsFlyer.trackEvent("payment", price.ToString());
		FiveRocksUnity.FiveRocks.TrackPurchase(productId, currency, (double)price, null);
		// Besides TrackPurchase, FiveRocks gets a Shop/Package event whose count is the purchased
		// amount.
		FiveRocksUnity.FiveRocks.TrackEvent("Shop", "Package", productId, string.Empty, productId, amount, null, 0L, null, 0L);
		MATBinding.MeasureActionWithRevenue("Purchase", price, currency, productId);
		// The MAT user is marked as paying on every purchase reported here.
		MATBinding.SetPayingUser(true);
		MetapsAnalyticsScript.TrackPurchase(productId, (double)price, currency);
		// The transaction id comes from the product id alone, so "gems_100" gives "TRANSACTION:
		// gems_100". Revenue is the price as a double, and tax and shipping are zero.
		GoogleAnalyticsV3.getInstance().LogTransaction(new TransactionHitBuilder().SetTransactionID("TRANSACTION: " + productId).SetAffiliation("Shop Package Purchase").SetRevenue((double)price)
			.SetTax(0.0)
			.SetShipping(0.0)
			.SetCurrencyCode(currency));
	}

	/// <summary>
	/// The resource enum name forms the action. A resource type named Gold gives "Spent_Gold" for
	/// FiveRocks and Metaps and "Spend_Gold" for Google. FiveRocks gets two events per spend: the
	/// first passes spentValue as its value, and the second passes the spend event name as label
	/// and spentValue as count.
	/// </summary>
	public static void trackResourceSpending(TrackingConstants.SPEND_EVENT eventSpent, TrackingConstants.RESOURCE_TYPE resourceType, int spentValue)
	{
		EvbeDorTracking.TrackResourceSpending(eventSpent, resourceType, spentValue);
		FiveRocksUnity.FiveRocks.TrackEvent("Resource", "Spent_" + resourceType, eventSpent.ToString(), string.Empty, spentValue);
		MetapsAnalyticsScript.TrackSpend("Resource", "Spent_" + resourceType, spentValue);
		FiveRocksUnity.FiveRocks.TrackEvent("Resource", "Spent_" + resourceType, eventSpent.ToString(), string.Empty, eventSpent.ToString(), spentValue, null, 0L, null, 0L);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Resource").SetEventAction("Spend_" + resourceType).SetEventLabel(eventSpent.ToString())
			.SetEventValue(spentValue));
	}

	/// <summary>
	/// mission may be null here, and missionId then stays 0. A mission whose id is really 0 is
	/// labelled the same way as no mission in the later events.
	/// </summary>
	public static void trackResourceEarning(TrackingConstants.EARN_EVENT eventEarned, TrackingConstants.RESOURCE_TYPE resourceType, int earnValue, bool bought, bool isQuest, MLevelStats mission)
	{
		int missionId = 0;
		if (mission != null)
		{
			missionId = (isQuest ? ((int)mission.ID) : mission.NodeId);
		}
		// This first FiveRocks event always uses "mission_" + missionId, so a call with no mission is
		// labelled "mission_0".
		FiveRocksUnity.FiveRocks.TrackEvent("Resource", "Earned_" + resourceType, eventEarned.ToString(), string.Empty, "mission_" + missionId, earnValue, null, 0L, null, 0L);
		MetapsAnalyticsScript.TrackEvent("Resource", "Earned_" + resourceType, earnValue);
		// The label is chosen from missionId. 15 gives "mission_15", and 0 falls back to the earn
		// event's enum name.
		FiveRocksUnity.FiveRocks.TrackEvent("Resource", "Earned_" + resourceType, eventEarned.ToString(), string.Empty, (missionId != 0) ? ("mission_" + missionId) : eventEarned.ToString(), earnValue, null, 0L, null, 0L);
		string label = (missionId != 0) ? ("mission_" + missionId) : eventEarned.ToString();
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Resource").SetEventAction("Earned_" + resourceType).SetEventLabel(label)
			.SetEventValue(earnValue));
	}

	/// <summary>
	/// The same unit change goes to four services. The area enum name is the FiveRocks parameter
	/// and part of the Google action, and the unit id forms the label.
	/// </summary>
	public static void trackUnit(uint unitID, uint unitUID, TrackingConstants.AREA area, int amountChanged)
	{
		// int.Parse of a uint above int.MaxValue throws OverflowException. When that happens, none
		// of the following events are sent.
		EvbeDorTracking.TrackUnits(int.Parse(unitID.ToString()), int.Parse(unitUID.ToString()), area, amountChanged);
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Units", area.ToString(), string.Empty, "unit_" + unitID, amountChanged, null, 0L, null, 0L);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Units_" + unitID, amountChanged);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Units: " + area).SetEventLabel("unit_" + unitID)
			.SetEventValue(amountChanged));
	}

	/// <summary>
	/// Shard changes go only to Google, with the area in the action and the unit id in the label.
	/// </summary>
	public static void trackUnitShard(uint unitID, TrackingConstants.AREA area, int shardAmount)
	{
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Shards: " + area).SetEventLabel("unit_" + unitID)
			.SetEventValue(shardAmount));
	}

	/// <summary>
	/// Follows the same pattern as trackUnit, except that the item type enum name fills FiveRocks'
	/// fourth parameter.
	/// </summary>
	public static void trackItems(uint itemID, uint itemUID, TrackingConstants.ITEM_TYPE type, TrackingConstants.AREA areaChanged, int amountChanged)
	{
		// An id above int.MaxValue makes int.Parse throw here, before any event goes out.
		EvbeDorTracking.TrackItems(int.Parse(itemID.ToString()), int.Parse(itemUID.ToString()), type, areaChanged, amountChanged);
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Items", areaChanged.ToString(), type.ToString(), "item_" + itemID, amountChanged, null, 0L, null, 0L);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Items_" + itemID, amountChanged);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Items: " + areaChanged).SetEventLabel("item_" + itemID)
			.SetEventValue(amountChanged));
	}

	/// <summary>
	/// mission must not be null. The mission id is sent as the event value rather than as part of a
	/// label, and the Google label is the fixed text "mission_ID ".
	/// </summary>
	public static void trackOutOfEnergy(bool isQuest, MLevelStats mission)
	{
		int missionId = isQuest ? ((int)mission.ID) : mission.NodeId;
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Out Of Energy", "mission_ID", null, missionId);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Out_Of_Energy_MissionID_", missionId);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Out of Energy").SetEventLabel("mission_ID ")
			.SetEventValue(missionId));
	}

	/// <summary>
	/// FiveRocks gets six events: five unit slots plus the ally. Metaps and Google each get five,
	/// one per slot, and leave out the ally.
	/// </summary>
	public static void trackMissionEnter(uint missionID, uint allyUnitID, uint unit1ID, uint unit2ID, uint unit3ID, uint unit4ID, uint unit5ID)
	{
		// All seven ids pass through int.Parse, so any id above int.MaxValue throws before a
		// single event is sent.
		EvbeDorTracking.TrackMissionEnter(int.Parse(missionID.ToString()), int.Parse(allyUnitID.ToString()), int.Parse(unit1ID.ToString()), int.Parse(unit2ID.ToString()), int.Parse(unit3ID.ToString()), int.Parse(unit4ID.ToString()), int.Parse(unit5ID.ToString()));
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Unit_Used", "mission_" + missionID, "unit_" + unit1ID, 0L);
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Unit_Used", "mission_" + missionID, "unit_" + unit2ID, 0L);
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Unit_Used", "mission_" + missionID, "unit_" + unit3ID, 0L);
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Unit_Used", "mission_" + missionID, "unit_" + unit4ID, 0L);
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Unit_Used", "mission_" + missionID, "unit_" + unit5ID, 0L);
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Ally_Unit_Used", "mission_" + missionID, "unit_" + allyUnitID, 0L);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Unit_Used_" + unit1ID);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Unit_Used_" + unit2ID);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Unit_Used_" + unit3ID);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Unit_Used_" + unit4ID);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Unit_Used_" + unit5ID);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Unit used in mission_" + missionID).SetEventLabel("unit_ " + unit1ID)
			.SetEventValue(1L));
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Unit used in mission_" + missionID).SetEventLabel("unit_ " + unit2ID)
			.SetEventValue(1L));
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Unit used in mission_" + missionID).SetEventLabel("unit_ " + unit3ID)
			.SetEventValue(1L));
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Unit used in mission_" + missionID).SetEventLabel("unit_ " + unit4ID)
			.SetEventValue(1L));
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Unit used in mission_" + missionID).SetEventLabel("unit_ " + unit5ID)
			.SetEventValue(1L));
	}

	/// <summary>
	/// success picks the action text. For mission 42 with success, FiveRocks gets
	/// "Mission_Complete" labelled "ID_42", Metaps gets "Mission_Complete_MissionID_42", and Google
	/// gets "Mission_Complete" labelled "ID 42".
	/// </summary>
	public static void trackMissionExit(uint missionID, bool success, SecureUInt rewardGold)
	{
		// rewardGold reaches EvbeDor by parsing its ToString result, so that text must be a number
		// int.Parse accepts.
		EvbeDorTracking.TrackMissionExit(int.Parse(missionID.ToString()), success, int.Parse(rewardGold.ToString()));
		string text = (!success) ? "Mission_InComplete" : "Mission_Complete";
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", text, string.Empty, string.Empty, "ID_" + missionID, 1L, null, 0L, null, 0L);
		MetapsAnalyticsScript.TrackEvent("In-Game", text + "_MissionID_" + missionID);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction(text).SetEventLabel("ID " + missionID)
			.SetEventValue(1L));
	}

	/// <summary>
	/// Only EvbeDor and Metaps receive mission success. trackMissionExit is the path that also
	/// reports to FiveRocks and Google.
	/// </summary>
	public static void trackMissionSuccess(MLevelStats mission, SecureUInt rewardGold)
	{
		// Here the reward is converted by casts rather than parsing. In the default unchecked
		// context, a value above int.MaxValue wraps to a negative int instead of throwing.
		EvbeDorTracking.TrackMissionExit((int)mission.ID, true, (int)(uint)rewardGold);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Mission_Complete_MissionID_" + mission.ID);
	}

	/// <summary>
	/// This is the failure counterpart of trackMissionSuccess. It reports to the same two services,
	/// with success false.
	/// </summary>
	public static void trackMissionFailed(MLevelStats mission, SecureUInt rewardGold)
	{
		EvbeDorTracking.TrackMissionExit((int)mission.ID, false, (int)(uint)rewardGold);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Mission_InComplete_MissionID_" + mission.ID);
	}

	/// <summary>
	/// A retry goes only to FiveRocks, with the mission id as a long value, and to Metaps.
	/// </summary>
	public static void trackMissionRetry(MLevelStats mission)
	{
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Mission_Retry", "mission_ID", null, (long)mission.ID);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Mission_Retry_MissionID_" + mission.ID);
	}

	/// <summary>
	/// The gacha name serves as both the FiveRocks parameter and the label, and Google counts one
	/// activation.
	/// </summary>
	public static void trackGachaActivate(string gachaName)
	{
		FiveRocksUnity.FiveRocks.TrackEvent("Gacha", "Activate", gachaName, string.Empty, gachaName, 1L, null, 0L, null, 0L);
		MetapsAnalyticsScript.TrackEvent("Gacha", "Activate_" + gachaName);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Gacha").SetEventAction("Activate").SetEventLabel(gachaName)
			.SetEventValue(1L));
	}

	/// <summary>
	/// premium switches every name: MAT gets "Gacha_Honor" or "Gacha_Regular", Metaps gets
	/// "Premium" or "Normal", and Google's category is "Premium" or "Normal Gacha". Only FiveRocks
	/// carries the item quantity as its value, with the label "{type}_{id}".
	/// </summary>
	public static void trackGachaReward(bool premium, GachaItem item, string gachaName)
	{
		string text = item.Type.ToString();
		FiveRocksUnity.FiveRocks.TrackEvent("Gacha", "Reward_" + gachaName, text, string.Empty, text + "_" + item.ID, item.Quantity, null, 0L, null, 0L);
		string actionName = (!premium) ? "Gacha_Regular" : "Gacha_Honor";
		MATBinding.MeasureActionWithRefId(actionName, item.ID.ToString());
		MetapsAnalyticsScript.TrackEvent("Gacha", "Reward_" + ((!premium) ? "Normal" : "Premium") + "_ItemID_" + item.ID, 1);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory((!premium) ? "Normal Gacha" : "Premium").SetEventAction("Reward " + item.Type).SetEventLabel("ID_" + item.ID)
			.SetEventValue(1L));
	}

	public static void trackUnitEvolution(uint originalUnitID, uint resultantUnitID, List<uint> materialsUsed)
	{
		// The materials list is converted to ints for EvbeDor only. An element above int.MaxValue
		// throws here.
		List<int> list = new List<int>();
		foreach (uint item in materialsUsed)
		{
			list.Add(int.Parse(item.ToString()));
		}
		EvbeDorTracking.TrackUnitEvolution(int.Parse(originalUnitID.ToString()), int.Parse(resultantUnitID.ToString()), list);
		// FiveRocks receives both unit ids as two named values in one event. Google sends two
		// events whose values are the ids themselves.
		FiveRocksUnity.FiveRocks.TrackEvent("Team", "Unit_Evolve", "ToEvolve", null, "Orignal_Unit", originalUnitID, "Resultant_Unit", resultantUnitID, null, 0L);
		MetapsAnalyticsScript.TrackEvent("Gacha", "Unit_Evolve_Orignal_Unit_" + originalUnitID + "_Resultant_Unit_" + resultantUnitID);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Team").SetEventAction("Unit_Evolve").SetEventLabel("Orignal_Unit")
			.SetEventValue(originalUnitID));
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Team").SetEventAction("Unit_Evolve").SetEventLabel("Resultant_Unit")
			.SetEventValue(resultantUnitID));
	}

	/// <summary>
	/// exp and materials go only to EvbeDor. The other services get the unit id and the level that
	/// unit.GetCurrentLevel returns at call time.
	/// </summary>
	public static void trackUnitFusion(Unit unit, uint exp, List<uint> materialsUsed)
	{
		List<int> list = new List<int>();
		foreach (uint item in materialsUsed)
		{
			list.Add(int.Parse(item.ToString()));
		}
		EvbeDorTracking.TrackUnitFusion(int.Parse(unit.unit_id.ToString()), int.Parse(exp.ToString()), list);
		FiveRocksUnity.FiveRocks.TrackEvent("Team", "Unit_Level_Up", "Unit", null, "Unit_ID", unit.unit_id, "Unit_Level", unit.GetCurrentLevel(), null, 0L);
		MetapsAnalyticsScript.TrackEvent("Gacha", "Unit_Level_Up_UnitID" + unit.unit_id + "_Unit_Level_" + unit.GetCurrentLevel());
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Team").SetEventAction("Unit_Level_Up").SetEventLabel("Unit_ID" + unit.unit_id)
			.SetEventValue(unit.GetCurrentLevel()));
	}

	/// <summary>
	/// The equipment id reaches only Metaps. Google's value is 1 for attach and 0 for detach.
	/// </summary>
	public static void trackUnitEquipment(uint unitId, uint equip_id, bool isAttached)
	{
		EvbeDorTracking.TrackUnitEquipment(int.Parse(unitId.ToString()), isAttached);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Equipment_UnitID_" + unitId + "_EquipID_" + equip_id);
		int value = (!isAttached) ? 0 : 1;
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Team").SetEventAction("Unit_Equip").SetEventLabel("Unit_ID" + unitId)
			.SetEventValue(value));
	}

	/// <summary>
	/// A building upgrade is not sent to Google. FiveRocks and Metaps carry the level as the value.
	/// </summary>
	public static void trackBuildingUpgraded(string buildingType, uint buildingId, int level)
	{
		EvbeDorTracking.TrackBuildingUpgrade(int.Parse(buildingId.ToString()), level);
		FiveRocksUnity.FiveRocks.TrackEvent("Building", buildingType, buildingId.ToString(), null, level);
		MetapsAnalyticsScript.TrackEvent("Building", buildingType + "_" + buildingId, level);
	}

	/// <summary>
	/// The crafted output id is the value for FiveRocks and Metaps. Google puts it in the label
	/// "Item_ID{output}" and counts 1.
	/// </summary>
	public static void trackCrafting(List<int> materialsUsed, int output)
	{
		EvbeDorTracking.TrackCrafting(materialsUsed, output);
		FiveRocksUnity.FiveRocks.TrackEvent("Village", "Crafting", output);
		MetapsAnalyticsScript.TrackEvent("Village", "Crafting", output);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("Blacksmith").SetEventAction("Crafted Equipment").SetEventLabel("Item_ID" + output)
			.SetEventValue(1L));
	}

	/// <summary>
	/// Only a counting event is sent, to FiveRocks and Metaps.
	/// </summary>
	public static void trackFriendRequestAccepted(string friendID)
	{
		FiveRocksUnity.FiveRocks.TrackEvent("Social", "Friend_Request_Accepted", 1L);
		MetapsAnalyticsScript.TrackEvent("Social", "Friend_Request_Accepted");
	}

	/// <summary>
	/// FiveRocks keeps type and difficulty as separate parameters, while Metaps and Google
	/// concatenate them. Type Boss, difficulty Hard and level 3 give Metaps
	/// "Vortex_Boss_Hard_Level_3".
	/// </summary>
	public static void TrackVortex(string type, string difficulty, int level)
	{
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Vortex", type, difficulty, "Level_" + level, 1L, null, 0L, null, 0L);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Vortex_" + type + "_" + difficulty + "_Level_" + level);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Enter VortexType: " + type + " Difficulty: " + difficulty).SetEventLabel("Level_" + level)
			.SetEventValue(1L));
	}

	/// <summary>
	/// The player level appears in the label for every service, and each counts one arena entry.
	/// </summary>
	public static void TrackArena(int playerLevel)
	{
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Arena", "Level_" + playerLevel, string.Empty, string.Empty, 1L, null, 0L, null, 0L);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Arena_PlayerLevel_" + playerLevel);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Arena").SetEventLabel("Level_" + playerLevel)
			.SetEventValue(1L));
	}

	/// <summary>
	/// FiveRocks gets two events per shop entry: one counting 1 with "Enter" as label, and one with
	/// value 0 and a null fourth parameter.
	/// </summary>
	public static void TrackShopEnter(string type)
	{
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Shop_" + type, "Enter", string.Empty, "Enter", 1L, null, 0L, null, 0L);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Shop_" + type + "_Enter");
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Shop_" + type, "Enter", null, 0L);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Enter Shop").SetEventLabel("Shop_" + type)
			.SetEventValue(1L));
	}

	/// <summary>
	/// This follows the same two-event FiveRocks pattern as TrackShopEnter, with "Refresh" in place
	/// of "Enter".
	/// </summary>
	public static void TrackShopRefresh(string type)
	{
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Shop_" + type, "Refresh", string.Empty, "Refresh", 1L, null, 0L, null, 0L);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Shop_" + type + "_Refresh");
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Shop_" + type, "Refresh", null, 0L);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Refresh Shop").SetEventLabel("Shop_" + type)
			.SetEventValue(1L));
	}

	/// <summary>
	/// Type and name are separate parameters for FiveRocks and concatenated for Metaps and Google.
	/// </summary>
	public static void TrackDungeonComplete(string type, string name)
	{
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Dungeon", type, string.Empty, name, 1L, null, 0L, null, 0L);
		MetapsAnalyticsScript.TrackEvent("In-Game", "Dungeon_" + type + "_" + name);
		GoogleAnalyticsV3.getInstance().LogEvent(new EventHitBuilder().SetEventCategory("In-Game").SetEventAction("Dungeon Complete").SetEventLabel("Dungeon Type " + type + " Name " + name)
			.SetEventValue(1L));
	}

	/// <summary>
	/// Only FiveRocks is told. The player level goes in as text in the fourth parameter, and the
	/// dungeon name is the label.
	/// </summary>
	public static void TrackDungeonCompleteWithLevel(string type, string name, int playerLevel)
	{
		FiveRocksUnity.FiveRocks.TrackEvent("In-Game", "Dungeon_" + type, name, playerLevel.ToString(), name, 1L, null, 0L, null, 0L);
	}

	/// <summary>
	/// A count of -1 is the default and leaves the count parameter empty, so a real count of -1
	/// cannot be reported. Count 5 gives "Count_5", and amount is always the value.
	/// </summary>
	public static void TrackGemWithCount(string type, int amount, int count = -1)
	{
		FiveRocksUnity.FiveRocks.TrackEvent("Gem", type, (count != -1) ? ("Count_" + count) : string.Empty, string.Empty, "Amount", amount, null, 0L, null, 0L);
	}
}
