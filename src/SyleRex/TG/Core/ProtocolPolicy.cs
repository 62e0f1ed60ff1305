/*
 * Holds process-wide protocol settings as static state: a lazily created logger, a shared JSON
 * serializer, a shared Cryptography instance and four flags that gate logging by level. Each
 * logging overload checks its own flag before touching Logger, so while all flags keep their
 * initial false value no logger is ever created. Request and response logging go through Log and
 * so depend on LogEnable.
 */
using System.Linq;
using SyleRex.TG.Core.Logging;
using SyleRex.TG.json;
using System;
using System.Net;
using SyleRex.TG.Tools;
using SyleRex.TG.Tools.JWT;

namespace SyleRex.TG.Core
{
	public static class ProtocolPolicy
	{
		static ILoger loger;
		/// <summary>
		/// Creates a DefaultLoger on first read; assigning null makes the next read create a new
		/// default one.
		/// </summary>
		public static ILoger Logger {
			get {
				if (loger == null) {
					loger = new DefaultLoger();
				}

				return loger;
			}
			set {
				loger = value;
			}
		}

		public static readonly IJsonSerializer Json = new NewtonSoftJsonSerializer();

		public static readonly SyleRex.TG.Tools.Cryptography Cryptography = new SyleRex.TG.Tools.Cryptography("KEY_PLACEHOLDER_", "IV_PLACEHOLDER__");


		public static bool InfoEnable = false;
		public static bool LogEnable = false;
		public static bool WarningEnable = false;
		public static bool ErrorEnable = false;

		public static void LogInfo(string s)
		{
			if (InfoEnable)
				Logger.Log(s);
		}

		public static void LogInfo(string s, string arg0)
		{
			if (InfoEnable)
				Logger.Log(s, arg0);
		}
		
		/// <summary>
		/// Each argument is turned into text with ToString before it reaches the logger, so every
		/// element of arg must be non-null; the same holds for the other params overloads.
		/// </summary>
		public static void LogInfo(string s, params object[] arg)
		{
			if (InfoEnable) {
				Logger.Log(s, arg.Select(o => o.ToString()).ToArray());
			}
		}

		public static void Log(string s)
		{
			if (LogEnable)
				Logger.Log(s);
		}

		public static void Log(string s, string arg0)
		{
			if (LogEnable)
				Logger.Log(s, arg0);
		}
		
		public static void Log(string s, params object[] arg)
		{
			if (LogEnable) {
				Logger.Log(s, arg.Select(o => o.ToString()).ToArray());
			}
		}
		
		public static void LogWarning(string s)
		{
			if (WarningEnable)
				Logger.LogWarning(s);
		}

		public static void LogWarning(string s, string arg0)
		{
			if (WarningEnable)
				Logger.LogWarning(s, arg0);
		}
		
		public static void LogWarning(string s, params object[] arg)
		{
			if (WarningEnable) {
				Logger.LogWarning(s, arg.Select(o => o.ToString()).ToArray());
			}
		}

		public static void LogError(string s)
		{
			if (ErrorEnable)
				Logger.LogError(s);
		}

		public static void LogError(string s, string arg0)
		{
			if (ErrorEnable)
				Logger.LogError(s, arg0);
		}
		
		public static void LogError(string s, params object[] arg)
		{
			if (ErrorEnable) {
				Logger.LogError(s, arg.Select(o => o.ToString()).ToArray());
			}
		}

		public static void LogException(Exception e)
		{
			if (ErrorEnable)
				Logger.LogException(e);
		}

		public static void LogRequest(HttpWebRequest request, string data)
		{

			// The outer check skips both messages when disabled; the body line is also skipped
			// when data is null, such as a request sent without a payload.
			if (LogEnable) {
				Log("Request: {0} {1}", request.Method, request.RequestUri);
				if (data != null) {
					Log("Request Body: {0}", data);
				}
			}
		}

		public static void LogResponse(string response)
		{
			if (LogEnable)
				Log("Response: {0}", response);
		}
		
		
		
		/// <summary>
		/// Works in two steps: JsonWebToken.Decode yields a JSON string, which the shared Json
		/// serializer then maps onto T.
		/// </summary>
		public static T ReadJwt<T>(string encodedToken)
		{
			string dataJson = JsonWebToken.Decode(encodedToken);
			return Json.Deserialize<T>(dataJson);
		}
		
		
		
		
	}

}
