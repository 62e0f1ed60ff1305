// Stand-in for the OneSignal 2.x push SDK (OneSignal, OSNotificationOpenedResult): no push service is reached, so the
// device gets no OneSignal player id and no push token, and no notification ever opens; tags are written to standard
// output as log lines.
using System;

public class OSNotificationOpenedResult { }

public class OneSignal
{
	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void IdsAvailableCallback(string playerID, string pushToken);

	public static IdsAvailableCallback idsAvailableDelegate;

	static string _appId;

	public class UnityBuilder
	{
		internal string appId;
		internal NotificationOpened notificationOpenedDelegate;

		public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
		{
			notificationOpenedDelegate = inNotificationOpenedDelegate;
			return this;
		}

		public void EndInit()
		{
			_appId = appId;
			Console.WriteLine("[OneSignal] init " + appId + " (no push service)");
		}
	}

	public static UnityBuilder StartInit(string appID)
	{
		return new UnityBuilder { appId = appID };
	}

	public static void SendTag(string tagName, string tagValue)
	{
		Console.WriteLine("[OneSignal] tag " + tagName + " = " + tagValue + (_appId == null ? " (not initialised: dropped)" : ""));
	}

	/// <summary>As the SDK's answer comes from the device's registration, not from the call: on the next frame, with no ids.</summary>
	public static void IdsAvailable()
	{
		Action answer = null;
		int frame = UnityEngine.Time.frameCount;
		answer = () =>
		{
			if (UnityEngine.Time.frameCount == frame)
				return;
			UnityEngine.Engine.FrameStarted -= answer;
			if (idsAvailableDelegate != null)
				idsAvailableDelegate(null, null);
		};
		UnityEngine.Engine.FrameStarted += answer;
	}
}
