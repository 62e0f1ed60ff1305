using System;

namespace EVDEFEN {
	/// <summary>
	/// The SyleRex time helpers, plus timestamps given as Unix milliseconds.
	/// </summary>
	public class TimeUtils : SyleRex.TG.Tools.TimeUtils {
		public static string TsToString(long timestamp, string format) {
			return TsToString(DateTimeOffset.FromUnixTimeMilliseconds(timestamp).UtcDateTime, format);
		}
	}
}
