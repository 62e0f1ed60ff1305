using System;
using System.Collections.Generic;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Asks which primary ids the given secondary ids are bound to.
	/// </summary>
	[Serializable]
	public class MappingRequest : SerializableRequest {
		public List<string> SecondaryIds { get; set; }

		public MappingRequest(List<string> secondaryIds) {
			SecondaryIds = secondaryIds;
		}
	}
}
