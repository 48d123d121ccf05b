/*
 * Checks code that faces the platform: the tracking CSV files and the encrypted view count,
 * Facebook sign-in against a local server, store purchases with and without payment, and the local
 * notifications scheduled on pause. The tests that change a global, IABWrapper.Paid or
 * Application.platform, set it back in finally so later tests start from the defaults.
 */
using System.IO;
using System.Linq;
using EvbeDor;
using EvbeDor.Analytics;
using UnityEngine;
using UnityExtensions;
using Xunit;

public class PlatformTests
{
    /// <summary>
    /// Waits for buttons that show only after loading or a server answer, then taps them.
    /// </summary>
    static void TapWhenShown(string name)
    {
        World.RunUntil(() => GameObject.Find(name) != null);
        World.Tap(name);
    }

    [Fact]
    public void AQuestWrittenToTheTrackingFiles_AndTheViewCountKeptEncrypted()
    {
        BattleTests.EnterQuest(101);
        string missions = File.ReadAllText(Path.Combine(Application.persistentDataPath, "tracking", TrackingConstants.MISSION_ENTER + ".csv"));
        // The quest ID is written quoted in the mission-enter CSV.
        Assert.Contains("\"101\"", missions);
        AnalyticsManager.trackViewCount("Shop");
        AnalyticsManager.trackViewCount("Shop");
        string stored = PlayerPrefs.GetString(TrackingConstants.VIEW_COUNT);
        // The stored string never holds the screen name as plain text, but decrypted it shows the
        // count 2 from the two calls above.
        Assert.DoesNotContain("Shop", stored);
        Assert.Contains("\"Shop\":2", stored.Decrypt());
    }

    [Fact]
    public void TheFacebookButtonSignsInAndMapsTheAccountToThePlayer()
    {
        World.Reset();
        using (World.StartServer(out _))
        {
            World.Start();
            TapWhenShown("AgreeButton");
            TapWhenShown("FacebookButton");
            // Both the bound account and a non-empty friend list are waited for before social_id
            // is compared with FB.UserId.
            World.RunUntil(() => FacebookHelper.IsFacebookAccountBound() && FacebookHelper.fbFriends.Count > 0);
            Assert.Equal(FB.UserId, GameUtility.GetGamePlayer().social_id);
        }
    }

    [Fact]
    public void APurchaseIsRefusedUnpaid_AndCompletesOnlyWhereTheStorePays()
    {
        World.Boot();
        World.Frames(1);
        Service.Get<SceneService>().EnterMainScreen(false);
        World.Tap("GemShopButton");
        World.Tap("Pack_gems_10");
        Assert.Contains(Object.FindObjectsOfType<UILabel>(), l => l.text == "Purchases are not available on this device.");
        // InAppPurchasing is back to false after the refusal, so no purchase is left marked as
        // running.
        Assert.False(GameStatus.InAppPurchasing);
        try
        {
            IABWrapper.Paid = true;
            World.Tap("GemShopButton");
            World.Tap("Pack_gems_60");
            Assert.Contains(Object.FindObjectsOfType<UILabel>(), l => l.text == "Thank you for your purchase!");
            Assert.False(GameStatus.InAppPurchasing);
        }
        finally
        {
            IABWrapper.Paid = false;
        }
    }

    [Fact]
    public void PausingSchedulesTheEnergyAndComeBackReminders_NoneWhenPushIsOff()
    {
        World.Boot();
        World.Frames(1);
        // The platform is set to Android so that pausing schedules notifications.
        Application.platform = RuntimePlatform.Android;
        try
        {
            GamePlayer player = GameUtility.GetGamePlayer();
            player.exp = player.GetExpAtLevel(4);
            player.SetConfiguration();
            EngineLoop.Pause(true);
            Assert.Equal(4, ELANManager.Scheduled.Count);
            player.SetSetting(GameConstant.KEY_PUSHNOTIF_SETTING, 0);
            // With push turned off the second pause leaves nothing scheduled, so the earlier four
            // are cleared.
            EngineLoop.Pause(true);
            Assert.Empty(ELANManager.Scheduled);
        }
        finally
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
    }
}
