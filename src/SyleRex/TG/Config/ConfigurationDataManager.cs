/*
 * Holds one source's value list and file list; GetValue and the file calls just pass through to
 * them. GetDataListFromJToken flattens a JSON token into path values, each tagged with itemId so
 * that ValueDataManager.Remove can later drop one item's values together. A null token gives an
 * empty list.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Mediator.Config;

namespace SyleRex.TG.Config
{
	/// <summary>
	/// The values and files of one config source (the app config, or a game event's body).
	/// </summary>
	public class ConfigurationDataManager
	{
		protected readonly ValueDataManager values;
		protected readonly FileDataManager files;

		public ConfigurationDataManager(ValueDataManager values, FileDataManager files)
		{
			this.values = values;
			this.files = files;
		}

		public virtual ConfigurationData GetValue(string path)
		{
			return values.Get(path);
		}

		public void AddFile(string location, string path)
		{
			files.AddFile(location, path);
		}

		public void RemoveFile(string location)
		{
			files.RemoveFile(location);
		}

		public string GetFilePath(string location)
		{
			return files.GetFile(location);
		}

		/// <summary>
		/// Flattens JSON into path values: "a.b" for object members, "a[0]" for array items (the
		/// array itself is an Array value at "a"). Numbers become doubles.
		/// </summary>
		public static List<ConfigurationValueData> GetDataListFromJToken(JToken token, int itemId)
		{
			var list = new List<ConfigurationValueData>();
			if (token != null)
			{
				AddToken(list, token, string.Empty, itemId);
			}
			return list;
		}

		private static void AddToken(List<ConfigurationValueData> list, JToken token, string path, int itemId)
		{
			TGConfigDataType type;
			object value;
			switch (token.Type)
			{
				case JTokenType.Object:
					foreach (JProperty property in ((JObject)token).Properties())
					{
						// The root path is empty, so top-level members get bare names:
						// {"a":{"b":1}} yields "a.b".
						AddToken(list, property.Value, path.Length == 0 ? property.Name : path + "." + property.Name, itemId);
					}
					return;
				case JTokenType.Array:
					// The array's own entry holds the JArray token itself, and its items follow as
					// separate entries: {"a":[true]} gives Array at "a", then Boolean at "a[0]".
					list.Add(new ConfigurationValueData(path, new ConfigurationData { Type = TGConfigDataType.Array, Value = token }, itemId));
					for (int i = 0; i < ((JArray)token).Count; i++)
					{
						AddToken(list, token[i], path + "[" + i + "]", itemId);
					}
					return;
				case JTokenType.Integer:
				case JTokenType.Float:
					type = TGConfigDataType.Number;
					// Integers are cast to double too, so 3 is stored as 3.0 with type Number.
					value = (double)token;
					break;
				case JTokenType.Boolean:
					type = TGConfigDataType.Boolean;
					value = (bool)token;
					break;
				case JTokenType.Null:
					// A JSON null adds no entry at all, so its path stays unset.
					return;
				default:
					// Strings and every other token type not handled above are stored as Text
					// through a string cast.
					type = TGConfigDataType.Text;
					value = (string)token;
					break;
			}
			list.Add(new ConfigurationValueData(path, new ConfigurationData { Type = type, Value = value }, itemId));
		}
	}
}
