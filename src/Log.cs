using UnityEngine;

/// <summary>
/// The game's log: format-string messages, optionally prefixed with the name of the object they
/// concern, passed to the engine log. The ThreadSafe forms take a plain message, touch no engine
/// object and may be called from worker threads.
/// </summary>
public static class Log
{
	private static readonly object threadLock = new object();

	// A message without arguments is not formatted, so braces in it stay as they are.
	private static string Format(Object context, string message, object[] args)
	{
		if (args != null && args.Length > 0)
		{
			message = string.Format(message, args);
		}
		return context ? "[" + context.name + "] " + message : message;
	}

	public static void Error(string message, params object[] args)
	{
		Debug.LogError(Format(null, message, args));
	}

	public static void Error(Object context, string message, params object[] args)
	{
		Debug.LogError(Format(context, message, args));
	}

	public static void Warning(string message, params object[] args)
	{
		Debug.LogWarning(Format(null, message, args));
	}

	public static void Warning(Object context, string message, params object[] args)
	{
		Debug.LogWarning(Format(context, message, args));
	}

	public static void Info(Object context, string message, params object[] args)
	{
		Debug.Log(Format(context, message, args));
	}

	public static void ErrorThreadSafe(string message)
	{
		lock (threadLock)
		{
			Debug.LogError(message);
		}
	}

	public static void WarningThreadSafe(string message)
	{
		lock (threadLock)
		{
			Debug.LogWarning(message);
		}
	}
}
