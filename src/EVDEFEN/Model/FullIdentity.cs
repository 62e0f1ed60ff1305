using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EVDEFEN.Model {
	/// <summary>
	/// An identity with its signature keys (by identity id) and the secondary ids bound to it.
	/// </summary>
	[Serializable]
	public class FullIdentity {
		public Identity identity;
		public Dictionary<string, string> keys;
		public Dictionary<string, JToken> secondaryBindings;
	}
}
