// Stand-in for the ironSource mediation SDK (IronSource.Agent, IronSourceEvents, IronSourcePlacement, IronSourceError):
// no ad network is reached and no ad is ever available; showing a rewarded video fails the way the SDK reports it.
using System;

public class IronSource
{
	public static IronSource Agent { get; } = new IronSource();

	string _appKey;

	public void init(string appKey)
	{
		_appKey = appKey;
	}

	public void reportAppStarted() { }

	public void setUserId(string userId) { }

	public void onApplicationPause(bool isPaused) { }

	// No advertising id on this platform.
	public string getAdvertiserId()
	{
		return string.Empty;
	}

	public bool isRewardedVideoAvailable()
	{
		return false;
	}

	public void showRewardedVideo()
	{
		IronSourceEvents.ShowFailed(_appKey == null ? new IronSourceError(508, "Init failure") : new IronSourceError(509, "No ads to show"));
	}
}

public static class IronSourceEvents
{
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onRewardedVideoAvailabilityChangedEvent;
	public static event Action onRewardedVideoAdStartedEvent;
	public static event Action onRewardedVideoAdEndedEvent;
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action<IronSourceError> onRewardedVideoAdShowFailedEvent;

	internal static void ShowFailed(IronSourceError error)
	{
		if (onRewardedVideoAdShowFailedEvent != null)
			onRewardedVideoAdShowFailedEvent(error);
	}
}

public class IronSourcePlacement { }

public class IronSourceError
{
	readonly int _code;
	readonly string _description;

	public IronSourceError(int code, string description)
	{
		_code = code;
		_description = description;
	}

	public override string ToString()
	{
		return _code + " : " + _description;
	}
}
