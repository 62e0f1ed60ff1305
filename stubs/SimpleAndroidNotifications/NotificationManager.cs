// Stand-in for the Simple Android Notifications plug-in (Assets.SimpleAndroidNotifications): there is no Android
// notification service here; the notifications scheduled and not cancelled are kept by id (Pending), and scheduling and
// cancelling are written to standard output as log lines.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public static class NotificationManager
	{
		/// <summary>The notifications waiting to be shown: their message by id.</summary>
		public static readonly Dictionary<int, string> Pending = new Dictionary<int, string>();

		public static void SendCustom(TimeSpan delay, string title, string message, Color smallIconColor, int id, string smallIcon)
		{
			Pending[id] = message;
			Console.WriteLine("[Notifications] #" + id + " in " + delay + ": " + title + " - " + message);
		}

		public static void Cancel(int id)
		{
			Pending.Remove(id);
			Console.WriteLine("[Notifications] cancel #" + id);
		}
	}
}
