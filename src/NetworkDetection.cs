/*
 * Lazily created singleton that reports the current connection as a short label. Unity's
 * reachability answers NONE and WIFI directly. Only on carrier data does it ask the Android
 * TelephonyManager for a network type code. The TelephonyManager is fetched once in the
 * constructor through the current Unity activity. The code is then translated through the lookup
 * table.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetworkDetection
{
	/// <summary>
	/// Android code from here: http://stackoverflow.com/questions/8347717/android-get-the-network-connection-speed
	/// </summary>

	private static NetworkDetection _instance;
	private AndroidJavaObject _telephonyManager;
	private readonly Dictionary<int, string> _androidNetworkTypeMap;

	private NetworkDetection()
	{
		// All available network types for android: https://developer.android.com/reference/android/telephony/TelephonyManager.html
		_androidNetworkTypeMap = new Dictionary<int, string>{
			{7, "1xRTT"},
			{4, "CDMA"},
			{2, "EDGE"},
			{14, "EHRPD"},
			{5, "EVDO_0"},
			{6, "EVDO_A"},
			{12, "EVDO_B"},
			{1, "GPRS"},
			{8, "HSDPA"},
			{10, "HSPA"},
			{15, "HSPAP"},
			{9, "HSUPA"},
			{11, "IDEN"},
			{13, "LTE"},
			{3, "UMTS"},
			{0, "UNKNOWN"}
		};

		// The using blocks dispose only the Java class handles; the TelephonyManager object stays
		// in the field for every later call.
		using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (var contextClass = new AndroidJavaClass("android.content.Context"))
		{
			var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			_telephonyManager = activity.Call<AndroidJavaObject>("getSystemService", contextClass.GetStatic<string>("TELEPHONY_SERVICE"));
		}
	}

	public static NetworkDetection Instance
	{
		// Built on first access and then reused, so the activity and telephony lookup runs only
		// once.
		get { return _instance ?? (_instance = new NetworkDetection()); }
	}

	public string GetNetworkType()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			return "NONE";
		}

		if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
		{
			return "WIFI";
		}

		// Application.internetReachability == ReachableViaCarrierDataNetwork
		// can be 3G, 3.5G, 4G, LTE, GPRS, Edge

		var networkType = _telephonyManager.Call<int>("getNetworkType");

		if (_androidNetworkTypeMap.ContainsKey(networkType))
		{
			return _androidNetworkTypeMap[networkType];
		}

		// Codes missing from the table come back as their number in text, e.g. 20 gives "20".
		return networkType.ToString();
	}
}
