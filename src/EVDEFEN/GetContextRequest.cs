using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads one context of the current identity.
	/// </summary>
	[Serializable]
	public class GetContextRequest : SerializableRequest {
		public string ContextId { get; set; }
	}
}
