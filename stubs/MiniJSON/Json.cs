// Stand-in for MiniJSON: reads and writes JSON through Newtonsoft.Json, giving objects as Dictionary<string, object>,
// arrays as List<object>, whole numbers as long and other numbers as double; text that is no JSON reads as null.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
					return Plain(JToken.ReadFrom(reader));
			}
			catch (JsonException) { return null; }
		}

		public static string Serialize(object obj) => JsonConvert.SerializeObject(obj);

		static object Plain(JToken token)
		{
			switch (token)
			{
				case JObject o:
					var dict = new Dictionary<string, object>();
					foreach (var p in o.Properties()) dict[p.Name] = Plain(p.Value);
					return dict;
				case JArray a:
					var list = new List<object>();
					foreach (var item in a) list.Add(Plain(item));
					return list;
				case JValue v when v.Type == JTokenType.Integer:
					return v.Value is long l ? (object)l : Convert.ToDouble(v.Value);
				case JValue v:
					return v.Value;
				default:
					return null;
			}
		}
	}
}
