/*
 * Asks to schedule a lucky-draw reminder each time the app is paused. Its scheduling condition
 * needs the feature enabled and a draw possible, its dependency check needs a
 * LuckyDrawTimeAssistant instance, and its text comes from LuckyDrawSkippedLocalizationKey.
 */
using UnityEngine;

public class LuckyDrawMissedNotification : DelayedNotification
{
	public string LuckyDrawSkippedLocalizationKey = "Notifications_LuckyDraw_02";

	void OnApplicationPause(bool isPaused)
	{
		if (isPaused)
		{
			ScheduleLocalNotification();
		}
	}

	
	protected override bool GetDependenciesMet ()
	{
		return base.GetDependenciesMet () && MonoService<LuckyDrawTimeAssistant>.HasInstance();
	}
	
	
	protected override bool NotificationSchedulingConditionsMet ()
	{
		return LuckyDrawTimeAssistant.FeatureEnabled && LuckyDrawTimeAssistant.CanDraw(true);
	}
	
	
	protected override string DetermineNotificationTextOverride()
	{
		return MonoService<LocalizationAssistant>.Instance.GetLocalized(LuckyDrawSkippedLocalizationKey);
	}
}
