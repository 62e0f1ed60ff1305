/*
 * Each method forwards to Console.WriteLine with no level prefix or timestamp, so warnings and
 * errors cannot be told apart once on standard error. Format overloads use composite formatting: a
 * format with unmatched braces or a missing argument index throws FormatException. LogException
 * prints the exception's ToString, which includes type, message and stack trace.
 */
using System;

namespace SyleRex.TG.Core.Logging
{
	/// <summary>
	/// The logger ProtocolPolicy falls back to: messages to standard output, warnings, errors and
	/// exceptions to standard error.
	/// </summary>
	public class DefaultLoger : ILoger
	{
		public void Log(string s) { Console.WriteLine(s); }

		public void Log(string format, object arg0) { Console.WriteLine(format, arg0); }

		public void Log(string format, params object[] arg) { Console.WriteLine(format, arg); }

		public void LogWarning(string s) { Console.Error.WriteLine(s); }

		public void LogWarning(string format, object arg0) { Console.Error.WriteLine(format, arg0); }

		public void LogWarning(string format, params object[] arg) { Console.Error.WriteLine(format, arg); }

		public void LogError(string s) { Console.Error.WriteLine(s); }

		public void LogError(string format, object arg0) { Console.Error.WriteLine(format, arg0); }

		public void LogError(string format, params object[] arg) { Console.Error.WriteLine(format, arg); }

		public void LogException(Exception e) { Console.Error.WriteLine(e); }
	}
}
