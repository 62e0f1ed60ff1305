using System;
using CompositeUpdate = SyleRex.TG.Core.Model.Responses.Vault.CompositeUpdate;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Writes vault parts in one transaction (queued); a caller may choose the request id.
	/// </summary>
	[Serializable]
	public class CompositeUpdateRequest : SerializableRequest {
		public CompositeUpdate Update { get; set; }

		public CompositeUpdateRequest(CompositeUpdate update, string requestId = null) {
			Update = update;
			if (requestId != null) {
				RequestId = requestId;
			}
		}
	}
}
