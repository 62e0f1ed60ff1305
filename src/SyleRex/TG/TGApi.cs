using SyleRex.TG.Core;
using SyleRex.TG.Mediator.Config;
using UnityEngine;

namespace SyleRex.TG
{
	public static class TGApi
	{
		public static string ApplicationVersion => Application.version;

		/// <summary>
		/// A draw in [0, 100], the scale of exposures and variant distributions.
		/// </summary>
		public static float RandomPercent()
		{
			return Random.Range(0f, 100f);
		}

		/// <summary>
		/// Starts the config stack: the config from the last start (or the bundled default), the
		/// experiments and game events, and the downloads of their new versions.
		/// </summary>
		public static void Init()
		{
			TGSettings settings = TGSettings.Load();
			ProtocolPolicy.LogEnable = settings.Logs;
			ProtocolPolicy.WarningEnable = settings.Warnings;
			ProtocolPolicy.ErrorEnable = settings.Errors;
			ConfigLoadingInfo.Load();
			new ConfigController();
		}
	}
}
