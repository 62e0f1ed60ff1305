using System;
using Newtonsoft.Json.Linq;

namespace EVDEFEN.Model {
	/// <summary>
	/// What the client tells the server about a secondary id (e.g. the provider's token).
	/// </summary>
	[Serializable]
	public class SecondaryIdData {
		public JObject meta;
	}
}
