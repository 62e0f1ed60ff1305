/*
 * Each frame compares the profile's gold send reset time with the reliable clock, shows what is
 * left as hours:minutes:seconds, and broadcasts OnTimerReset once when a running countdown ends.
 */
using System;
using EVDEFEN;
using SharedCore;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts down to the daily reset of gold sending; at zero the gift lists are rebuilt.
/// </summary>
public class GoldResetTimer : MonoBehaviour
{
	public const string OnTimerReset = "GoldResetTimer.OnTimerReset";

	public Text label;
	/// <summary>
	/// Set while time is left, so the broadcast fires only when a countdown runs out, not when no
	/// reset time was ever set.
	/// </summary>
	bool running;

	void Update()
	{
		if (!MonoService<ProfileAssistant>.HasInstance() || MonoService<ProfileAssistant>.Instance.LocalProfile == null)
			return;
		var reset = MonoService<ProfileAssistant>.Instance.LocalProfile.GoldGiftState.SendLimitResetTime;
		var left = reset.HasValue ? reset.Value - IndependentClock.Instance.ReliableUtcNow() : TimeSpan.Zero;
		if (left > TimeSpan.Zero)
		{
			running = true;
			// TotalHours keeps hours from wrapping: 25 hours 3 minutes shows 25:03:00.
			if (label)
				label.text = string.Format("{0:00}:{1:00}:{2:00}", (int)left.TotalHours, left.Minutes, left.Seconds);
			return;
		}
		if (label)
			label.text = string.Empty;
		if (running)
		{
			running = false;
			Messenger.Broadcast(OnTimerReset);
		}
	}
}
