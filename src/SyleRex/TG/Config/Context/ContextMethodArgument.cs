/*
 * One method argument described by its name and value type, with JSON field names.
 */
using Newtonsoft.Json;

namespace SyleRex.TG.Config.Context {
	public struct ContextMethodArgument {
		[JsonProperty( "argumentName" )]
		public string ArgumentName;
		[JsonProperty( "argumentType" )]
		public ContextValueType ArgumentType;
	}
}
