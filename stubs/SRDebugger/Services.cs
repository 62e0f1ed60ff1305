// Stand-in for SRDebugger (the plug-in's services): the console keeps what the game logs, the system information
// service reports the machine, and the bug report service has no report server to send to, so it reports failure.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SRF.Service;
using UnityEngine;

namespace SRDebugger.Internal
{
	// An option the debug panel shows (found on the options objects).
	public sealed class OptionDefinition { }

	public static class Service
	{
		public static Services.IConsoleService Console => SRServiceManager.GetService<Services.IConsoleService>();
	}
}

namespace SRDebugger.Services
{
	public class ConsoleEntry
	{
		public LogType LogType;
		public string Message;
		public string StackTrace;
	}

	public interface IConsoleService
	{
		IReadOnlyList<ConsoleEntry> AllEntries { get; }
	}

	public interface ISystemInformationService
	{
		Dictionary<string, Dictionary<string, object>> CreateReport(bool includePrivate = false);
	}

	public class BugReport
	{
		public List<ConsoleEntry> ConsoleLog;
		public Dictionary<string, Dictionary<string, object>> SystemInformation;
		public string UserDescription;
	}

	public delegate void BugReportCompleteCallback(bool didSucceed, string errorMessage);
	public delegate void BugReportProgressCallback(float progress);

	public interface IBugReportService
	{
		void SendBugReport(BugReport report, BugReportCompleteCallback completeHandler, BugReportProgressCallback progressCallback = null);
	}

	sealed class ConsoleService : IConsoleService
	{
		const int MaximumEntries = 1500;
		readonly List<ConsoleEntry> entries = new List<ConsoleEntry>();

		public ConsoleService() => Listen();

		// The console starts with the program and listens again after each engine reset (which drops listeners).
#pragma warning disable CA2255
		[ModuleInitializer]
		internal static void Start()
		{
			SRServiceManager.GetService<IConsoleService>();
			Engine.Resetting += () => ((ConsoleService)SRServiceManager.GetService<IConsoleService>()).Listen();
		}
#pragma warning restore CA2255

		void Listen()
		{
			Application.logMessageReceived -= OnLog;
			Application.logMessageReceived += OnLog;
		}

		void OnLog(string message, string stackTrace, LogType type)
		{
			lock (entries)
			{
				if (entries.Count == MaximumEntries) entries.RemoveAt(0);
				entries.Add(new ConsoleEntry { LogType = type, Message = message, StackTrace = stackTrace });
			}
		}

		public IReadOnlyList<ConsoleEntry> AllEntries { get { lock (entries) return entries.ToArray(); } }
	}

	sealed class SystemInformationService : ISystemInformationService
	{
		public Dictionary<string, Dictionary<string, object>> CreateReport(bool includePrivate = false)
		{
			// This stub reports only these few fields, in two sections; the SRDebugger report
			// covers many more sections of device, runtime and application information.
			var device = new Dictionary<string, object>
			{
				["Operating System"] = SystemInfo.operatingSystem,
				["Device Model"] = SystemInfo.deviceModel,
				["Processor Count"] = Environment.ProcessorCount,
			};
			if (includePrivate) device["Device Unique ID"] = SystemInfo.deviceUniqueIdentifier;
			return new Dictionary<string, Dictionary<string, object>>
			{
				["System"] = device,
				["Application"] = new Dictionary<string, object> { ["Version"] = Application.version, ["Platform"] = Application.platform.ToString() },
			};
		}
	}

	sealed class BugReportService : IBugReportService
	{
		public void SendBugReport(BugReport report, BugReportCompleteCallback completeHandler, BugReportProgressCallback progressCallback = null)
		{
			// This stub ignores the report and the progress callback and always completes at once
			// with failure, whereas SRDebugger's service uploads the report to its server and
			// reports progress as it goes.
			completeHandler?.Invoke(false, "No bug report server is available.");
		}
	}
}
