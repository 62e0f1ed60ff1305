using Newtonsoft.Json;

namespace SyleRex.TG.json
{
	/// <summary>
	/// Newtonsoft behind both clients' serializer interfaces (they declare the same members). The
	/// Typing pair writes $type where a value's type differs from the declared one, so queued
	/// requests and saved states read back as the classes they were.
	/// </summary>
	public class NewtonSoftJsonSerializer : IJsonSerializer, EVDEFEN.json.IJsonSerializer
	{
		static readonly JsonSerializerSettings typing = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

		public string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		public T Deserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}

		public string TypingSerialize(object obj)
		{
			return JsonConvert.SerializeObject(obj, typeof(object), typing);
		}

		public T TypingDeserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json, typing);
		}
	}
}
