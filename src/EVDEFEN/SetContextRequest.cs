using System;
using System.Collections.Generic;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Writes one context of the current identity (queued).
	/// </summary>
	[Serializable]
	public class SetContextRequest : SerializableRequest {
		public string ContextId { get; set; }
		public Dictionary<string, object> Context { get; set; }

		public SetContextRequest(string contextId, Dictionary<string, object> context) {
			ContextId = contextId;
			Context = context;
		}
	}
}
