// Stand-in for UnityEngine (engine core): Debug (to standard output), Application, PlayerPrefs (a file under persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public partial class Logger
	{
		public LogType filterLogType { get; set; } = LogType.Log;
		internal bool Allows(LogType type) => type == LogType.Exception || type <= filterLogType;
	}

	public static partial class Debug
	{
		public static Logger logger { get; private set; } = new Logger();
		internal static void Reset() => logger = new Logger();

		static void Write(LogType type, string message, string stackTrace = "")
		{
			if (!logger.Allows(type)) return;
			Console.Out.WriteLine(type == LogType.Log ? message : type + ": " + message + (stackTrace.Length > 0 ? "\n" + stackTrace : ""));
			Application.OnLog(message, stackTrace, type);
		}

		public static void Log(object message) => Write(LogType.Log, message?.ToString() ?? "Null");
		public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString() ?? "Null");
		public static void LogError(object message) => Write(LogType.Error, message?.ToString() ?? "Null");
		/// <summary>
		/// The context is ignored in this stub; Unity uses it to highlight the object in the
		/// Editor.
		/// </summary>
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message,
			string.Join("\n", (exception.StackTrace ?? "").Split('\n').Where(l => !l.Contains(" System.Reflection."))));
		public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
		public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
		// Nothing is drawn without a renderer.
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static void OnLog(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);

		public static string persistentDataPath { get { Directory.CreateDirectory(Engine.DataPath); return Engine.DataPath; } }
		public static string dataPath => Engine.AssetsPath;
		public static string streamingAssetsPath => Path.Combine(Engine.AssetsPath, "StreamingAssets");
		/// <summary>
		/// Always LinuxPlayer in this stub, unlike Unity, which reports the platform it runs on;
		/// ApplicationUtils therefore maps it to Linux and an Unknown store.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isMobilePlatform => platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
		public static string version => Engine.Version;
		public static string bundleIdentifier => Engine.Identifier;
		public static NetworkReachability internetReachability => Engine.Reachability;
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static void Quit()
		{
			Debug.Log("Application.Quit");
			// Only sets a flag in this stub, while Unity's Quit closes the player.
			Engine.QuitRequested = true;
		}
		/// <summary>
		/// Only logs the URL in this stub; Unity opens it with the system's handler.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

		internal static void Reset()
		{
			targetFrameRate = -1;
			backgroundLoadingPriority = ThreadPriority.BelowNormal;
			logMessageReceived = null;
		}
	}

	public static partial class Engine
	{
		public static string Version { get; set; } = "1.0.0";
		public static string Identifier { get; set; } = "com.example.match3";
		public static NetworkReachability Reachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		// Set by Application.Quit; the host stops running frames.
		public static bool QuitRequested { get; set; }
	}

	public static partial class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}
		static Store store;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Store Data => store ??= File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
		internal static void Unload() => store = null;

		public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out var v) ? v : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;
		public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
		/// <summary>
		/// Writes the file on every set in this stub, whereas Unity keeps changes in memory until
		/// Save or quit.
		/// </summary>
		public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value ?? ""; Save(); }
		public static void DeleteKey(string key)
		{
			if (Remove(key)) Save();
		}
		static bool Remove(string key) => Data.ints.Remove(key) | Data.floats.Remove(key) | Data.strings.Remove(key);
		public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data));
	}
}
