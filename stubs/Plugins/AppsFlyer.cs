// Plain stand-in for the AppsFlyer plug-in, not the plug-in itself: each call is written to the log as one line.
using UnityEngine;

public class AppsFlyer : MonoBehaviour
{
    public static void setAppsFlyerKey(string key) => Log(nameof(setAppsFlyerKey), key);
    public static void setCurrencyCode(string currencyCode) => Log(nameof(setCurrencyCode), currencyCode);
    public static void setCustomerUserID(string customerUserID) => Log(nameof(setCustomerUserID), customerUserID);
    public static void trackAppLaunch() => Log(nameof(trackAppLaunch));
    public static void trackEvent(string eventName, string eventValue) => Log(nameof(trackEvent), eventName, eventValue);

    private static void Log(string call, params object[] args) => PluginLog.Call("AppsFlyer", call, args);
}
