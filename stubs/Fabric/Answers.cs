// Stand-in for Fabric Answers (Fabric.Answers): no analytics service is reached; each event is written to standard
// output as a log line with its attributes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fabric.Answers
{
	public class Answers
	{
		public static void LogLevelStart(string levelName, Dictionary<string, object> customAttributes)
		{
			Write("level start " + levelName, customAttributes);
		}

		public static void LogLevelEnd(string levelName, double? score, bool? success, Dictionary<string, object> customAttributes)
		{
			Write("level end " + levelName + " score=" + score + " success=" + success, customAttributes);
		}

		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes)
		{
			Write(eventName, customAttributes);
		}

		static void Write(string text, Dictionary<string, object> attributes)
		{
			var attrs = attributes == null ? "" : string.Join(", ", attributes.Select(a => a.Key + "=" + a.Value));
			Console.WriteLine("[Answers] " + text + " {" + attrs + "}");
		}
	}
}
