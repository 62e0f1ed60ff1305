/*
 * Holds a logging interface with plain, single-argument and params overloads for each severity
 * plus exception logging, and declares the exception code enum in another namespace.
 */
using System;

namespace SyleRex.TG.Core.Logging
{
	public interface ILoger
	{
		void Log(string s);

		void Log(string format, object arg0);

		void Log(string format, params object[] arg);

		void LogWarning(string s);

		void LogWarning(string format, object arg0);

		void LogWarning(string format, params object[] arg);

		void LogError(string s);

		void LogError(string format, object arg0);

		void LogError(string format, params object[] arg);

		void LogException(Exception e);
	}
}

namespace SyleRex.TG.Core.Model
{
	public enum ExceptionCode
	{
		/// <summary>
		/// OK is zero, so an unset ExceptionCode field reads as OK.
		/// </summary>
		OK = 0,
		INTERNAL_FAILURE = 1,
		INVALID_TOKEN = 2,
		PERMISSION_DENIED = 3,
		MALFORMED_REQUEST = 4,
		NOT_FOUND = 5,
		INVALID_PATH = 6,
		INVALID_VERSION = 7,
	}
}
