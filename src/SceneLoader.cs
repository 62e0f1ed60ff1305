using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads a level's background scene (the MBL scenes) beside "Game" and the map, one at a time: a
/// new one unloads the last. Loads go through AsyncSceneLoadAssistant. It is made on first use
/// when no scene holds one.
/// </summary>
public class SceneLoader : MonoService<SceneLoader>
{
	/// <summary>Level 1's background, preloaded on the first launch and used for a level naming none.</summary>
	public string defaultScene = "MBL_Scene_0";

	static string _lastLoadedScene;

	public new static SceneLoader Instance
	{
		get
		{
			if (!HasInstance())
				ForceInitialize();
			return MonoService<SceneLoader>.Instance;
		}
	}

	static AsyncSceneLoadAssistant.LoadState State(string sceneName)
	{
		if (!MonoService<AsyncSceneLoadAssistant>.HasInstance())
			MonoService<AsyncSceneLoadAssistant>.ForceInitialize();
		return MonoService<AsyncSceneLoadAssistant>.Instance[sceneName];
	}

	/// <summary>
	/// Starts loading the scene (the default one for an empty name) unless it is the one already
	/// there; isAsync false loads it on the next frame in one go.
	/// </summary>
	public void Load(string sceneName, bool isAsync = true)
	{
		if (string.IsNullOrEmpty(sceneName))
			sceneName = defaultScene;
		var state = State(sceneName);
		if (sceneName == _lastLoadedScene && state.Active)
			return;
		UnloadLastLoadedScene(true);
		_lastLoadedScene = sceneName;
		if (isAsync)
			state.Load(() => { });
		else
			state.LoadSync();
	}

	/// <summary>Loads the scene and waits until its objects are there.</summary>
	public IEnumerator BlockingLoad(string sceneName)
	{
		Load(sceneName);
		var state = State(_lastLoadedScene);
		while (!state.Loaded)
			yield return null;
		// The scene's objects wake on the frame it is built.
		yield return null;
	}

	/// <summary>
	/// Unloads the last loaded background scene. Without priority a scene still loading is left
	/// to finish and stays.
	/// </summary>
	public static void UnloadLastLoadedScene(bool priority = false)
	{
		if (string.IsNullOrEmpty(_lastLoadedScene))
			return;
		var state = State(_lastLoadedScene);
		if (!priority && state.Status == AsyncSceneLoadAssistant.Status.LOADING)
			return;
		state.Unload();
		_lastLoadedScene = null;
	}

	/// <summary>Makes the scene the active one if it is loaded.</summary>
	public static void SetSceneActiveSave(string sceneName)
	{
		Scene scene = SceneManager.GetSceneByName(sceneName);
		if (scene.IsValid() && scene.isLoaded)
			SceneManager.SetActiveScene(scene);
	}
}
