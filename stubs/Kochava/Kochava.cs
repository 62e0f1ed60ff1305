// Stand-in for the Kochava attribution SDK (Kochava, FireEventParameters, FireEventType): no attribution service is
// reached; each event is written to standard output as a log line.
using System;

public enum FireEventType { Purchase }

public class FireEventParameters
{
	public FireEventType eventType;
	public string userId;
	public string currency;
	public float price;
	public string contentId;
	public string receiptId;
	public string validated;

	public FireEventParameters(FireEventType eventType)
	{
		this.eventType = eventType;
	}
}

public class Kochava
{
	public static void FireEventStandard(FireEventParameters p)
	{
		Console.WriteLine("[Kochava] " + p.eventType + " user=" + p.userId + " price=" + p.price + " " + p.currency +
			" content=" + p.contentId + " receipt=" + p.receiptId + " validated=" + p.validated);
	}
}
