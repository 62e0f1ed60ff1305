// Stand-in for the Nanigans ad-attribution plug-in (NanigansPlugin): no attribution service is reached; each event is
// written to standard output as a log line.
using System;

public static class NanigansPlugin
{
	public static void SendUserId()
	{
		Console.WriteLine("[Nanigans] user id");
	}

	public static void SendUserEvent(string name)
	{
		Console.WriteLine("[Nanigans] user event " + name);
	}

	public static void SendPurchaseEvent(string sku, float value, string currency)
	{
		Console.WriteLine("[Nanigans] purchase " + sku + " " + value + " " + currency);
	}
}
