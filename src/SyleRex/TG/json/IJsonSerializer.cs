/*
 * Contract for JSON serialization, with plain and Typing variants of Serialize and Deserialize.
 */
namespace SyleRex.TG.json
{
	public interface IJsonSerializer
	{
		string Serialize(object obj);

		T Deserialize<T>(string json);

		string TypingSerialize(object obj);

		T TypingDeserialize<T>(string json);
	}
}
