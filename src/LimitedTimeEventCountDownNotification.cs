/*
 * Schedules local notifications that count down to the end of a limited-time event. When the
 * event-active message arrives for a matching event type, it stores the event and schedules a
 * notification HoursBeforeEndToNotify before the end. If RepeatIntervalHours is positive, it adds
 * one more per interval earlier. Each notification uses its own handler id offset from the one
 * captured in Awake, and its text fills {0} with the days or hours left when it fires.
 */
using UnityEngine;
using SharedCore;

public class LimitedTimeEventCountDownNotification : DelayedNotification
{
	private int _baseHandlerId;

	public int HoursBeforeEndToNotify;

	[Tooltip("If > 0, will repeat on this interval in hours. Repeats calculated backwards in time")]
	public int RepeatIntervalHours;

	public string LocalizationKey = "PLACEHOLDER";

	public LimitedTimeEventAssistant.EventType EventType = LimitedTimeEventAssistant.EventType.OTHER;

	private LimitedTimeEventAssistant.Event _activatedEvent;


	private void Awake()
	{
		// This is captured before any scheduling changes HandlerId, so repeat ids are always base
		// plus iteration.
		_baseHandlerId = HandlerId;
	}

	protected virtual void OnEnable()
	{
		Messenger.AddListener<LimitedTimeEventAssistant.Event>(LimitedTimeEventAssistant.EventIsActive, ReactToEventActivatedDateSet);
	}

	protected virtual void OnDisable()
	{
		Messenger.RemoveListener<LimitedTimeEventAssistant.Event>(LimitedTimeEventAssistant.EventIsActive, ReactToEventActivatedDateSet);
	}

	protected override bool GetDependenciesMet ()
	{
		return base.GetDependenciesMet () && MonoService<LimitedTimeEventAssistant>.HasInstance();
	}


	protected override bool NotificationSchedulingConditionsMet ()
	{
		// Rejects a notify time that is not in the future.
		return MinutesUntilNotify > 0;
	}


	protected override string DetermineNotificationTextOverride()
	{
		string localizedText = MonoService<LocalizationAssistant>.Instance.GetLocalized(LocalizationKey);

		// Time left at the moment of notifying: if the event ends in 50 hours and the notification
		// fires 24 hours before that, the span is about 24 hours.
		System.TimeSpan span = _activatedEvent.EndDate - (System.DateTime.Now + new System.TimeSpan(0, MinutesUntilNotify - 1, 0));

		// Above two days whole days are shown, otherwise whole hours, both truncated.
		localizedText = localizedText.Replace("{0}", (span.TotalDays > 2 ? (int)span.TotalDays : (int)span.TotalHours).ToString());

		return localizedText;
	}


	private void ReactToEventActivatedDateSet(LimitedTimeEventAssistant.Event activatedEvent)
	{
		if (activatedEvent.GetEventType() == EventType && GetDependenciesMet())
		{
			int iteration = 0;
			_activatedEvent = activatedEvent;
			do
			{
				HandlerId = _baseHandlerId + iteration;
				// With the end 100 hours away, 24 hours before the end and repeats every 24 hours,
				// the loop gives 76, 52, 28, 4 and then -20 hours; it stops after the first delay
				// that is not positive, and it runs once when repeats are off.
				MinutesUntilNotify = (int)((_activatedEvent.EndDate - System.DateTime.Now).TotalMinutes - (HoursBeforeEndToNotify*60) - ((iteration*RepeatIntervalHours)*60));
				ScheduleLocalNotification();
				iteration++;
			} while (RepeatIntervalHours > 0 && MinutesUntilNotify > 0);
		}
	}
}
