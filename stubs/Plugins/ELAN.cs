// Plain stand-in for the ELAN Android local-notification plug-in, not the plug-in itself: nothing reaches a device;
// ELANManager.Scheduled records what is scheduled (a copy per send, replacing an earlier one with the same id).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ELANManager
{
    private static readonly List<ELANNotification> s_scheduled = new List<ELANNotification>();

    /// <summary>The notifications scheduled and not cancelled, each as it was when sent.</summary>
    public static IReadOnlyList<ELANNotification> Scheduled => s_scheduled;

    public static void CancelAllNotifications()
    {
        Debug.Log("[ELAN] cancelled all " + s_scheduled.Count + " scheduled notifications");
        s_scheduled.Clear();
    }

    internal static void Schedule(ELANNotification notification)
    {
        s_scheduled.RemoveAll(n => n.Id == notification.Id);
        s_scheduled.Add(notification);
        Debug.Log("[ELAN] scheduled #" + notification.Id + " at " + notification.FireDate.ToString("yyyy-MM-dd HH:mm:ss")
            + ": \"" + notification.title + "\" \"" + notification.message + "\"" + (notification.useSound ? " with sound" : ""));
    }
}

public class ELANNotification
{
    private static int s_nextId;

    public string title;
    public string message;
    public string fullClassName;
    public bool useSound;

    /// <summary>A notification with an id of its own (1, 2, ... in the order created).</summary>
    public ELANNotification() : this(++s_nextId)
    {
    }

    public ELANNotification(int id)
    {
        Id = id;
    }

    public int Id { get; }

    public DateTime FireDate { get; private set; }

    public void setFireDate(DateTime fireDate) => FireDate = fireDate;

    public void send() => ELANManager.Schedule((ELANNotification)MemberwiseClone());
}
