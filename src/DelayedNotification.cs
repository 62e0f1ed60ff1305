using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A local notification scheduled for later (e.g. when the app goes to the background) and
/// cancelled when the player comes back. Subclasses say when it applies and what it says.
/// </summary>
public abstract class DelayedNotification : MonoBehaviour
{
	public int HandlerId;
	public int MinutesUntilNotify = 24 * 60;
	public string Title = "ObviLia";
	public string NotificationTextKey;
	[Tooltip("Seconds after resuming before the notification is cancelled")]
	public float CancelDelay = 1f;

	protected virtual bool GetDependenciesMet()
	{
		return MonoService<NotificationAssistant>.HasInstance() && MonoService<LocalizationAssistant>.HasInstance();
	}

	protected abstract bool NotificationSchedulingConditionsMet();

	protected virtual string DetermineNotificationText()
	{
		return DetermineNotificationTextOverride();
	}

	protected virtual string DetermineNotificationTextOverride()
	{
		return MonoService<LocalizationAssistant>.Instance.GetLocalized(NotificationTextKey);
	}

	protected void ScheduleLocalNotification()
	{
		if (!GetDependenciesMet() || !NotificationSchedulingConditionsMet())
			return;
		var notifications = MonoService<NotificationAssistant>.Instance;
		notifications.Cancel(HandlerId);
		notifications.ScheduleNotification(DateTime.Now.AddMinutes(MinutesUntilNotify), Title, DetermineNotificationText(), HandlerId);
	}

	protected IEnumerator DelayedNotificationCancel()
	{
		yield return new WaitForSeconds(CancelDelay);
		if (GetDependenciesMet())
			MonoService<NotificationAssistant>.Instance.Cancel(HandlerId);
	}
}
