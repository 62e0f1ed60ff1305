/*
 * Schedules an engagement reminder when the app is paused and starts the delayed cancel when it
 * resumes; the scheduling conditions always hold.
 */
using UnityEngine;

public class EngagementNotification : DelayedNotification
{
    protected static string[] _engagementLocalizationKeys = new string[] {
        "Notifications_Local0000001",
        "Notifications_Local0000002",
        "Notifications_Local0000003",
        "Notifications_Local0000004",
        "Notifications_Local0000005"
    };

    void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
			ScheduleLocalNotification ();
        }
        else
        {
            StartCoroutine(DelayedNotificationCancel());
        }
    }

    protected override bool NotificationSchedulingConditionsMet()
    {
        return true;
    }

    protected override string DetermineNotificationText()
    {
        // The text is a random localized message from the five keys; Random.Range excludes its
        // upper bound, so the index runs from 0 to 4.
        return MonoService<LocalizationAssistant>.Instance.GetLocalized
        (_engagementLocalizationKeys[Random.Range(0, _engagementLocalizationKeys.Length)]);
    }
}
