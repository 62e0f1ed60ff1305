using UnityEngine;

/// <summary>
/// Trace lines of the board, the level editor and the dev tests, tagged with the object they
/// concern.
/// </summary>
public static class LogEx
{
	public static void Log(Object context, string message, params object[] args)
	{
		global::Log.Info(context, message, args);
	}
}
