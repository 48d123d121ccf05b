/*
 * Schedules Android local notifications through the ELAN plugin and keeps one reusable
 * ELANNotification for each NotificationType slot. The constructor loads a lasting integer key for
 * each slot from PlayerPrefs, so the same key is passed to ELANNotification on every launch.
 * ScheduleLocalNotification builds or reuses the slot's object, fills in the title, message, sound
 * and fire date, sends it, and then calls the base handler. Slot 0 serves only the debug path, and
 * clearing cancels every notification through ELANManager.
 */
using UnityEngine;
using System;

public class AndroidNotification : NotificationHandler
{
    //ゲームでスケジュールを使用するにはここにIDを入力してください
    private ELANNotification[] notifications = new ELANNotification[5];

    //鍵
    private int[] notificationKeys = new int[5];

    //コンストラクタ
    public AndroidNotification()
    {
        string[] keyNames = { "", "ENERGY_NOTIFY_KEY", "ONEDAY_NOTIFY_KEY", "SEVEN_DAY_NOTIFY_KEY", "MONTH_NOTIFY_KEY" };
        // Slot 0 never gets a stored key, so it is always built with the plugin's default
        // constructor.
        notificationKeys[0] = 0;
        for (int i = 1; i < 5; i++)
        {
            notificationKeys[i] = PlayerPrefs.GetInt(keyNames[i], 0);
            // A stored 0 counts as no key yet, so a new one is made from elapsed time in
            // milliseconds plus a random offset and written back at once.
            if (notificationKeys[i] == 0)
            {
                notificationKeys[i] = (int)(Time.time * 1000) + UnityEngine.Random.Range(0, 1073741823);
                PlayerPrefs.SetInt(keyNames[i], notificationKeys[i]);
            }
        }
        // Persists any newly made keys right away, so they survive even if the app is killed
        // before PlayerPrefs would otherwise be saved.
        PlayerPrefs.Save();
    }

    /*
    通知システムを使用するには
    パッケージの内容とサンプルを確認してください
    それらの識別値はC＃で初期化できます
    以下のコードからそれらの使用法を確認してください。
    
    */
    //----------------------------------------------------------------
    public override void DebugReusableNotification(string message, DateTime fireDate)
    {
        if (notifications[0] == null)
        {
            notifications[0] = new ELANNotification();
        }
        notifications[0].title = EvbeDor.Service.Get<LocalizationService>().GetLocalizedText("GAME_TITLE", null);
        notifications[0].fullClassName = "com.unity.plugin.overrideActivity";
        notifications[0].message = message;
        notifications[0].useSound = true;
        notifications[0].setFireDate(fireDate);
        notifications[0].send();
    }

    //----------------------------------------------------------------
    //ローカル通知を設定する
    public override void ScheduleLocalNotification(NotificationType type, string message, DateTime fireDate)
    {
        if (notifications[(int)type] == null)
        {
            // A slot with key 0 uses the plugin default; any other slot reuses its persisted key.
            if (notificationKeys[(int)type] == 0)
            {
                notifications[(int)type] = new ELANNotification();
            }
            else
            {
                notifications[(int)type] = new ELANNotification(notificationKeys[(int)type]);
            }
        }
        notifications[(int)type].title = EvbeDor.Service.Get<LocalizationService>().GetLocalizedText("GAME_TITLE", null);
        notifications[(int)type].fullClassName = "com.unity.plugin.overrideActivity";
        notifications[(int)type].message = message;
        notifications[(int)type].useSound = true;
        notifications[(int)type].setFireDate(fireDate);
        notifications[(int)type].send();
        // The base handler runs only after the native notification has been sent.
        base.ScheduleLocalNotification(type, message, fireDate);
    }

    //----------------------------------------------------------------
    //ローカル通知をすべて解除する
    public override void ClearAllLocalNotifications()
    {
        ELANManager.CancelAllNotifications();
    }
}
