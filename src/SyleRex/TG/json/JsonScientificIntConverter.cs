using System;
using System.Globalization;
using Newtonsoft.Json;

namespace SyleRex.TG.json
{
	/// <summary>
	/// Reads an int that may be written as a float or in exponent form, e.g. 3.6e3 gives 3600.
	/// </summary>
	public class JsonScientificIntConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(int);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			return (int)Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue((int)value);
		}
	}
}
