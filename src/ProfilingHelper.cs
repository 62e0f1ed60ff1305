using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Times named stretches of loading (StartEvent ... FinishEvent) and the Awake/Start of the
/// services, and logs how long each took.
/// </summary>
public static class ProfilingHelper
{
	public enum VerboseLevel
	{
		DEBUG
	}

	private static readonly Dictionary<string, float> events = new Dictionary<string, float>();

	/// <summary>
	/// Starting an event that is already running starts its clock again.
	/// </summary>
	public static void StartEvent(string eventName)
	{
		events[eventName] = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Logs the time since StartEvent; with keepRunning the clock goes on for a later finish.
	/// An event that was never started is ignored.
	/// </summary>
	public static void FinishEvent(string eventName, bool log = true, bool keepRunning = false, VerboseLevel level = VerboseLevel.DEBUG)
	{
		float start;
		if (!events.TryGetValue(eventName, out start))
		{
			return;
		}
		if (!keepRunning)
		{
			events.Remove(eventName);
		}
		if (log)
		{
			Debug.Log("[" + level + "] " + eventName + ": " + Mathf.RoundToInt((Time.realtimeSinceStartup - start) * 1000) + " ms");
		}
	}

	public static void BeginAwake(string name)
	{
		StartEvent(name + ".Awake");
	}

	public static void FinishAwake(string name)
	{
		FinishEvent(name + ".Awake");
	}

	public static void BeginStart(string name)
	{
		StartEvent(name + ".Start");
	}

	public static void FinishStart(string name)
	{
		FinishEvent(name + ".Start");
	}
}
