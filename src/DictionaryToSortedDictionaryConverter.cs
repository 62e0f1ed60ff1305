/*
 * Json.NET converter that turns JSON for an int-keyed LevelCounts dictionary into a
 * SortedDictionary when reading, so entries come back in ascending level order. Writing passes the
 * value straight to the serializer without changing it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

// Converts Dictionary<int, LevelCounts> into SortedDictionary<int, LevelCounts>
public class DictionaryToSortedDictionaryConverter : JsonConverter {

	public DictionaryToSortedDictionaryConverter()
	{
	}

	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) 
	{
		JToken token = JToken.Load(reader);
		// If the requested type is already sorted, the JSON is read into it directly; otherwise it
		// is read as a plain Dictionary and re-sorted below.
		if (objectType == typeof(SortedDictionary<int, global::PlayerProfile.LevelCounts>))
		{
			return token.ToObject<SortedDictionary<int, global::PlayerProfile.LevelCounts>>();
		}

		Dictionary<int, global::PlayerProfile.LevelCounts> dictionary = token.ToObject<Dictionary<int, global::PlayerProfile.LevelCounts>>();
		// The SortedDictionary copy orders entries by int key, so keys read as 5, 1, 3 iterate as
		// 1, 3, 5.
		return new SortedDictionary<int, global::PlayerProfile.LevelCounts>(dictionary);
	}

	public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Dictionary<int, global::PlayerProfile.LevelCounts>) || objectType == typeof(SortedDictionary<int, global::PlayerProfile.LevelCounts>);
    }

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		serializer.Serialize(writer, value);
	}
}
