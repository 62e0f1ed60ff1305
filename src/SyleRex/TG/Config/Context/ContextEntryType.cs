/*
 * Context entry kinds (type, attribute or method), each tagged with a lowercase JSON name.
 */
using Newtonsoft.Json;

namespace SyleRex.TG.Config.Context {
	public enum ContextEntryType {
		[JsonProperty( "type" )]
		Type,
		[JsonProperty( "attribute" )]
		Attribute,
		[JsonProperty( "method" )]
		Method
	}
}
