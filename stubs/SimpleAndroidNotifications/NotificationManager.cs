// Stand-in for the Simple Android Notifications plug-in (Assets.SimpleAndroidNotifications): there is no Android
// notification service here; scheduling and cancelling local notifications are written to standard output as log lines.
using System;
using UnityEngine;

namespace Assets.SimpleAndroidNotifications
{
	public static class NotificationManager
	{
		public static void SendCustom(TimeSpan delay, string title, string message, Color smallIconColor, int id, string smallIcon)
		{
			Console.WriteLine("[Notifications] #" + id + " in " + delay + ": " + title + " - " + message);
		}

		public static void Cancel(int id)
		{
			Console.WriteLine("[Notifications] cancel #" + id);
		}
	}
}
