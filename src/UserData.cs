using UnityEngine;

/// <summary>What the game knows of the device's user.</summary>
public static class UserData
{
	/// <summary>The device's id, used as the advertising id for attribution and analytics.</summary>
	public static string AdvertisingId
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}
}
