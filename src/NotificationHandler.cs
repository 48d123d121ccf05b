/*
 * Forms the base for scheduling local notifications. Here ScheduleLocalNotification only logs, and
 * the clear and debug methods do nothing, so a platform subclass overrides them to schedule
 * anything. ReschedAllLocalNotifications runs the energy reminder and then the come-back
 * reminders, and both helpers return early without a player, with the push setting at 0, or
 * without a LocalizationService.
 */
using System;

public class NotificationHandler
{
	public virtual void DebugReusableNotification(string message, DateTime fireDate)
	{
	}

	public enum NotificationType
	{
		DEFAULT = 0,
		ENERGY = 1,
		ONE_DAY = 2,
		SEVEN_DAY = 3,
		MONTH = 4,
		MAX = 5,
	}

	public virtual void ScheduleLocalNotification(NotificationHandler.NotificationType type, string message, DateTime fireDate)
	{
		// The base version only passes the text to D.Log and schedules nothing.
		D.Log(string.Format("Scheduling notification {0} at {1} : {2}", type, fireDate.ToString(), message), false);
	}

	public virtual void ClearAllLocalNotifications()
	{
	}

	public virtual void ReschedAllLocalNotifications()
	{
		ReschedNotificationForEnergyFull();
		ReschedNotificationForComeBackAndPlay();
	}

	protected void ReschedNotificationForComeBackAndPlay()
	{
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		if (gamePlayer == null)
		{
			return;
		}
		if (GameUtility.GetGamePlayer().GetSetting(GameConstant.KEY_PUSHNOTIF_SETTING) == 0)
		{
			return;
		}
		LocalizationService localizationService = EvbeDor.Service.Get<LocalizationService>();
		if (null == localizationService)
		{
			return;
		}
		// Three reminders go out at 1, 7 and 30 days; each picks its own text key, and because
		// Range with ints excludes its maximum, the suffix is 1 to 8.
		this.ScheduleLocalNotification(NotificationHandler.NotificationType.ONE_DAY, localizationService.GetLocalizedText(string.Format("COME_BACK_TO_PLAY_NOTIFY{0}", UnityEngine.Random.Range(1, 9)), null), DateTime.Now.AddDays(1.0));
		this.ScheduleLocalNotification(NotificationHandler.NotificationType.SEVEN_DAY, localizationService.GetLocalizedText(string.Format("COME_BACK_TO_PLAY_NOTIFY{0}", UnityEngine.Random.Range(1, 9)), null), DateTime.Now.AddDays(7.0));
		this.ScheduleLocalNotification(NotificationHandler.NotificationType.MONTH, localizationService.GetLocalizedText(string.Format("COME_BACK_TO_PLAY_NOTIFY{0}", UnityEngine.Random.Range(1, 9)), null), DateTime.Now.AddDays(30.0));
	}

	protected void ReschedNotificationForEnergyFull()
	{
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		if (gamePlayer == null)
		{
			return;
		}
		if (GameUtility.GetGamePlayer().GetSetting(GameConstant.KEY_PUSHNOTIF_SETTING) == 0)
		{
			return;
		}
		LocalizationService localizationService = EvbeDor.Service.Get<LocalizationService>();
		if (null == localizationService)
		{
			return;
		}
		int maxEnergy = gamePlayer.GetMaxEnergy();
		int currentEnergy = gamePlayer.GetCurrentEnergy();
		// Only a player below maximum energy gets a reminder; the refill time is read as seconds,
		// and Range(1, 6) picks a suffix from 1 to 5.
		if (currentEnergy < maxEnergy)
		{
			int totalEnergyRefillTime = gamePlayer.GetTotalEnergyRefillTime();
			this.ScheduleLocalNotification(NotificationHandler.NotificationType.ENERGY, localizationService.GetLocalizedText(string.Format("ENERGY_IS_FULL_NOTIFY{0}", UnityEngine.Random.Range(1, 6)), null), DateTime.Now.AddSeconds((double)totalEnergyRefillTime));
		}
	}
}
