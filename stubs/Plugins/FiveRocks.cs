// Plain stand-in for the 5Rocks analytics plug-in (FiveRocksUnity), not the plug-in itself: each call is written to
// the log as one line; the component only carries the settings that the game writes onto it.
using UnityEngine;

namespace FiveRocksUnity
{
    public static class FiveRocks
    {
        public static void SetGcmSender(string senderId) => Log(nameof(SetGcmSender), senderId);
        public static void SetUserId(string userId) => Log(nameof(SetUserId), userId);
        public static void SetUserLevel(int userLevel) => Log(nameof(SetUserLevel), userLevel);
        public static void SetUserFriendCount(int friendCount) => Log(nameof(SetUserFriendCount), friendCount);
        public static void TrackEvent(string name, long value) => Log(nameof(TrackEvent), name, value);
        public static void TrackEvent(string category, string name, long value) => Log(nameof(TrackEvent), category, name, value);

        public static void TrackEvent(string category, string name, string parameter1, string parameter2, long value)
            => Log(nameof(TrackEvent), category, name, parameter1, parameter2, value);

        public static void TrackEvent(string category, string name, string parameter1, string parameter2,
            string value1Name, long value1, string value2Name, long value2, string value3Name, long value3)
            => Log(nameof(TrackEvent), category, name, parameter1, parameter2, value1Name, value1, value2Name, value2, value3Name, value3);

        public static void TrackPurchase(string productId, string currencyCode, double price, string campaignId)
            => Log(nameof(TrackPurchase), productId, currencyCode, price, campaignId);

        private static void Log(string call, params object[] args) => PluginLog.Call("FiveRocks", call, args);
    }
}

namespace FiveRocksUnity.Internal
{
    public class FiveRocksComponent : MonoBehaviour
    {
        public FiveRocksSettings settings = new FiveRocksSettings();

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    public class FiveRocksSettings : ScriptableObject
    {
        public PlatformSettings IosSettings = new PlatformSettings();
        public PlatformSettings AndroidSettings = new PlatformSettings();
        public bool DebugEnabled;
    }

    public class PlatformSettings
    {
        public string AppId;
        public string AppKey;
    }
}
