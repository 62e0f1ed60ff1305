// Stand-in for Fabric Crashlytics (Fabric.Crashlytics, Fabric.Internal.Crashlytics): no crash service is reached; keys,
// log lines and custom exceptions are written to standard output as log lines.
using System;
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
	public class Crashlytics
	{
		internal static readonly Dictionary<string, string> Keys = new Dictionary<string, string>();

		public static void SetKeyValue(string key, string value)
		{
			Keys[key] = value;
			Console.WriteLine("[Crashlytics] key " + key + " = " + value);
		}

		public static void Log(string message)
		{
			Console.WriteLine("[Crashlytics] log " + message);
		}

		public static void RecordCustomException(string name, string reason, string stackTraceString)
		{
			Console.WriteLine("[Crashlytics] exception " + name + ": " + reason + Environment.NewLine + stackTraceString);
		}
	}
}

namespace Fabric.Internal.Crashlytics
{
	public class CrashlyticsInit
	{
		// The user identifier of the crash reports: the primary id the game set as the "PQID" key.
		public static void SetUserIdentifier()
		{
			string id;
			global::Fabric.Crashlytics.Crashlytics.Keys.TryGetValue("PQID", out id);
			Console.WriteLine("[Crashlytics] user identifier " + id);
		}
	}
}
