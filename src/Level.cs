using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using System.IO;
using JetBrains.Annotations;
using SharedCore;

[System.Reflection.Obfuscation(ApplyToMembers = false)]
public class Level : MonoService<Level>
{
	public const string LevelsPath = "levels/launch/";

	public bool profileLevels = true;

	public static Level m;

	public static int MaxLevel = 0;
	public Material DefaultSpriteMaterial;
	public List<Material> AdditionalDefaultMaterials;

	protected static LevelData lastSelectedLevel;

	/// <summary>
	/// Cache of loaded levels keyed by the level number as a string.
	/// </summary>
	protected static NiceDictionary<string, LevelData> all = new NiceDictionary<string, LevelData>();
	public static NiceDictionary<int, LevelManifest> Manifest = new NiceDictionary<int, LevelManifest>();

	public static int LastLoadedLevel = -1;

	public static void GetLevel(int num, Action<LevelData> callback = null) {
		LastLoadedLevel = num;
		// make sure all current active ABTest's are added, doesn't change if they are already active
		MonoService<ABTestManager>.Instance.EnterValidExperiments("OnLevelSelected");

		var eventLevel = EventLevel(num);
		string numKey = CacheKey(num, eventLevel);
		// On a cache hit the callback runs synchronously. On a miss it runs only if the load
		// stored the level, so a failed load never calls it.
		if (!all.ContainsKey(numKey))
		{
			MonoService<Level>.Instance.StartCoroutine(MonoService<Level>.Instance.RetrieveFromManifest(num, eventLevel, () =>
			{
				if (all.ContainsKey(numKey) && callback != null)
				{
					callback(all[numKey]);
				}
			}));
		}
		else if (callback != null)
		{
			callback(all[numKey]);
		}
	}

	/// <summary>
	/// The level of that number on the path now played when that path is an event's (an event map's): its key in
	/// the event's files (the event bundle's manifest); null on the main path.
	/// </summary>
	static ManifestKey EventLevel(int num)
	{
		int eventId = ProfileAssistant.Instance.LocalProfile.ActiveProgressionPath.PathEventId;
		var events = MonoService<LimitedTimeEventAssistant>.Instance.localEvents;
		LimitedTimeEventAssistant.Event activeEvent;
		ManifestKey key = null;
		if (eventId >= 0 && events != null && events.Events.TryGetValue(eventId.ToString(), out activeEvent) && activeEvent.Levels != null)
			activeEvent.Levels.TryGetValue(num, out key);
		return key;
	}

	static string CacheKey(int num, ManifestKey eventLevel)
	{
		return eventLevel != null ? eventLevel.Source.Id + "/" + eventLevel.ConfigPath : num.ToString();
	}

	public static bool LevelHasBeenLoaded(int level)
	{
		return all.ContainsKey(level.ToString());
	}

	public string TryToRetrieveFromExperiment(int levelNum, out ABTestManager.Experiment.Treatment treatment)
	{
		treatment = null;

		if (ABTestManager.IsInit)
		{
			var manager = MonoService<ABTestManager>.Instance;

			string pathString = ExperimentPathForLevel(levelNum);

			treatment = manager.ActiveTreatmentForPath(pathString);
			if (treatment != null)
			{
				return ((ABTestManager.Experiment.Binary)treatment.Value).LocalFilePath;
			}
		}
		return string.Empty;
	}

	public static string ExperimentPathForLevel(int levelNum)
	{
		// With LevelsPerRegion 20, level 45 gives map.regions.region_3.levels.level_5. A remainder
		// of 0 becomes LevelsPerRegion.
		int reg = (levelNum - 1) / RegionsAssistant.LevelsPerRegion + 1;
		levelNum = levelNum % RegionsAssistant.LevelsPerRegion;

		//offset for modded last levels
		if (levelNum == 0)
		{
			levelNum = RegionsAssistant.LevelsPerRegion;
		}
		string pathString = "map.regions.region_" + reg
			+ ".levels.level_" + levelNum;

		return pathString;
	}

	public System.Collections.IEnumerator RetrieveFromManifest(int levelNum, ManifestKey eventLevel, Action callback)
	{
		ReferenceValue<int> configVersion = new ReferenceValue<int>();
		// -1 remains the version when no source supplies one.
		configVersion.Value = -1;

		//treatment from A/B assignment associated with this level number
		bool isStreamingAssets = false;
		// The experiments replace main-path levels only.
		ABTestManager.Experiment.Treatment experimentTreatment = null;
		string path = eventLevel != null ? string.Empty : TryToRetrieveFromExperiment(levelNum, out experimentTreatment);
		string[] fileNames = null;

		// Ensure that experiment pulled files still exist, or it will cause crash for backwards compatable users
		if (!Directory.Exists(path))
		{
			path = string.Empty;
		}
		if(!string.IsNullOrEmpty(path))
		{
			fileNames = (Directory.GetFiles(path, "*.json"));
			configVersion.Value = ((ABTestManager.Experiment.Binary)experimentTreatment.Value).Version;
		}
		else
		{
			// The player has a treatment but its files are absent. They are excluded from that
			// experiment and the manifest is used instead.
			if (experimentTreatment != null)
			{
				var expId = experimentTreatment.Variant.Experiment.Id;
				Log.Error("Failed to load the experiment level version, EXCLUDING player from experiment ID: " + expId);
				MonoService<ABTestManager>.Instance.ExcludeExperiment(expId);
			}

			LevelManifest manifest;
			if (eventLevel != null)
			{
				// An event's level is a file of the event's bundle, under its config path.
				string file = eventLevel.Source.GetFile(eventLevel.ConfigPath);
				path = Path.GetDirectoryName(file);
				fileNames = new[] { Path.GetFileName(file) };
			}
			else if (Manifest.TryGetValue(levelNum, out manifest))
			{
				configVersion.Value = manifest.version;
				path = manifest.path;
				// Manifest paths carry a placeholder token for the storage root, replaced below.
				isStreamingAssets = path.Contains("streamingAssetsPath");

				if (isStreamingAssets)
				{
					path = path.Replace("streamingAssetsPath", Application.streamingAssetsPath);
					// Streaming assets may sit behind a URL and cannot be listed with
					// Directory.GetFiles. File names come from a comma-separated files.txt
					// instead.
					string txtPath = Path.Combine(path, "files.txt");
					LoadResult result = new LoadResult();
					yield return StartCoroutine(LoadFromStreamingAssets(txtPath, result));

					fileNames = result.text.Split(',');
				}
				else
				{
					path = path.Replace("persistentDataPath", Application.persistentDataPath);
					fileNames = Directory.GetFiles(path, "*.json");
				}
			}
		}
		if (fileNames != null && fileNames.Length > 0)
		{
			string file = String.Empty;
			foreach (var name in fileNames)
			{
				var filePath = Path.Combine(path, name);
				if (isStreamingAssets)
				{
					LoadResult result = new LoadResult();
					yield return StartCoroutine(LoadFromStreamingAssets(filePath, result));
					file = result.text;
				}
				else
				{
					file = File.ReadAllText(filePath);
				}
				if (string.IsNullOrEmpty(file))
				{
					Log.Error("Could not retrieve manifest for " + filePath);
				}
				else
				{
					//for checking asynchronously whether level data exists in config download
					ReferenceValue<LevelData> level = new ReferenceValue<LevelData>();
					// Parsing runs off the main coroutine. The cache write and callback happen in
					// the continuation, and only the first non-empty file is used.
					this.AsyncAndContinue(() =>
					{
						level.Value = LevelData.Load(string.Empty, file); //don't pass path since we're not loading from that file
					}, () =>
					{
						if (level.Value != null)
						{
							all[CacheKey(levelNum, eventLevel)] = level.Value;
							level.Value.LevelNumber = levelNum;
							if (experimentTreatment != null)
							{
								level.Value.ExperimentTreatmentPath = experimentTreatment.Path;
							}

							level.Value.ConfigVersion = configVersion.Value;
						}

						callback();
					});
					yield break;
				}
			}
		}

		// One or zero entries are taken as a manifest not yet loaded. The callback still runs,
		// with nothing cached.
		if (Manifest.Count > 1)
		{
			// When the manifest is loaded, we should always have the level we need
			Log.Error("Levels Manifest is missing lvl: " + levelNum);
		}
		else
		{
			Log.Warning("Manifest is empty, wait for it to be populated/loaded");
		}
		callback();
	}

	public System.Collections.IEnumerator LoadFromStreamingAssets(string path, LoadResult result)
	{
		if (path.Contains("://"))
		{
			var www = new WWW(path);
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				Log.Error("LOAD STREAMINGASSETS ERROR: " + www.error);
			}

			result.text = www.text;
		}
		else
		{
			result.text = File.ReadAllText(path);
		}
	}

	IEnumerator ErrorHandling()
	{
		for (int i = 0; int.MaxValue > i; i++)
		{
			if (i > 1073741823)
			{
				// This will raise an unhandled exception.
				throw new Exception("Some error from Ninja background thread...");
			}
		}
		yield break;
	}

	[CanBeNull]
	static public LevelData Selected
	{
		get
		{
			// Null until a profile exists and at least one level is cached.
			if (!ProfileAssistant.HasInstance() ||
				ProfileAssistant.Instance.LocalProfile == null ||
				all.Count == 0)
			{
				return null;
			}
			//returns session current level if not selected from manifest/experiment in local profile (i.e. selected interstitial)
			if (ProfileAssistant.Instance.LocalProfile.SelectedLevel == -1 && SessionAssistant.Instance.CurrentSession.CurrentLevel != null)
			{
				return SessionAssistant.Instance.CurrentSession.CurrentLevel;
			}
			LevelData ret = lastSelectedLevel;
			return ret;
		}
	}

	public static int LastSelectedVariantId { get; protected set; }

	override protected void Awake() {
		ProfilingHelper.BeginAwake("Level");

		m = this;
		base.Awake();

		ProfilingHelper.FinishAwake("Level");
	}

	private void OnEnable()
	{
		Messenger.AddListener(BackendService.OnConfigDownloadsCompleted, OnConfigDownloadsCompleted);
		Messenger.AddListener(BackendService.OnLocalProfileLoaded, OnLocalProfileLoaded);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener(BackendService.OnConfigDownloadsCompleted, OnConfigDownloadsCompleted);
		Messenger.RemoveListener(BackendService.OnLocalProfileLoaded, OnLocalProfileLoaded);
	}

	static public void OnConfigDownloadsCompleted()
	{
		OnLocalProfileLoaded();
	}

	/// <summary>
	/// Config downloads funnel into the same path, and so does ABTestManager once its experiments are known: the
	/// saved selection (when non-negative) loads only then, so that the level cached is the player's treatment.
	/// </summary>
	static public void OnLocalProfileLoaded()
	{
		if (ABTestManager.IsInit && ProfileAssistant.Instance.LocalProfile.SelectedLevel >= 0)
		{
			OnLevelSelected(ProfileAssistant.Instance.LocalProfile.SelectedLevel);
		}
	}

	static public void OnLevelSelected(int num, Action callback = null)
	{
		GetLevel(num, levelData =>
		{
			lastSelectedLevel = levelData;
			if (callback != null)
			{
				callback();
			}
		});
	}

	static public string GetSelectedLevelNameKey()
	{
		if (Selected != null)
		{
			return Selected.Name;
		}
		return null;
	}


	static public string GetSelectedLevelNameLocalized()
	{
		string key = GetSelectedLevelNameKey();
		// Non-English builds use the generic "Level" template with the selected number. English
		// uses the level's own name term and falls back to the raw key.
		if (!TBLocalizationAssistant.IsEnglish)
		{
			return MonoService<LocalizationAssistant>.Instance.GetLocalized("Level").Replace("{0}", ProfileAssistant.Instance.LocalProfile.SelectedLevel.ToString());
		}
		string ret;
		if (!I2.Loc.LocalizationManager.TryGetTermTranslation(key, out ret))
		{
			ret = key;
		}
		if (string.IsNullOrEmpty(ret))
		{
			ret = "[Level not downloaded. Wait for dropbox and try again]";
		}
		return ret;
	}

	/// <summary>
	/// Where an event's level sits: its path in the event's config ("levels.level_3"), its number,
	/// the progression path it belongs to (0 main, 1 LTLE, 2 factory challenge) and the event.
	/// </summary>
	public class ManifestKey
	{
		public readonly string ConfigPath;
		public readonly int LevelNumber;
		public readonly int PathType;
		public readonly SyleRex.TG.Config.Models.GameEvents.GameEvent Source;

		public ManifestKey(string configPath, int levelNumber, int pathType, SyleRex.TG.Config.Models.GameEvents.GameEvent source)
		{
			ConfigPath = configPath;
			LevelNumber = levelNumber;
			PathType = pathType;
			Source = source;
		}
	}
}

// timeline variables
public class LevelProfile
{
	public static LevelData Instance;
}
