// Stand-in for the TUNE attribution SDK (TuneSDK): no attribution service is reached; each measured event is written
// to standard output as a log line, with the user id last set.
using System;
using System.Linq;

namespace TuneSDK
{
	public class Tune
	{
		static string _userId;

		public static void SetUserId(string userId)
		{
			_userId = userId;
		}

		public static void MeasureEvent(TuneEvent e)
		{
			var items = e.eventItems == null ? "" : string.Join(",", e.eventItems.Select(i => i.item));
			Console.WriteLine("[Tune] " + e.name + " user=" + _userId + " revenue=" + e.revenue + " " + e.currencyCode +
				" items=" + items + " ref=" + e.advertiserRefId);
		}
	}

	public class TuneEvent
	{
		public string name;
		public string currencyCode;
		public double? revenue;
		public TuneItem[] eventItems;
		public string advertiserRefId;

		public TuneEvent(string name)
		{
			this.name = name;
		}
	}

	public class TuneItem
	{
		public string item;

		public TuneItem(string item)
		{
			this.item = item;
		}
	}
}
