/*
 * Manages the on-disk JSON configuration and answers typed lookups over it. The constructor first
 * repairs or replaces the current config folder, using the prepared download, the backed-up old
 * folder or the bundled defaults. LoadLocalConfig then registers each manifest file and pushes the
 * parsed JSON and its mutations into the data manager that BaseConfigDataAgregator wraps. A remote
 * bundle download sets ConfigLoadingInfo.Config, and CopyNewConfig later acts on that flag at the
 * next start or on CheckUpdates: it moves current to old and prepared to current. Loading and the
 * getters work through the static Instance, so the most recently constructed controller is the one
 * they use.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG.Config;
using SyleRex.TG.Config.Mutations;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Config.Models.Experiments;
using SyleRex.TG.Config.Models.GameEvents;
using SyleRex.TG.Core;
using SyleRex.TG.Core.Persistence;
using SyleRex.TG.Mediator.Utils;
using Models = SyleRex.TG.Config.Models;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Mediator.Config
{
    public class ConfigController : BaseController
    {
        public const string SYSTEM_SYMBOL = "$";
        
        /// <summary>
        /// Set first in the constructor because LoadLocalConfig, the getters and dataManager all
        /// reach the mutation controller and aggregator through it; constructing a second
        /// controller replaces it.
        /// </summary>
        public static ConfigController Instance;

		private BaseConfigDataAgregator configDataAgregator;

		/// <summary>
		/// Raw manifest JSON kept from the last LoadLocalConfig; LoadRemoteConfig hands it to the
		/// bundle, so the local load must come first.
		/// </summary>
		private static string localConfigManifestString;
		
		#region Managers
		
		public ContextController СontextController;
		private MutationController mutationController;

		#endregion

		#region Constructor

		/// <summary>
		/// ConfigLoadingInfo.Load must already have run, because CopyNewConfig reads its model.
		/// With DontLoadConfigItems the folder is rebuilt from defaults on every start, and
		/// Experiments, GameEvents and the remote download are never created.
		/// </summary>
		public ConfigController(IPlayerProfile playerProfile = null)
		{
			Instance = this;

			СontextController = new ContextController(playerProfile);
			mutationController = new MutationController(СontextController);
			configDataAgregator = new BaseConfigDataAgregator(new ConfigConfigurationDataManager(mutationController));

			if (TGSettings.Load().DontLoadConfigItems)
			{
				FileUtils.DirectoryDelete(TGFilesPaths.CurrentConfigFolder);
				CopyDefaultConfig();
				LoadLocalConfig();
			}
			else
			{
				// A missing config file is repaired first, from the old backup if present,
				// otherwise from defaults.
				if (!FileUtils.FileExists(TGFilesPaths.Config))
				{
					FixBadConfig();
				}

				// Installs a flagged download first; the bundled default can still overwrite the
				// result afterwards if its version is higher.
				CopyNewConfig();

				ComporateWithDefaultConfig();

				LoadLocalConfig();

				Experiments = new ExperimentsController();


				GameEvents = new GameEventsController(TGSettings.Load().GameEventsAutoEnrolling);

				// Forwards auto-enroll events to the static hook only when something is
				// subscribed.
				GameEvents.OnItemAutoEnroll += (gameEvent) =>
				{
					if (TGConfig.OnGameEventAutoEnroll != null)
					{
						TGConfig.OnGameEventAutoEnroll(gameEvent);
					}
				};

				// Only a download that actually updated sets the flag, so the new files are
				// applied when CopyNewConfig next runs, not in the data already loaded here.
				LoadRemoteConfig(() =>
				{
					ConfigLoadingInfo.Config = true;
					ConfigLoadingInfo.Save();
				});
			}
		}
        
        /// <summary>
        /// Uses an as cast, so this is null if the aggregator holds another manager type; the
        /// constructor always builds a ConfigConfigurationDataManager.
        /// </summary>
        ConfigConfigurationDataManager dataManager => Instance.configDataAgregator.ConfigurationDataManager as ConfigConfigurationDataManager;

		
		#endregion

		#region Properties

		public BaseConfigDataAgregator DataAgregator => configDataAgregator;

		/// <summary>
		/// Set by LoadLocalConfig; if a config lacks a version or update time, these keep their
		/// previous values.
		/// </summary>
		public static int ConfigVersion { get; private set; }
		public static float FormatVersion { get; private set; }
		public static DateTime UpdateTime { get; private set; }
		public static JObject Config { get; private set; }
		public static ExperimentsController Experiments { get; private set; }
		public static GameEventsController GameEvents { get; private set; }
		public MutationController Mutations => mutationController;
		

		#endregion

		#region Configurtion loading
		/// <summary>
		/// Reads the current config.json, repairs it if it fails to parse, and replaces it with the
		/// bundled defaults when the default version is newer.
		/// </summary>
		static void ComporateWithDefaultConfig()
		{
			var manager = new BundlePersistenceManager(TGFilesPaths.CurrentConfigFolder + "/config.json", AppId);
			var s = manager.Load(string.Empty);
			JObject currentConfig;
			try
			{
				currentConfig = JObject.Parse(s);
			}
			catch (Exception e)
			{
				ProtocolPolicy.LogError("ConfigController:: Compare with default config config not success! Message: " + e.Message + " ConfigJson:" + s);
				FixBadConfig();
				return;
			}

			// Only the legacy Version key is compared, so a config without it is never replaced
			// here. Example: default 12 with current 10 writes the defaults; 12 with 12 keeps the
			// current config.
			JToken jToken = currentConfig.GetValue("Version");

			if (jToken != null)
			{
				int currentConfigVersion = jToken.Value<int>();

				if (TGSettings.Load().DefaultConfigVersion > currentConfigVersion)
				{
					CopyDefaultConfig();
				}
			}
		}

		/// <summary>
		/// Deletes the current folder, then restores the previous folder if one exists, otherwise
		/// writes the bundled defaults.
		/// </summary>
		static void FixBadConfig()
		{
			FileUtils.DirectoryDelete(TGFilesPaths.CurrentConfigFolder);

			if (Directory.Exists(TGFilesPaths.OldConfigFolder))
			{
				ProtocolPolicy.Log("ConfigController:: Restoring old config.");
				FileUtils.DirectoryMove(TGFilesPaths.OldConfigFolder, TGFilesPaths.CurrentConfigFolder, true);
				// The restored folder is parsed only to log its version; any read or parse failure
				// falls back to the defaults.
				try
				{
					var manager = new BundlePersistenceManager(TGFilesPaths.Config, AppId);
					var s = manager.Load(string.Empty);
					var jObject = JObject.Parse(s);
					ProtocolPolicy.Log("ConfigController:: Restored old config with version: " + jObject.GetValue("Version").Value<int>());
				}
				catch (Exception e)
				{
					ProtocolPolicy.Log("ConfigController:: Old config is broken. Copying default config. Message: " + e.Message);
					CopyDefaultConfig();
				}
			}
			else
			{
				ProtocolPolicy.Log("ConfigController:: Copying default config.");
				CopyDefaultConfig();
			}
		}

		/// <summary>
		/// Writes the bundled default config, manifest and embedded files over the current
		/// location.
		/// </summary>
		static void CopyDefaultConfig()
		{
			var manager = new BundlePersistenceManager(TGFilesPaths.Config, AppId);
			manager.Save(TGSettings.Load().DefaultConfig);

			var configManifestManager = new BundlePersistenceManager(TGFilesPaths.ConfigManifest, AppId);
			configManifestManager.Save(TGSettings.Load().ConfigManifest);

			if (TGSettings.Load().ConfigFiles != null)
			{
				for (int i = 0; i < TGSettings.Load().ConfigFiles.Count; i++)
				{
					// Each embedded file is saved in the current folder as files/file followed by
					// its index.
					new BundlePersistenceManager(TGFilesPaths.CurrentConfigFolder + "/files/file" + TGSettings.Load().ConfigFiles[i].index, AppId).Save(TGSettings.Load().ConfigFiles[i].array);
				}
			}
		}

		/// <summary>
		/// Rebuilds the data manager's state from disk. Every failure path repairs the folder and
		/// restarts this method from the top, which then clears any state registered before the
		/// failure.
		/// </summary>
		static void LoadLocalConfig()
		{
			var manifestManager = new BundlePersistenceManager(TGFilesPaths.ConfigManifest, AppId);
			localConfigManifestString = manifestManager.Load(string.Empty);

			// An empty manifest marks the folder as unusable.
			if (localConfigManifestString == string.Empty)
			{
				ProtocolPolicy.LogWarning("ConfigController:: Manifest not founded. Files was changed. Writing default config");
				FixBadConfig();
				LoadLocalConfig();
				return;
			}

			// Clears old mutations and registered files so that a reload, for example through
			// CheckUpdates, does not mix old and new data.
			Instance.mutationController.Clear();
			Instance.dataManager.ClearConfig();

			TGBundle.BundleManifest bundleManifest = JToken.Parse(localConfigManifestString).ToObject<TGBundle.BundleManifest>();

			foreach (TGBundle.BundleManifest.ManifestFile file in bundleManifest.Files)
			{
				string filePath = TGFilesPaths.CurrentConfigFolder + "/" + file.Location;

				if (!FileUtils.FileExists(filePath))
				{
					ProtocolPolicy.LogWarning("ConfigController:: LoadLocalConfig " + filePath + ": File not found. Writing default config");
					FixBadConfig();
					LoadLocalConfig();
					return;
				}

				Instance.dataManager.AddFile(file.Location, filePath);
			}

			var configManager = new BundlePersistenceManager(TGFilesPaths.Config, AppId);
			var configJson = configManager.Load(string.Empty);
			// An empty or missing config file falls back to the bundled default JSON.
			if (string.IsNullOrEmpty(configJson))
			{
				configJson = TGSettings.Load().DefaultConfig;
			}

			JToken version = null;
			JToken updatedTime = null;
			if (!string.IsNullOrEmpty(configJson))
			{
				try
				{
					Config = JObject.Parse(configJson);
				}
				catch (Exception e)
				{
					ProtocolPolicy.LogError("ConfigController:: Parsing new config not success! Message: " + e.Message + " ConfigJson:" + configJson);
					FixBadConfig();
					LoadLocalConfig();
					return;
				}

				// Two layouts are handled: with $formatVersion the keys are $version and $updated,
				// otherwise the legacy Version and Updated keys are used.
				if (Config["$formatVersion"] != null)
				{
					Config.TryGetValue("$version", out version);
					Config.TryGetValue("$updated", out updatedTime);
					FormatVersion = (float)Config["$formatVersion"];
					// Example: $formatVersion 1 stops here, while 1.5 or 2 expects a $mutations
					// array. A malformed mutations list is only logged, and the config still loads
					// without mutations.
					if (((float)Config["$formatVersion"]) > 1)
					{
						var mutations = Config.GetValue("$mutations");
						if (mutations != null)
						{
							try
							{
								List<Mutation> mutationsList = mutations.ToObject<List<Mutation>>();
								Instance.mutationController.SetMutations(mutationsList);
							}
							catch (Exception e)
							{
								ProtocolPolicy.LogError("ConfigController:: Parsing exceptions not success! Message: " + e.Message + " Mutations: " + mutations);
							}
						}
						else
						{
							ProtocolPolicy.LogError("ConfigController:: $formatVersion bigger than 1.0 but don't contain mutations");
						}
					}
				}
				else
				{
					Config.TryGetValue("Version", out version);
					Config.TryGetValue("Updated", out updatedTime);
				}

				Instance.dataManager.SetConfigValues(Config);
			}

			// The explicit casts throw if the stored token cannot convert to int or DateTime.
			if (version != null)
			{
				ConfigVersion = (int)version;
			}
			else
			{
				ProtocolPolicy.LogWarning("ConfigController:: Version is null!");
			}

			if (updatedTime != null)
			{
				UpdateTime = (DateTime)updatedTime;
			}
			else
			{
				ProtocolPolicy.LogWarning("ConfigController:: UpdateTime is null!");
			}
		}

		/// <summary>
		/// Starts the compressed JSON download of the "cfg" bundle. Failures are only logged, and
		/// the callback runs only when the bundle reports an update.
		/// </summary>
		static void LoadRemoteConfig(Action callback = null)
		{
			var bundle = new TGBundle("cfg", (int)TGBundleType.CompressedJSON);
			bundle.OnError += (ex) =>
			{
				ProtocolPolicy.Log("ConfigController:: Failed to get config.");
			};

			bundle.OnSuccess += (updated) =>
			{
				ProtocolPolicy.Log("ConfigController:: TGBundle config files success! " + (updated ? "Updated." : "Not updated."));
				if (updated && callback != null)
				{
					callback();
				}
			};
			bundle.Start(localConfigManifestString);
		}

		/// <summary>
		/// Installs a flagged download and, only if that succeeded, reloads the local config so the
		/// getters see the new values.
		/// </summary>
		public static void CheckUpdates()
		{
			if (CopyNewConfig())
			{
				LoadLocalConfig();
			}
		}

		/// <summary>
		/// Returns -1 when the Version key is missing or not an integer.
		/// </summary>
		static int GetConfigVersion(JObject config)
		{
			try
			{
				JToken version = config.GetValue("Version");
				return version.Value<int>();
			}
			catch (Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// Returns true only when the prepared config was moved into place, and clears the flag in
		/// that case.
		/// </summary>
		static bool CopyNewConfig()
		{
			if (ConfigLoadingInfo.Config)
			{
				ProtocolPolicy.Log("ConfigController:: New config is available. Start to copying new config.");

				var manager = new BundlePersistenceManager(TGFilesPaths.CurrentConfigFolder + "/config.json", AppId);
				var jsonString = manager.Load(string.Empty);
				JObject currentConfig;
				try
				{
					currentConfig = JObject.Parse(jsonString);
				}
				catch (Exception e)
				{
					ProtocolPolicy.LogError("ConfigController:: Parsing old config to compare with new config not success! Message: " + e.Message + " ConfigJson:" + jsonString);
					FixBadConfig();
					jsonString = manager.Load(string.Empty);
					currentConfig = JObject.Parse(jsonString);
				}

				var manager1 = new BundlePersistenceManager(TGFilesPaths.PreparingConfigFolder + "/config.json", AppId);
				jsonString = manager1.Load(string.Empty);
				JObject newConfig;
				try
				{
					newConfig = JObject.Parse(jsonString);
				}
				catch (Exception e)
				{
					ProtocolPolicy.LogError("ConfigController:: Parsing new config to compare with old config not success! Message: " + e.Message + " ConfigJson:" + jsonString);

					FileUtils.DirectoryDelete(TGFilesPaths.PreparingConfigFolder);

					// Clearing the flag discards the broken download so it is not tried again.
					ConfigLoadingInfo.Config = false;
					ConfigLoadingInfo.Save();

					return false;
				}

				int oldVersion = GetConfigVersion(currentConfig);
				int newVersion = GetConfigVersion(newConfig);

				// Example: old 10 with new 10 returns false, and the flag stays set, so every
				// later call reads and compares both files again. Two configs without Version both
				// give -1 and are never swapped.
				if (newVersion <= oldVersion)
				{
					ProtocolPolicy.Log("ConfigController:: New config version is less or equals to current config version");
					return false;
				}

				bool isNewConfigIsAvailable = true;
				if (TGConfig.ConfigAvailabilityCustomChecking != null)
				{
					try
					{
						// An exception from the hook is logged, and the config is still treated as
						// available.
						isNewConfigIsAvailable = TGConfig.ConfigAvailabilityCustomChecking(newConfig);
					}
					catch (Exception e)
					{
						ProtocolPolicy.LogError("ConfigController:: ConfigAvailabilityCustomChecking has an error! " + e);
					}
				}

				// If the hook rejects the config, nothing moves and the flag stays set.
				if (isNewConfigIsAvailable)
				{
					// Keeps a single backup: the previous old folder is deleted, the current
					// folder becomes old (FixBadConfig restores from it), and the download becomes
					// current.
					FileUtils.DirectoryDelete(TGFilesPaths.OldConfigFolder);
					FileUtils.DirectoryMove(TGFilesPaths.CurrentConfigFolder, TGFilesPaths.OldConfigFolder, true);
					FileUtils.DirectoryMove(TGFilesPaths.PreparingConfigFolder, TGFilesPaths.CurrentConfigFolder, true);

					ConfigLoadingInfo.Config = false;
					ConfigLoadingInfo.Save();

					ProtocolPolicy.Log("ConfigController:: New config  was copied successfully!");
					return true;
				}
			}
			return false;
		}
		#endregion

		#region Experiments
		/// <summary>
		/// Both experiment methods change the data manager of the shared Instance.
		/// </summary>
		public static void RemoveExperiment(int id)
		{
			Instance.dataManager.RemoveExperiment(id);
		}

		public static void AddExperiment(Experiment experiment)
		{
			Instance.dataManager.AddExperiment(experiment);
		}
		#endregion

		#region Getters

		/// <summary>
		/// Every getter below delegates to the aggregator of the static Instance rather than this
		/// object's field; the Try variants pass their default on to it.
		/// </summary>
		public double GetDouble(string path)
		{
			return Instance.configDataAgregator.GetDouble(path);
		}

		public bool TryGetDouble(string path, out double result, double defval = 0)
		{
			return Instance.configDataAgregator.TryGetDouble(path, out result, defval);
		}

		public float GetFloat(string path)
		{
			return Instance.configDataAgregator.GetFloat(path);
		}

		public bool TryGetFloat(string path, out float result, float defval = 0f)
		{
			return Instance.configDataAgregator.TryGetFloat(path, out result, defval);
		}

		public int GetInt(string path)
		{
			return Instance.configDataAgregator.GetInt(path);
		}

		public bool TryGetInt(string path, out int result, int defval = 0)
		{
			return Instance.configDataAgregator.TryGetInt(path, out result, defval);
		}

		public bool GetBool(string path)
		{
			return Instance.configDataAgregator.GetBool(path);
		}

		public bool TryGetBool(string path, out bool result, bool defval = false)
		{
			return Instance.configDataAgregator.TryGetBool(path, out result, defval);
		}

		public TGBinaryInfo GetBinaryInfo(string path)
		{
			return Instance.configDataAgregator.GetBinaryInfo(path);
		}

		public bool TryGetBinaryInfo(string path, out TGBinaryInfo result)
		{
			return Instance.configDataAgregator.TryGetBinaryInfo(path, out result);
		}

		public string GetBinaryAsString(string path)
		{
			return Instance.configDataAgregator.GetBinaryAsString(path);
		}

		public bool TryGetBinaryAsString(string path, out string result, string defval = "")
		{
			return Instance.configDataAgregator.TryGetBinaryAsString(path, out result, defval);
		}

		public byte[] GetBinary(string path)
		{
			return Instance.configDataAgregator.GetBinary(path);
		}

		public bool TryGetBinary(string path, out byte[] result, byte[] defval = null)
		{
			return Instance.configDataAgregator.TryGetBinary(path, out result, defval);
		}


		public T GetJsonBinary<T>(string path)
		{
			return Instance.configDataAgregator.GetJsonBinary<T>(path);
		}
		
		public bool TryGetJsonBinary<T>(string path, out T result, T defval = default(T))
		{
			return Instance.configDataAgregator.TryGetJsonBinary(path, out result, defval);
		}


		public string GetString(string path)
		{
			return Instance.configDataAgregator.GetString(path);
		}

		public bool TryGetString(string path, out string result, string defval = "")
		{
			return Instance.configDataAgregator.TryGetString(path, out result, defval);
		}
		
		public TGArray GetArray(string path)
		{
			return Instance.configDataAgregator.GetArray(path);
		}

		public bool TryGetArray(string path, out TGArray result, TGArray defval = null)
		{
			return Instance.configDataAgregator.TryGetArray(path, out result, defval);
		}
		
		#endregion

		/// <summary>
		/// These members go through dataManager, which itself reads Instance.
		/// </summary>
		public void AddConfigFile(string s, string s1)
        {
            dataManager.AddFile(s, s1);
        }

        public object GetFile(string s)
        {
            return dataManager.GetFilePath(s);
        }

        public void AddExperimentFile(string s, string s1, int i)
        {
            dataManager.AddExperimentFile(s, s1, i);
        }

        public void ClearConfigFiles()
        {
            dataManager.ClearConfig();
        }

        public void RemoveExperimentFile(string p0, int p1)
        {
            dataManager.RemoveExperimentFile(p0, p1);
        }


          public void ClearExperimentFiles(int i)
        {
            dataManager.RemoveExperimentFiles(i);
        }

        public void SetConfigValues(JObject config)
        {
            dataManager.SetConfigValues(config);
        }

       

        /// <summary>
        /// Returns the aggregator's raw entry for the path.
        /// </summary>
        public Models.ConfigurationData GetValue(string p0)
        {
            return Instance.configDataAgregator.Get(p0);

        }

        public void RemoveConfig()
        {
           dataManager.ClearConfig();

        }
    }

  

    
}

namespace SyleRex.TG.Config.Models
{
    /// <summary>
    /// Pairs a participation value with optional string data, which is null when not given.
    /// </summary>
    public class ParticipateData
    {

        public ParticipationEnum Participation;

        public string Data;

        public ParticipateData(ParticipationEnum participation, string data = null)
        {
            Participation = participation;
            Data = data;
        }
    }

 
}
