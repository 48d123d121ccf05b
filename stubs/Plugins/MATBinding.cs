// Plain stand-in for the MobileAppTracking plug-in (MATBinding), not the plug-in itself: each call is written to the
// log as one line.
using UnityEngine;

public class MATBinding : MonoBehaviour
{
    public static void Init(string advertiserId, string conversionKey) => Log(nameof(Init), advertiserId, conversionKey);
    public static void SetPackageName(string packageName) => Log(nameof(SetPackageName), packageName);
    public static void SetDeviceId(string deviceId) => Log(nameof(SetDeviceId), deviceId);
    public static void SetUserId(string userId) => Log(nameof(SetUserId), userId);
    public static void SetUserName(string userName) => Log(nameof(SetUserName), userName);
    public static void SetFacebookUserId(string facebookUserId) => Log(nameof(SetFacebookUserId), facebookUserId);
    public static void SetPayingUser(bool isPayingUser) => Log(nameof(SetPayingUser), isPayingUser);
    public static void MeasureSession() => Log(nameof(MeasureSession));
    public static void MeasureAction(string eventName) => Log(nameof(MeasureAction), eventName);
    public static void MeasureActionWithRefId(string eventName, string refId) => Log(nameof(MeasureActionWithRefId), eventName, refId);
    public static void MeasureActionWithRevenue(string eventName, float revenue, string currencyCode, string refId)
        => Log(nameof(MeasureActionWithRevenue), eventName, revenue, currencyCode, refId);

    private static void Log(string call, params object[] args) => PluginLog.Call("MAT", call, args);
}
