/*
 * Resolves context paths named in the loaded game settings to live values. Handlers come from
 * three sources filled in the constructor: built-in "$" system values, public static methods
 * tagged TGContext on a class named ContextImplementation, and profile fields tagged
 * TGProfileContext. Get routes a path to one of these dictionaries and invokes its handler on
 * every call, so each read is fresh. GetContext and the typed getters wrap that lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SyleRex.TG.Config.Context;
using SyleRex.TG.Core;
using SyleRex.TG.Mediator.Utils;
using SyleRex.TG.Tools;
using UnityEngine;
using ContextGroup = SyleRex.TG.Config.Context.ContextGroup;

namespace SyleRex.TG.Mediator.Config
{
	public class ContextController : IContextGetter
	{
		/// <summary>
		/// GetType looks this up as a full name with no namespace, so the class must sit in the
		/// global namespace of the assembly containing this code.
		/// </summary>
		public const string IMPLEMENTATION_CLASS_NAME = "ContextImplementation";
		
		private readonly Dictionary<string, Func<object>> userContexts = new Dictionary<string, Func<object>>();
		private readonly Dictionary<string, Func<object>> userProfileContext = new Dictionary<string, Func<object>>();
		private readonly Dictionary<string, Func<object>> systemContexts = new Dictionary<string, Func<object>>();

		private readonly Context context;

		public ContextController(IPlayerProfile profile = null)
		{
			context = TGSettings.Load().GameContext;
			FillSystemHandlers();
			FillUserHandlers();
			if (profile != null)
			{
				FillProfileAtributes(profile);
			}

			// Runs last because it reads the user and profile dictionaries. When no profile was
			// given, every profile-backed entry is reported as missing.
			CheckExistHandlers();
		}

		/// <summary>
		/// Collects every Attribute or Method entry in the settings that has no user or profile
		/// handler and logs them all in one error. System paths are not checked here.
		/// </summary>
		private void CheckExistHandlers()
		{
			var notExisted = new List<string>();
			foreach (var group in context.Groups)
			{
				foreach (var entry in group.Entries)
				{
					if (entry.EntryType == ContextEntryType.Attribute || entry.EntryType == ContextEntryType.Method)
					{
						if (UserHandlerExists(entry) == false)
						{
							notExisted.Add(entry.Path);
						}
					}
				}
			}

			if (notExisted.Count > 0)
			{
				var strPaths = string.Join(", ", notExisted.ToArray());
				ProtocolPolicy.LogError(StringTool.Format("Handler for contexts: {0} is not existed", strPaths));
			}
		}

		private void FillProfileAtributes(IPlayerProfile profile)
		{
			FieldInfo[] fields = profile.GetType().GetFields();
			foreach (var fieldInfo in fields)
			{
				foreach (var customAttribute in fieldInfo.GetCustomAttributes(true))
				{
					TGProfileContext profileContextAttr = customAttribute as TGProfileContext;
					if (profileContextAttr != null)
					{
						FieldInfo info = fieldInfo;
						// The lambda captures the profile, so each call reads the field's current
						// value.
						Func<object> handler = () => info.GetValue(profile);
						// Dictionary.Add throws ArgumentException if two fields declare the same
						// path. The break keeps it to one registration per field.
						userProfileContext.Add(profileContextAttr.Path, handler);
						break;
					}
				}
			}
		}

		private void FillSystemHandlers()
		{
			AddSystemContextHandler("$General.AppVersion", ApplicationUtils.GetVersion);
			AddSystemContextHandler("$General.Platform", () => ApplicationUtils.GetPlatform());
			AddSystemContextHandler("$General.Store", () => ApplicationUtils.GetStore());
			AddSystemContextHandler("$Engagement.LastActiveAt", () => UserActivity.LastActivity);
			AddSystemContextHandler("$Engagement.SessionsPerDay", () => UserActivity.SessionsPerDay);
			AddSystemContextHandler("$Engagement.AverageSessionLength", () => UserActivity.AverageSessionLength);
			AddSystemContextHandler("$General.Locale", () => System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
			AddSystemContextHandler("$Device.Model", () => SystemInfo.deviceModel);
			AddSystemContextHandler("$Device.Vendor", () => SystemInfo.deviceUniqueIdentifier);
			AddSystemContextHandler("$Device.OSVersion", () => SystemInfo.operatingSystem);
		}

		private void FillUserHandlers()
		{
			Type contextImplType = Assembly.GetExecutingAssembly().GetType(IMPLEMENTATION_CLASS_NAME);
			if (contextImplType == null)
			{
				ProtocolPolicy.LogWarning("Can't find \"" + IMPLEMENTATION_CLASS_NAME + "\"");
				return;
			}

			var globalMethods = contextImplType.GetMethods(BindingFlags.Public | BindingFlags.Static);
			foreach (MethodInfo methodInfo in globalMethods)
			{
				foreach (var customAttribute in methodInfo.GetCustomAttributes(true))
				{
					TGContext contextAttr = customAttribute as TGContext;
					if (contextAttr != null)
					{
						MethodInfo info = methodInfo;
						// The method is invoked with no target and no arguments. A tagged method
						// that takes parameters therefore fails only when its path is read, and
						// Get then falls back to a profile handler if there is one.
						Func<object> handler = () => info.Invoke(null, null);
						userContexts.Add(contextAttr.Path, handler);
						break;
					}
				}
			}
		}

		public ContextValue GetContext(string path)
		{
			// Maps the boxed runtime type to a ContextValueType. Null or any other type, such as
			// long or float, becomes Unknown.
			ContextValue result = new ContextValue {Value = Get(path)};
			if (result.Value is bool)
			{
				result.Type = ContextValueType.Boolean;
			}
			else if (result.Value is int)
			{
				result.Type = ContextValueType.Int;
			}
			else if (result.Value is double)
			{
				result.Type = ContextValueType.Double;
			}
			else if (result.Value is DateTime)
			{
				result.Type = ContextValueType.DateTime;
			}
			else if (result.Value is string)
			{
				result.Type = ContextValueType.String;
			}
			else
			{
				result.Type = ContextValueType.Unknown;
			}

			return result;
		}

		/// <summary>
		/// The typed getters unbox directly, so a handler that returns another type, such as an int
		/// read through GetDouble, throws InvalidCastException.
		/// </summary>
		public int GetInt(string path)
		{
			return (int) Get(path);
		}

		public double GetDouble(string path)
		{
			return (double) Get(path);
		}

		public bool GetBool(string path)
		{
			return (bool) Get(path);
		}

		public string GetString(string path)
		{
			return (string) Get(path);
		}

		public DateTime GetDateTime(string path)
		{
			return (DateTime) Get(path);
		}

		public T GetCustomType<T>(string path)
		{
			return (T) Get(path);
		}

		private bool UserHandlerExists(ContextModel entry)
		{
			return userContexts.ContainsKey(entry.Path) || userProfileContext.ContainsKey(entry.Path);
		}

		private object Get(string path)
		{
			// A path with "$" anywhere in it is treated as a system path and never falls through
			// to user or profile handlers.
			if (path.Contains("$"))
			{
				if (systemContexts.ContainsKey(path))
				{
					return systemContexts[path].Invoke();
				}

				throw new ContextHandlerNotExisted(path);
			}

			// User handlers take priority. If one throws, the exception is swallowed and the
			// profile handler for the same path is used; with no profile handler, control falls
			// through to ContextHandlerNotExisted.
			if (userContexts.ContainsKey(path))
			{
				try
				{
					var value = userContexts[path].Invoke();
					return value;
				}
				catch (Exception)
				{
					if (userProfileContext.ContainsKey(path))
					{
						return userProfileContext[path].Invoke();
					}
				}
			}
			else if (userProfileContext.ContainsKey(path))
			{
				return userProfileContext[path].Invoke();
			}

			throw new ContextHandlerNotExisted(path);
		}

		/// <summary>
		/// Builds a new dictionary in the order system, user, profile, leaving the controller's own
		/// dictionaries unchanged.
		/// </summary>
		public Dictionary<string, Func<object>> AllContexts()
		{
			Dictionary<string, Func<object>> concat = new Dictionary<string, Func<object>>(systemContexts);
			concat.AddRange(userContexts);
			concat.AddRange(userProfileContext);
			return concat;
		}

		private void AddSystemContextHandler(string contextPath, Func<object> handler)
		{
			// The first registration for a path wins, and later duplicates are ignored.
			if (!systemContexts.ContainsKey(contextPath))
			{
				systemContexts.Add(contextPath, handler);
			}
		}

		/// <summary>
		/// Accepts only parameterless methods whose return type matches the entry's DataType and
		/// whose first TGContext attribute holds the entry's path. With no such attribute,
		/// FirstOrDefault yields false. For example, an int-returning method tagged
		/// TGContext("Level") matches an Int entry with path "Level".
		/// </summary>
		public static bool IsValidMethodForAttributeContext(MethodInfo method, ContextModel context)
		{
			if (method.GetParameters().Length > 0)
			{
				return false;
			}

			if (method.ReturnParameter == null)
			{
				return false;
			}

			if (!CompareNameAndType(method.ReturnParameter.ParameterType, context.DataType))
			{
				return false;
			}

			return method.GetCustomAttributes(true)
				.OfType<TGContext>()
				.Select(contextAttr => contextAttr.Path == context.Path)
				.FirstOrDefault();
		}

		/// <summary>
		/// Only int, double, string, bool and DateTime map to a value type; any other type returns
		/// false.
		/// </summary>
		private static bool CompareNameAndType(Type type, ContextValueType valueType)
		{
			if (typeof(int) == type)
			{
				return valueType == ContextValueType.Int;
			}

			if (typeof(double) == type)
			{
				return valueType == ContextValueType.Double;
			}

			if (typeof(string) == type)
			{
				return valueType == ContextValueType.String;
			}

			if (typeof(bool) == type)
			{
				return valueType == ContextValueType.Boolean;
			}

			if (typeof(DateTime) == type)
			{
				return valueType == ContextValueType.DateTime;
			}

			return false;
		}
	}
}
