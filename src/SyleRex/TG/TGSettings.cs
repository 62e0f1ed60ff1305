using System.Collections.Generic;
using Newtonsoft.Json;
using SyleRex.TG.Config.Context;
using SyleRex.TG.Core.Environment;
using SyleRex.TG.Mediator.LogonStrategy;
using UnityEngine;

namespace SyleRex.TG
{
	/// <summary>
	/// The SDK's settings, read once from the text asset Resources/TGSettings. The bundled default
	/// config and its manifest are the text assets it names.
	/// </summary>
	public class TGSettings
	{
		public class ConfigFile
		{
			public int index;
			public byte[] array;
		}

		private static TGSettings loaded;

		public string AppId;
		public string Salt;
		public bool Logs;
		public bool Warnings;
		public bool Errors;
		public EnvironmentEnum Environment;
		public string ServicesAddress;
		public string PortalAddress;
		public AvailableLogonStrateges LogonStratege;

		/// <summary>
		/// Only the bundled default is used; no experiments, events or downloads.
		/// </summary>
		public bool DontLoadConfigItems;
		public bool GameEventsAutoEnrolling;
		public int DefaultConfigVersion;
		public string DefaultConfigAsset;
		public string ConfigManifestAsset;
		[JsonIgnore] public string DefaultConfig;
		[JsonIgnore] public string ConfigManifest;
		public List<ConfigFile> ConfigFiles;
		public Context GameContext;

		public static TGSettings Load()
		{
			if (loaded == null)
			{
				TGSettings settings = JsonConvert.DeserializeObject<TGSettings>((Resources.Load("TGSettings") as TextAsset).text);
				settings.DefaultConfig = (Resources.Load(settings.DefaultConfigAsset) as TextAsset).text;
				settings.ConfigManifest = (Resources.Load(settings.ConfigManifestAsset) as TextAsset).text;
				loaded = settings;
			}
			return loaded;
		}
	}
}
