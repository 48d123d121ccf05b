// Plain stand-in for the Metaps analytics plug-in (MetapsAnalyticsScript), not the plug-in itself: each call is
// written to the log as one line.
using UnityEngine;

public class MetapsAnalyticsScript : MonoBehaviour
{
    public static void SetLogEnabled(bool enabled) => Log(nameof(SetLogEnabled), enabled);
    public static void SetUserProfile(string userId, string userProperty) => Log(nameof(SetUserProfile), userId, userProperty);
    public static void TrackEvent(string category, string name) => Log(nameof(TrackEvent), category, name);
    public static void TrackEvent(string category, string name, int value) => Log(nameof(TrackEvent), category, name, value);
    public static void TrackPurchase(string productId, double price, string currency) => Log(nameof(TrackPurchase), productId, price, currency);
    public static void TrackSpend(string category, string name, int value) => Log(nameof(TrackSpend), category, name, value);

    private static void Log(string call, params object[] args) => PluginLog.Call("Metaps", call, args);
}
