/// <summary>Whether the player allowed push notifications.</summary>
public class NotificationPermissionEvent : ObviLiaEventMonitor
{
	public NotificationPermissionEvent() { EventName = "Notification Permission"; EventID = 13; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		var push = MonoService<OneSignalAssistant>.Instance;
		// Reports the flag only when the push service exists and its status is known; otherwise
		// the value is sent as null.
		if (push && push.PushNotificationStatusKnown)
			Add("permission granted", push.PushNotificationsEverEnabled);
		else
			Add("permission granted", (object)null);
	}
}
