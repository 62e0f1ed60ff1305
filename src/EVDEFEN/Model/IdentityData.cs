using System;
using System.Collections.Generic;

namespace EVDEFEN.Model {
	/// <summary>
	/// The contexts stored with an identity, by context id ("identity" holds the server's own).
	/// </summary>
	[Serializable]
	public class IdentityData {
		public Dictionary<string, ContextData> contexts = new Dictionary<string, ContextData>();
	}
}
