// Stand-in for UnityEngine (device settings): the screen (its size and dpi set by the host), quality settings kept as set,
// and what the device reports about itself (this machine's OS, a fixed model name, the device's name and an identifier per device name).
using System;

namespace UnityEngine
{
	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>Host settings: the screen's size in pixels and its dots per inch.</summary>
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 420f;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public enum BlendWeights { OneBone = 1, TwoBones = 2, FourBones = 4 }

	public static class QualitySettings
	{
		public static int masterTextureLimit { get; set; }
		public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
		public static int vSyncCount { get; set; } = 1;
	}

	public static class SystemInfo
	{
		public static string operatingSystem => Environment.OSVersion.ToString();
		public static string deviceModel => "Stand-in Device";

		/// <summary>Host setting: the device's name (this machine's, unless the host plays another device).</summary>
		public static string deviceName { get; set; } = Environment.MachineName;

		/// <summary>Fixed for the device, as a device's is: a hash of its name.</summary>
		public static string deviceUniqueIdentifier =>
			Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(deviceName))).ToLowerInvariant();
	}
}
