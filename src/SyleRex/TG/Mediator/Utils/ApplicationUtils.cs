/*
 * Maps Unity's Application.version and Application.platform to this library's values; editor
 * platforms count as their desktop platform, and any platform not listed, WebGL included, gives
 * Unknown.
 */
using UnityEngine;

namespace SyleRex.TG.Mediator.Utils
{
	/// <summary>
	/// The "$General" contexts: app version, platform and store of this build.
	/// </summary>
	public static class ApplicationUtils
	{
		public static string GetVersion()
		{
			return Application.version;
		}

		public static Platform GetPlatform()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return Platform.Android;
				case RuntimePlatform.IPhonePlayer:
					return Platform.Ios;
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					return Platform.Pc;
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.OSXEditor:
					return Platform.MacOs;
				case RuntimePlatform.LinuxPlayer:
					return Platform.Linux;
				default:
					return Platform.Unknown;
			}
		}

		/// <summary>
		/// The store follows from the platform alone: Android means Google Play, iOS the App Store,
		/// everything else Unknown.
		/// </summary>
		public static Store GetStore()
		{
			switch (GetPlatform())
			{
				case Platform.Android:
					return Store.GooglePlay;
				case Platform.Ios:
					return Store.AppStore;
				default:
					return Store.Unknown;
			}
		}
	}
}
