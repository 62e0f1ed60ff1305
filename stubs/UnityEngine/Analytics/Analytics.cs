// Stand-in for UnityEngine (analytics): custom events are written to the log instead of being sent; more than ten
// parameters are refused as the service does.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

	public static class Analytics
	{
		const int MaxParameters = 10;

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			if (string.IsNullOrEmpty(customEventName)) return AnalyticsResult.InvalidData;
			if (eventData != null && eventData.Count > MaxParameters) return AnalyticsResult.TooManyItems;
			Debug.Log("Analytics event " + customEventName + ": " +
				string.Join(", ", (eventData ?? new Dictionary<string, object>()).Select(p => p.Key + "=" + p.Value)));
			return AnalyticsResult.Ok;
		}
	}
}
