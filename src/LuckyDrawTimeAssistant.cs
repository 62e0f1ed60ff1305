using System;
using EVDEFEN;
using SyleRex.TG;

/// <summary>
/// Times the daily lucky draw: one draw a day, open again once the calendar day of the last draw (the profile's
/// daily_raward) has passed. The feature is on while the remote config's features.lucky_draw.enabled is.
/// </summary>
public class LuckyDrawTimeAssistant : MonoService<LuckyDrawTimeAssistant>
{
	public static bool FeatureEnabled
	{
		get
		{
			bool enabled;
			return TGConfig.TryGetBool("features.lucky_draw.enabled", out enabled) && enabled;
		}
	}

	/// <summary>
	/// True when no draw was taken today. With useServerTime the day comes from the server-synced clock, which moving
	/// the device clock does not change; otherwise from the device clock. Without a loaded profile there is no draw.
	/// </summary>
	public static bool CanDraw(bool useServerTime)
	{
		var profile = MonoService<ProfileAssistant>.HasInstance() ? MonoService<ProfileAssistant>.Instance.LocalProfile : null;
		if (profile == null)
			return false;
		DateTime now = useServerTime ? IndependentClock.Instance.ReliableUtcNow().ToLocalTime() : DateTime.Now;
		return now.Date > profile.daily_raward.Date;
	}
}
