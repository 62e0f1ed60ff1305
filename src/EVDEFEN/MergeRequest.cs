using System;
using Merge = SyleRex.TG.Core.Model.Responses.Vault.Merge;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Merges vault realms into one (queued).
	/// </summary>
	[Serializable]
	public class MergeRequest : SerializableRequest {
		public Merge Merge { get; set; }

		public MergeRequest(Merge merge) {
			Merge = merge;
		}
	}
}
