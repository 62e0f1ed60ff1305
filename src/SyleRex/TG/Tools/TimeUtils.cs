/*
 * Formats and parses UTC timestamps as text.
 */
using System;

using SyleRex.TG.json;

namespace SyleRex.TG.Tools
{
	public class TimeUtils
	{	
		/// <summary>
		/// T and Z are not custom format specifiers and are copied literally, so the text ends in Z
		/// after conversion to UTC.
		/// </summary>
		public const string TIMESTAMP_FORMAT = "yyyy-MM-ddTHH:mm:ssZ";
		public const string DATE_FORMAT = "yyyy-MM-ddZ";



		public static string TsToString(DateTime timestamp, string format = TIMESTAMP_FORMAT)
		{
			return timestamp.ToUniversalTime().ToString(format);
		}

		public static string UtcNowString()
		{
			return TsToString(DateTime.UtcNow, TIMESTAMP_FORMAT);
		}

		public static string UtcNowDateString()
		{
			return TsToString(DateTime.UtcNow.Date, DATE_FORMAT);
		}

		/// <summary>
		/// Преобразует строку в формате ISO 8601 в тип DateTime (UTC).
		/// </summary>
		/// <returns>The DateTime iso.</returns>
		/// <param name="isoTimestamp">Iso timestamp.</param>
		public static DateTime parseIso(string isoTimestamp)
		{
			// Backslashes and double quotes are stripped so a JSON-quoted value still parses; text
			// without a zone is treated as local time by ToUniversalTime.
			isoTimestamp = isoTimestamp.Replace("\\",string.Empty).Replace("\"",string.Empty);
			return DateTime.Parse(isoTimestamp).ToUniversalTime();
		}
	
		
	}
}
