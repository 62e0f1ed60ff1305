/*
 * Runs the startup loading screen. Awake clears the progress bar, sets the static startup flags
 * and shows the splash. StartupCoroutine then starts async loads of the game scene and the map
 * scene, shows the loading panel, and waits in order for the splash time and for both scenes,
 * filling the bar along the way. After that it waits for the first-app flow and any TitleScreen
 * loading requests, makes sure CutSceneManager exists, and finally opens TitleScreen and destroys
 * the preload UI.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;
using System;

public class GamePreloadScene : MonoBehaviour
{
	[SerializeField]
	private Image progressBar;
	public GameObject Splash;
	public static bool HadPreload = false;
	public static bool isFirstAppFlow
	{
		get
		{
			// PlayerPrefs.GetInt returns 0 for a missing key, so a fresh install counts as the
			// first app flow until 1 is stored.
			return PlayerPrefs.GetInt("FirstTimeLevelOneFlag") < 1;
		}
		set
		{
			PlayerPrefs.SetInt("FirstTimeLevelOneFlag", value ? 1 : 0);
		}
	}

	public static bool isFirstStarted = false;

	public string GameSceneName = "Game";
	public float SplashDuration = 3;

	public Shader[] shadersToWarm;

	private AsyncSceneLoadAssistant.LoadState mapScene;
	private AsyncSceneLoadAssistant.LoadState gameScene;

	/// <summary>
	/// The two weights add up to 1, so the combined progress runs from 0 to 1.
	/// </summary>
	public static float GameScenePercent = 0.7f;
	public static float MapScenePercent = 0.3f;

	[SerializeField]
	private GameObject LoadingPanel;
	public void Awake()
	{
		this.progressBar.fillAmount = 0.0f;
		isFirstStarted = true;
		HadPreload = true;
		if (this.Splash)
		{
			Splash.SetActive(true);
		}
	}

	void KickoffLoadScenesAsync()
	{
		ProfilingHelper.StartEvent("Game Scene Load");
		MonoService<AsyncSceneLoadAssistant>.ForceInitialize();
		gameScene = MonoService<AsyncSceneLoadAssistant>.Instance[GameSceneName];
		mapScene = MonoService<AsyncSceneLoadAssistant>.Instance["MapRegions_3D"];

		gameScene.Load(() => {
			ProfilingHelper.FinishEvent("Game Scene Load", true, false, ProfilingHelper.VerboseLevel.DEBUG);

			// On the first app flow, the SceneLoader default scene is loaded synchronously as soon
			// as the game scene is ready.
			if (isFirstAppFlow)
			{
				SceneLoader.Instance.Load(SceneLoader.Instance.defaultScene, isAsync: false);
			}

			if (!MonoService<ObjectPoolManager>.HasInstance())
			{
				MonoService<ObjectPoolManager>.ForceInitialize("Scripts/ObjectPoolManager");
			}
		}, null , 200);

		ProfilingHelper.StartEvent("Map Scene Load");
		mapScene.Load(() => {
			ProfilingHelper.FinishEvent("Map Scene Load", true, false, ProfilingHelper.VerboseLevel.DEBUG);
		}, null, 199);

		ProfilingHelper.StartEvent("Warm Up Shaders");
		ProfilingHelper.FinishEvent("Warm Up Shaders", true, false, ProfilingHelper.VerboseLevel.DEBUG);
	}

	void Start()
	{
		StartCoroutine(StartupCoroutine());
	}

	IEnumerator StartupCoroutine()
	{
		Profiler.maxNumberOfSamplesPerFrame = -1;
		if (!MonoService<LoadingTimeMeasureHelper>.HasInstance())
		{
			MonoService<LoadingTimeMeasureHelper>.ForceInitialize();
		}

		ProfilingHelper.StartEvent("LOADING ALL");
		yield return null;

		KickoffLoadScenesAsync();

		// With false, this only activates the loading panel and resets the bar to 0.
		ShowLoadOrPlayPanel(false);

		yield return StartCoroutine(DoSplashWait());
		yield return StartCoroutine(DoLoadScene());

		ProfilingHelper.FinishEvent("LOADING ALL", true, false, ProfilingHelper.VerboseLevel.DEBUG);

		yield return StartCoroutine(DoShowLoadingBar());

		yield return 0; //delay so progress bar reaches 100%

		//if CutSceneManager was forcefully initialized by via TitleScreen.SkipCurrentAnimation
		//(if the player managed to push the Play button while the game was still preloading)
		//then it Destroys itself and gets marked for call to OnApplicationQuit right away, which shall lead to error spam
		//To avoid that situation - do forceinitialize here, if someone alreadyforceinitialized this singleton with randomly named gameobject - rename it
		if (!MonoService<CutSceneManager>.HasInstance())
		{
			MonoService<CutSceneManager>.ForceInitialize("Scripts/CutSceneManager");
		}

		ShowLoadOrPlayPanel(true);
	}

	IEnumerator DoSplashWait()
	{
		// This compares against time since the app launched, not since this scene started. If
		// startup already took longer than SplashDuration, there is no wait.
		while (Time.realtimeSinceStartup < this.SplashDuration)
		{
			yield return null;
		}

		if (this.Splash)
		{
			this.Splash.SetActive(false);
		}
	}

	IEnumerator DoLoadScene()
	{
		progressBar.gameObject.SetActive(true);
		// The loop ends once both scenes report Loaded, even if the smoothed bar has not yet
		// reached the full value.
		while (!(gameScene.Loaded && mapScene.Loaded))
		{
			// With game progress 0.5 and map progress 1.0, the target is 0.35 + 0.3 = 0.65.
			float progressAmount = (gameScene.Progress.Value * GameScenePercent) + (mapScene.Progress.Value * MapScenePercent);
			// Each frame closes half the gap: from 0.4 toward 0.65 the bar moves to 0.525.
			progressBar.fillAmount = Mathf.Lerp(progressBar.fillAmount, progressAmount, 0.5f);
			yield return null;
		}

		yield return null;
	}
	void ShowLoadOrPlayPanel(bool loaded)
	{
		if (loaded)
		{
			MonoService<UIAssistant>.Instance.ShowPage("TitleScreen");
			// Destroying the parent also removes this component and the loading panel with it, so
			// this is the final step.
			Destroy(this.transform.parent.gameObject);
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
		else
		{
			// In this branch loaded is always false, so the panel is shown and the bar starts
			// empty.
			LoadingPanel.SetActive(!loaded);
			progressBar.fillAmount = loaded ? 1 : 0;
		}
	}

	IEnumerator DoShowLoadingBar()
	{
		if (isFirstAppFlow)
		{
			yield return StartCoroutine(StartFirstAppFlow());
		}

		// Holds the preload screen while TitleScreen reports outstanding loading requests.
		while (TitleScreen.LoadingRequests > 0)
		{
			yield return null;
		}
	}

	IEnumerator StartFirstAppFlow()
	{
		// Polls each frame until the map camera exists, then zooms it to the current region level.
		while (MapAssistant.Camera == null)
		{
			yield return null;
		}
		
		MapAssistant.Camera.ZoomToCurrentRegionLevel(true);
		
		while (RegionsAssistant.Instance == null)
		{
			yield return null;
		}

		// Resolves to the first level button of the first region, or to null if any step along
		// that chain is missing or empty.
		LevelButton lvlBtn = (RegionsAssistant.Instance.Regions != null && RegionsAssistant.Instance.Regions.Length > 0 && RegionsAssistant.Instance.Regions[0] != null && RegionsAssistant.Instance.Regions[0].Levels != null && RegionsAssistant.Instance.Regions[0].Levels.Count > 0) ? RegionsAssistant.Instance.Regions[0].Levels[0] : null;
		
		// The dialog is opened only when that button is level 1. The coroutine then waits until a
		// level becomes selected.
		if (lvlBtn != null && lvlBtn.Level_id == 1)
		{
			lvlBtn.ForceAllowClick = true;
			lvlBtn.HideLevelSelectedPopup = true;
			lvlBtn.OpenLevelDialog(true);
			while (Level.Selected == null)
			{
				yield return null;
			}
		}
		else
		{
			Log.Error("StartFirstAppFlow LevelButton is null! Proceeding directly to map zoomed in on Level 1 node.");
		}
	}
}
