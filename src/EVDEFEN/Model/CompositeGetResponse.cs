using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace EVDEFEN.Model {
	/// <summary>
	/// One realm of the vault as read ("default/&lt;primary id&gt;"): its data by key and its version.
	/// </summary>
	[Serializable]
	public class CompositeGetResponse : WithVaultVersion {
		public Dictionary<string, JToken> data;
		public string version;

		public string GetVersion() {
			return version;
		}
	}
}
