using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads one vault meta entry.
	/// </summary>
	[Serializable]
	public class GetSingleMetaRequest : SerializableRequest {
		public string Id { get; set; }
	}
}
