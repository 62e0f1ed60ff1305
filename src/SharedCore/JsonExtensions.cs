using Newtonsoft.Json;

namespace SharedCore
{
	/// <summary>
	/// JSON text of an object and back (Json.NET, default settings).
	/// </summary>
	public static class JsonExtensions
	{
		public static string ToJson(this object value)
		{
			return JsonConvert.SerializeObject(value);
		}

		public static T FromJson<T>(this string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}
	}
}
