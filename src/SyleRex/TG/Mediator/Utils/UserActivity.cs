using System;
using SyleRex.TG.Core;
using SyleRex.TG.Core.Persistence;

namespace SyleRex.TG.Mediator.Utils
{
	/// <summary>
	/// The "$Engagement" contexts, kept in activity.tg. The first read in a process counts a
	/// session; every read adds the time since the last one to the time played.
	/// </summary>
	public static class UserActivity
	{
		public class ActivityData
		{
			public DateTime First;
			public DateTime Last;
			public int Sessions;
			public double Seconds;
		}

		private static ActivityData data;
		private static DateTime lastBeforeSession;
		private static PersistenceManager persistence;

		/// <summary>
		/// The last activity before this session (now on a first launch).
		/// </summary>
		public static DateTime LastActivity
		{
			get
			{
				Touch();
				return lastBeforeSession;
			}
		}

		public static double SessionsPerDay
		{
			get
			{
				ActivityData d = Touch();
				return d.Sessions / Math.Max(1.0, (DateTime.UtcNow - d.First).TotalDays);
			}
		}

		/// <summary>
		/// In seconds.
		/// </summary>
		public static double AverageSessionLength
		{
			get
			{
				ActivityData d = Touch();
				return d.Seconds / d.Sessions;
			}
		}

		private static ActivityData Touch()
		{
			DateTime now = DateTime.UtcNow;
			if (data == null)
			{
				persistence = new PersistenceManager(TGFilesPaths.UserActivity, null);
				data = persistence.Load(new ActivityData { First = now, Last = now });
				lastBeforeSession = data.Last;
				data.Sessions++;
				data.Last = now;
			}

			data.Seconds += (now - data.Last).TotalSeconds;
			data.Last = now;
			persistence.Save(data);
			return data;
		}
	}
}
