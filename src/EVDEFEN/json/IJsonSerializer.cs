/*
 * JSON conversion contract with plain and separate Typing-prefixed serialize and deserialize
 * pairs.
 */
namespace EVDEFEN.json {
	public interface IJsonSerializer {
		string Serialize ( object obj );

		T Deserialize<T> ( string json );

		string TypingSerialize ( object obj );

		T TypingDeserialize<T> ( string json );
	}
}
