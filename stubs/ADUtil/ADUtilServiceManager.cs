// Plain stand-in for the native push-notification plug-in's service (compiled into the game, as it is one of the
// game's services). There is no device push service here: a registration is recorded and logged.
using System;
using EvbeDor;
using UnityEngine;

[Flags]
public enum ADRemoteNotificationType
{
    Alerts = 1,
    Badge = 2,
    Sound = 4
}

public class ADUtilServiceManager : Service
{
    /// <summary>The notification types registered for, if any.</summary>
    public static ADRemoteNotificationType? RegisteredTypes { get; private set; }

    public static void RegisterForRemoteNotifcations(ADRemoteNotificationType types)
    {
        RegisteredTypes = types;
        Debug.Log("[ADUtil] registered for remote notifications: " + types);
    }
}
