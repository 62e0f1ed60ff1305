using System;
using Newtonsoft.Json.Linq;

namespace EVDEFEN.Model {
	/// <summary>
	/// One context: what only the server writes (e.g. createdAt) and what the client may write.
	/// </summary>
	[Serializable]
	public class ContextData {
		public JObject roMeta;
		public JObject rwMeta;
	}
}
