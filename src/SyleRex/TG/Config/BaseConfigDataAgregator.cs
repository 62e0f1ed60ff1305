/*
 * Reads typed values from a ConfigurationDataManager: every getter goes through the private Get,
 * which fetches the entry for a path and throws unless its stored type matches, then converts the
 * value. Each TryGet runs the same getter inside Try, which turns any exception into false plus
 * the default. Binary entries resolve in steps: the info record gives a location, the manager maps
 * it to a file, and the file's bytes become text or JSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Mediator.Config;

namespace SyleRex.TG.Config
{
	/// <summary>
	/// Typed reads of a ConfigurationDataManager. A Get throws when the path holds no value of the
	/// asked type; a TryGet gives defval and false instead.
	/// </summary>
	public class BaseConfigDataAgregator
	{
		public ConfigurationDataManager ConfigurationDataManager { get; protected set; }

		public BaseConfigDataAgregator(ConfigurationDataManager configurationDataManager)
		{
			ConfigurationDataManager = configurationDataManager;
		}

		public ConfigurationData Get(string path)
		{
			return ConfigurationDataManager.GetValue(path);
		}

		private object Get(string path, TGConfigDataType type)
		{
			ConfigurationData data = Get(path);
			// A missing entry and an entry of another type fail the same way, so a number is never
			// read as text.
			if (data == null || data.Type != type)
			{
				throw new KeyNotFoundException("Config has no " + type + " value at \"" + path + "\"");
			}
			return data.Value;
		}

		/// <summary>
		/// Catches every exception the getter throws, including format and I/O errors, not only a
		/// missing key.
		/// </summary>
		private static bool Try<T>(Func<T> get, out T result, T defval)
		{
			try
			{
				result = get();
				return true;
			}
			catch (Exception)
			{
				result = defval;
				return false;
			}
		}

		public double GetDouble(string path)
		{
			return Convert.ToDouble(Get(path, TGConfigDataType.Number), CultureInfo.InvariantCulture);
		}

		public bool TryGetDouble(string path, out double result, double defval = 0)
		{
			return Try(() => GetDouble(path), out result, defval);
		}

		public float GetFloat(string path)
		{
			return (float)GetDouble(path);
		}

		public bool TryGetFloat(string path, out float result, float defval = 0f)
		{
			return Try(() => GetFloat(path), out result, defval);
		}

		public int GetInt(string path)
		{
			// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
			return (int)GetDouble(path);
		}

		public bool TryGetInt(string path, out int result, int defval = 0)
		{
			return Try(() => GetInt(path), out result, defval);
		}

		public bool GetBool(string path)
		{
			return Convert.ToBoolean(Get(path, TGConfigDataType.Boolean), CultureInfo.InvariantCulture);
		}

		public bool TryGetBool(string path, out bool result, bool defval = false)
		{
			return Try(() => GetBool(path), out result, defval);
		}

		public string GetString(string path)
		{
			return Convert.ToString(Get(path, TGConfigDataType.Text), CultureInfo.InvariantCulture);
		}

		public bool TryGetString(string path, out string result, string defval = "")
		{
			return Try(() => GetString(path), out result, defval);
		}

		/// <summary>
		/// A binary value is held as TGBinaryInfo or as its JSON (from a mutation or a treatment).
		/// </summary>
		public TGBinaryInfo GetBinaryInfo(string path)
		{
			object value = Get(path, TGConfigDataType.Binary);
			// When the stored object is not already a TGBinaryInfo, it is round-tripped through a
			// JToken into one, so any object with matching fields converts too.
			return value as TGBinaryInfo ?? JToken.FromObject(value).ToObject<TGBinaryInfo>();
		}

		public bool TryGetBinaryInfo(string path, out TGBinaryInfo result)
		{
			// Fails to null, as this overload takes no default.
			return Try(() => GetBinaryInfo(path), out result, null);
		}

		/// <summary>
		/// Reads the file the binary's location maps to among the added files.
		/// </summary>
		public byte[] GetBinary(string path)
		{
			string location = GetBinaryInfo(path).Location;
			// A location with no mapped file throws FileNotFoundException, which the Try variants
			// report as false.
			string file = ConfigurationDataManager.GetFilePath(location);
			if (file == null)
			{
				throw new FileNotFoundException("Config has no file for \"" + location + "\"");
			}
			return File.ReadAllBytes(file);
		}

		public bool TryGetBinary(string path, out byte[] result, byte[] defval = null)
		{
			return Try(() => GetBinary(path), out result, defval);
		}

		public string GetBinaryAsString(string path)
		{
			return Encoding.UTF8.GetString(GetBinary(path));
		}

		public bool TryGetBinaryAsString(string path, out string result, string defval = "")
		{
			return Try(() => GetBinaryAsString(path), out result, defval);
		}

		public T GetJsonBinary<T>(string path)
		{
			// Json.NET gives default(T) for the text "null" rather than an error.
			return JsonConvert.DeserializeObject<T>(GetBinaryAsString(path));
		}

		public bool TryGetJsonBinary<T>(string path, out T result, T defval = default(T))
		{
			return Try(() => GetJsonBinary<T>(path), out result, defval);
		}

		public TGArray GetArray(string path)
		{
			// Called only to check that the path holds an array; the TGArray is built from the
			// manager and the path, not from the fetched value.
			Get(path, TGConfigDataType.Array);
			return new TGArray(ConfigurationDataManager, path);
		}

		public bool TryGetArray(string path, out TGArray result, TGArray defval = null)
		{
			return Try(() => GetArray(path), out result, defval);
		}
	}
}
