// What the social area adds to the core prefab: the local reminders the game schedules when it goes to the background
// (each with its own notification id), and the lucky draw's clock the missed-draw reminder reads.
using UnityEngine;

static partial class Prefabs
{
	static partial void CoreSocial(Transform core)
	{
		Make.Obj("LuckyDrawTimeAssistant", core, typeof(LuckyDrawTimeAssistant));
		var notifications = Make.Obj("Notifications", core).transform;
		Make.Obj("Engagement", notifications, typeof(EngagementNotification)).GetComponent<DelayedNotification>().HandlerId = 1;
		Make.Obj("LuckyDrawMissed", notifications, typeof(LuckyDrawMissedNotification)).GetComponent<DelayedNotification>().HandlerId = 2;
		// The timed events' countdowns: one per event type, a day before its end, the repeats taking the ids after their own.
		int id = 10;
		foreach (var type in new[] { LimitedTimeEventAssistant.EventType.LTLE, LimitedTimeEventAssistant.EventType.FactoryChallenge })
		{
			var countdown = Make.Obj(type + "CountDown", notifications, typeof(LimitedTimeEventCountDownNotification)).GetComponent<LimitedTimeEventCountDownNotification>();
			countdown.EventType = type;
			countdown.LocalizationKey = "Notifications_" + type + "_01";
			countdown.HoursBeforeEndToNotify = 24;
			countdown.HandlerId = id;
			id += 10;
		}
	}
}
