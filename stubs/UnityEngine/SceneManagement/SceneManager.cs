// Stand-in for UnityEngine (scene management): loads the scenes the host registers by name. A scene is a builder that creates
// its root objects; a single load first destroys every root object but those kept by DontDestroyOnLoad, an additive load adds
// to what is there, and async loads run one at a time, the highest priority first: each reaches 0.9 on its first frame and builds
// the scene on a later frame once its operation may activate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		public string name { get; internal set; }
		public bool isLoaded => name != null && SceneManager.IsLoaded(name);
		public bool IsValid() => name != null;
	}

	public static class SceneManager
	{
		static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		// The root objects each loaded scene created, by scene name.
		static readonly Dictionary<string, List<GameObject>> loaded = new Dictionary<string, List<GameObject>>();

		static string active;

		// The async loads not done yet, the one running first.
		static readonly List<(AsyncOperation op, string name, LoadSceneMode mode)> pending = new List<(AsyncOperation, string, LoadSceneMode)>();

		static SceneManager() { Engine.Resetting += () => { loaded.Clear(); pending.Clear(); active = null; }; }

		public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

		internal static bool IsLoaded(string name) => loaded.ContainsKey(name);

		/// <summary>A scene not loaded is not valid.</summary>
		public static Scene GetSceneByName(string name) => new Scene { name = loaded.ContainsKey(name) ? name : null };

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded) return false;
			active = scene.name;
			return true;
		}

		/// <summary>Host entry: makes a scene loadable by name; the builder creates the scene's root objects.</summary>
		public static void RegisterScene(string name, Action builder) { builders[name] = builder; }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			if (!builders.ContainsKey(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			// As in the engine, a synchronous load completes at the start of the next frame.
			Engine.Later(Time.time, () => Build(sceneName, mode));
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			if (!builders.ContainsKey(sceneName))
			{
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			var op = new AsyncOperation();
			pending.Add((op, sceneName, mode));
			if (pending.Count == 1)
				Engine.Later(Time.time, Step);
			return op;
		}

		// The running load reaches 0.9 on its first frame and waits there until the operation may activate; once built,
		// the next load of the highest priority starts on the next frame.
		static void Step()
		{
			var (op, sceneName, mode) = pending[0];
			if (op.progress < 0.9f || !op.allowSceneActivation)
			{
				op.progress = 0.9f;
				Engine.Later(Time.time, Step);
				return;
			}
			pending.RemoveAt(0);
			Build(sceneName, mode);
			op.Finish();
			if (pending.Count == 0) return;
			var next = pending.OrderByDescending(p => p.op.priority).First();
			pending.Remove(next);
			pending.Insert(0, next);
			Engine.Later(Time.time, Step);
		}

		static void Build(string sceneName, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (var go in Roots().Where(go => !go.dontDestroyOnLoad)) Object.Destroy(go);
				loaded.Clear();
			}
			var before = new HashSet<GameObject>(Roots());
			builders[sceneName]();
			loaded[sceneName] = Roots().Where(go => !before.Contains(go)).ToList();
			if (active == null || mode == LoadSceneMode.Single) active = sceneName;
			sceneLoaded?.Invoke(new Scene { name = sceneName }, mode);
		}

		static IEnumerable<GameObject> Roots() => Engine.AllObjects().Where(go => go.transform.parent == null).ToList();

		/// <summary>Destroys the root objects the scene created that are still at the root and not kept by DontDestroyOnLoad.</summary>
		public static bool UnloadScene(string sceneName)
		{
			if (!loaded.TryGetValue(sceneName, out var roots)) return false;
			loaded.Remove(sceneName);
			foreach (var go in roots)
				if (go != null && go.transform.parent == null && !go.dontDestroyOnLoad) Object.Destroy(go);
			return true;
		}
	}
}
