// Stand-in for UnityEngine (engine core): the host entry — settings, the frame loop, messages by reflection,
// coroutine scheduling, destruction and the roots. The host program and tests drive it; the game never calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		// As in the engine's player, an exception that escapes a background thread is logged and the game goes on.
		// A process has one such handler: a second engine in it (a test's fresh copy) keeps the first.
		static Engine()
		{
			try { System.Runtime.ExceptionServices.ExceptionHandling.SetUnhandledExceptionHandler(e => { Debug.LogException(e); return true; }); }
			catch (InvalidOperationException) { }
		}

		// Settings (kept across Reset).
		public static string DataPath { get; set; } = Path.Combine(Path.GetTempPath(), "game-data");
		public static string AssetsPath { get => assetsPath ??= FindAssets(); set => assetsPath = value; }
		public static float FrameStep { get; set; } = 1f / 30f;
		public static int Seed { get => seed; set { seed = value; Random.Seed(value); } }
		static string assetsPath;
		static int seed;

		// Exceptions thrown by the game's messages and coroutines (logged, as the engine does, and kept here).
		public static readonly List<Exception> Errors = new List<Exception>();
		// Hooks for the other stand-ins: a frame begins; a new object enters the roots; Reset clears state.
		public static event Action FrameStarted;
		public static event Action<GameObject> ObjectCreated;
		public static event Action Resetting;

		internal static readonly List<Transform> rootList = new List<Transform>();
		static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly List<(float at, Action act)> later = new List<(float, Action)>();
		static readonly Dictionary<string, Func<Object>> resourceMakers = new Dictionary<string, Func<Object>>(StringComparer.OrdinalIgnoreCase);
		static bool atEndOfFrame;

		public static IReadOnlyList<GameObject> Roots => rootList.Select(t => t.gameObject).ToList();

		static string FindAssets()
		{
			foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
					if (Directory.Exists(Path.Combine(dir.FullName, "assets", "Resources"))) return Path.Combine(dir.FullName, "assets");
			return Path.Combine(Directory.GetCurrentDirectory(), "assets");
		}

		// A prefab for the host to build: its objects stay out of the scene (no messages, not found) until instantiated.
		public static GameObject CreatePrefab(string name) => new GameObject(name, typeof(Transform), false) { isAsset = true };
		// What Resources.Load gives for a path (a prefab, text, ...), made on first load.
		public static void RegisterResource(string path, Func<Object> make) => resourceMakers[path] = make;
		internal static bool TryResource(string path, out Object asset)
		{
			asset = null;
			if (!resourceMakers.TryGetValue(path, out var make)) return false;
			asset = make();
			var made = asset;
			resourceMakers[path] = () => made;
			return true;
		}

		// One frame: Start for new behaviours, the host's input (a behaviour's Start runs before input reaches it), Start for
		// those the input woke, Update, Invokes, coroutines, LateUpdate, end of frame, destruction, time.
		public static void Step(Action input = null)
		{
			StartNew();
			input?.Invoke();
			FrameStarted?.Invoke();
			StartNew();
			ForEachStarted("Update");
			foreach (var (at, act) in later.Where(l => l.at <= Time.time).ToList()) { later.Remove((at, act)); Guard(act); }
			ResumeCoroutines();
			ForEachStarted("LateUpdate");
			atEndOfFrame = true;
			ResumeCoroutines();
			atEndOfFrame = false;
			foreach (var o in destroyQueue.ToList()) DestroyNow(o);
			destroyQueue.Clear();
			behaviours.RemoveAll(b => b.destroyed);
			AwaitBackground();
			Time.Advance(FrameStep);
		}

		static void StartNew()
		{
			for (int i = 0; i < behaviours.Count; i++)
			{
				var b = behaviours[i];
				if (b is MonoBehaviour mb && !mb.started && mb.isActiveAndEnabled) { mb.started = true; Message(mb, "Start"); }
			}
		}

		// On a device a frame lasts its 1/30 s, time enough for the background work it started (a file load, an
		// answer from a server on this machine). Frames run much faster here, so a frame ends once the thread pool
		// has no work left (at most a second): what a frame started has finished by the next, and runs repeat.
		// Pool threads busy with the host's own work (a test runner's), counted at Reset.
		static int idleBusy;

		static void AwaitBackground()
		{
			var until = DateTime.UtcNow.AddSeconds(1);
			while (DateTime.UtcNow < until && (System.Threading.ThreadPool.PendingWorkItemCount > 0 || BusyThreads() > idleBusy))
				System.Threading.Thread.Sleep(1);
		}

		static int BusyThreads()
		{
			System.Threading.ThreadPool.GetAvailableThreads(out int available, out _);
			System.Threading.ThreadPool.GetMaxThreads(out int max, out _);
			return max - available;
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++) Step();
		}

		// Runs frames until the condition holds (checked before each frame); false if it never did.
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Step();
			}
			return condition();
		}

		// Destroys every object and clears the engine's state, so each run or test starts clean.
		public static void Reset()
		{
			foreach (var t in rootList.ToList()) DestroyNow(t.gameObject);
			rootList.Clear(); behaviours.Clear(); coroutines.Clear(); destroyQueue.Clear(); later.Clear();
			resourceMakers.Clear(); Errors.Clear();
			Time.Reset();
			Random.Seed(seed);
			PlayerPrefs.Unload();
			Resources.Clear();
			Application.Reset();
			Debug.Reset();
			QuitRequested = false;
			idleBusy = BusyThreads();
			Resetting?.Invoke();
		}

		// Sends a message (OnApplicationPause, OnApplicationQuit, ...) to every live behaviour.
		public static void SendToAll(string message, object value = null)
		{
			foreach (var b in behaviours.ToList())
				if (b is MonoBehaviour mb && mb.isActiveAndEnabled) CallByName(mb, message, value);
		}

		internal static IEnumerable<GameObject> AllObjects()
		{
			var list = new List<GameObject>();
			void Walk(Transform t) { list.Add(t.gameObject); foreach (var c in t.children) Walk(c); }
			foreach (var r in rootList.ToList()) Walk(r);
			return list;
		}

		internal static void Created(GameObject go)
		{
			AddRoot(go);
			ObjectCreated?.Invoke(go);
		}
		internal static void AddRoot(GameObject go)
		{
			if (!go.isAsset && !rootList.Contains(go.transform)) rootList.Add(go.transform);
		}
		internal static void RemoveRoot(GameObject go) => rootList.Remove(go.transform);
		internal static void Register(Behaviour b) => behaviours.Add(b);
		internal static void Later(float at, Action act) => later.Add((at, act));
		internal static void QueueDestroy(Object o)
		{
			if (!destroyQueue.Contains(o)) destroyQueue.Add(o);
		}

		internal static void DestroyNow(Object o)
		{
			if (!o) return;
			if (o is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the game object instead."); return; }
			if (o is Component c)
			{
				if (c is Behaviour b)
				{
					b.WentAsleep();
					if (b is MonoBehaviour mb) mb.StopAllCoroutines();
					if (b.awoken) Message(b, "OnDestroy");
				}
				c.gameObject.components.Remove(c);
				c.destroyed = true;
				return;
			}
			if (o is GameObject go)
			{
				if (go.activeInHierarchy) go.Deactivated();
				var all = new List<GameObject>();
				void Walk(GameObject g) { all.Add(g); foreach (Transform t in g.transform) Walk(t.gameObject); }
				Walk(go);
				foreach (var g in all)
					foreach (var comp in g.components.ToList())
						if (comp is Behaviour b)
						{
							if (b is MonoBehaviour mb) mb.StopAllCoroutines();
							if (b.awoken && !b.destroyed) Message(b, "OnDestroy");
						}
				if (go.transform.parent0 != null) go.transform.parent0.children.Remove(go.transform);
				else RemoveRoot(go);
				foreach (var g in all)
				{
					foreach (var comp in g.components) comp.destroyed = true;
					g.destroyed = true;
				}
				return;
			}
			o.destroyed = true;
		}

		static void ForEachStarted(string message)
		{
			for (int i = 0; i < behaviours.Count; i++)
				if (behaviours[i] is MonoBehaviour mb && mb.started && mb.isActiveAndEnabled) Message(mb, message);
		}

		static void Guard(Action act)
		{
			try { act(); }
			catch (Exception e) { Report(e); }
		}
		static void Report(Exception e)
		{
			if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
			Errors.Add(e);
			Debug.LogException(e);
		}

		// Magic methods and methods called by name: found on the concrete type or its bases, any access level.
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		internal static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			if (methods.TryGetValue((type, name, parameters), out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters && !x.IsGenericMethodDefinition);
			return methods[(type, name, parameters)] = m;
		}

		internal static void Message(Behaviour b, string name)
		{
			var m = FindMethod(b.GetType(), name, 0);
			if (m == null) return;
			try
			{
				var result = m.Invoke(b, null);
				if (result is IEnumerator routine && b is MonoBehaviour mb && mb.gameObject.activeInHierarchy) StartCoroutine(mb, routine);
			}
			catch (Exception e) { Report(e); }
		}

		internal static bool CallByName(MonoBehaviour b, string name, object value)
		{
			var m = (value != null ? FindMethod(b.GetType(), name, 1) : null) ?? FindMethod(b.GetType(), name, 0) ?? FindMethod(b.GetType(), name, 1);
			if (m == null) return false;
			// An animation event gives its function the parameter of the function's type: the event, its int or its string.
			var type = m.GetParameters().Select(p => p.ParameterType).FirstOrDefault();
			if (value is AnimationEvent animationEvent && type != typeof(AnimationEvent))
				value = type == typeof(int) ? (object)animationEvent.intParameter : animationEvent.stringParameter;
			try { m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { value }); }
			catch (Exception e) { Report(e); }
			return true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner, root = routine };
			c.stack.Push(routine);
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var c in coroutines.Where(c => c.owner == owner && which(c)).ToList()) Finish(c);
		}

		// A yielded routine runs as a coroutine of its own: one that has ended before yielding anything (or a Coroutine
		// already done) has the routine that yielded it go on in the next frame, as after a yield of null.
		static void Advance(Coroutine c)
		{
			c.waitingFor = null;
			IEnumerator started = null;
			while (!c.done)
			{
				var top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Report(e); Finish(c); return; }
				object y = null;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) { Finish(c); return; }
					if (top != started) continue;
				}
				else
					y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); started = nested; continue; }
				if (y is Coroutine other)
				{
					if (other.done) y = null;
					else other.waiters.Add(c);
				}
				c.waitingFor = y;
				c.yieldFrame = Time.frameCount;
				c.yieldedAtEndOfFrame = atEndOfFrame;
				if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
				return;
			}
		}

		static void Finish(Coroutine c)
		{
			if (c.done) return;
			c.done = true;
			coroutines.Remove(c);
			foreach (var w in c.waiters.ToList())
				if (!w.done && w.waitingFor == c) Advance(w);
			c.waiters.Clear();
		}

		static void ResumeCoroutines()
		{
			foreach (var c in coroutines.ToList())
			{
				if (c.done) continue;
				if (!c.owner || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
				if (Ready(c)) Advance(c);
			}
		}

		static bool Ready(Coroutine c)
		{
			var w = c.waitingFor;
			if (w is Coroutine) return false;
			if (atEndOfFrame) return w is WaitForEndOfFrame && !(c.yieldFrame == Time.frameCount && c.yieldedAtEndOfFrame);
			if (w is WaitForEndOfFrame || c.yieldFrame >= Time.frameCount) return false;
			if (w is WaitForSeconds) return Time.time >= c.resumeAt;
			if (w is AsyncOperation op) return op.isDone;
			return true;
		}
	}
}
