// Stand-in for SRF (the SRDebugger framework): the service locator (one instance a service, made on first request),
// its JSON reader/writer (MiniJSON's) and the list extensions the game calls.
using System;
using System.Collections.Generic;
using SRDebugger.Services;

namespace SRF.Service
{
	public static class SRServiceManager
	{
		static readonly Dictionary<Type, Func<object>> makers = new Dictionary<Type, Func<object>>
		{
			[typeof(IConsoleService)] = () => new ConsoleService(),
			[typeof(ISystemInformationService)] = () => new SystemInformationService(),
			[typeof(IBugReportService)] = () => new BugReportService(),
		};
		static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		// Null (with a warning) for a service nothing provides.
		public static T GetService<T>() where T : class
		{
			lock (services)
			{
				if (services.TryGetValue(typeof(T), out var service)) return (T)service;
				if (!makers.TryGetValue(typeof(T), out var make)) { UnityEngine.Debug.LogWarning("Service " + typeof(T).Name + " not found"); return null; }
				services[typeof(T)] = service = make();
				return (T)service;
			}
		}
	}
}

namespace SRF
{
	public static class Json
	{
		public static object Deserialize(string json) => MiniJSON.Json.Deserialize(json);
	}
}

namespace SRF
{
	public static class SRFIListExtensions
	{
		// Removes and returns the last item.
		public static T PopLast<T>(this IList<T> list)
		{
			var last = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return last;
		}

		public static void Swap<T>(this IList<T> list, int i, int j)
		{
			var item = list[i];
			list[i] = list[j];
			list[j] = item;
		}
	}
}
