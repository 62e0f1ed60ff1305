/*
 * Enumerates the value kinds a context entry can hold.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace SyleRex.TG.Config.Context
{
	public enum ContextValueType
	{
		[JsonProperty("int")]
		Int = 0,
		[JsonProperty("double")]
		Double = 1,
		[JsonProperty("string")]
		String = 2,
		[JsonProperty("boolean")]
		Boolean = 3,
		[JsonProperty("dateTime")]
		DateTime = 4,
		/// <summary>
		/// Unknown is the only member without a JsonProperty name, and Int, not Unknown, is the
		/// default value of this enum.
		/// </summary>
		Unknown = 5,
	}
}
