using System;
using System.Diagnostics;

namespace EVDEFEN {
	/// <summary>
	/// UTC time that does not follow changes of the device clock: once the server time is known it
	/// runs from that time on a monotonic stopwatch; before that it reads the device clock.
	/// </summary>
	public class IndependentClock {
		public static readonly IndependentClock Instance = new IndependentClock();

		DateTime? initialTime;
		readonly Stopwatch sinceInitial = new Stopwatch();

		public void SetInitialTime(DateTime serverTime) {
			lock (this) {
				initialTime = serverTime.ToUniversalTime();
				sinceInitial.Restart();
			}
		}

		public DateTime ReliableUtcNow() {
			lock (this) {
				return initialTime.HasValue ? initialTime.Value + sinceInitial.Elapsed : DateTime.UtcNow;
			}
		}
	}
}
