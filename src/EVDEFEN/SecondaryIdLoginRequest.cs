using System;
using EVDEFEN.Model;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Logs in as the identity a secondary id is bound to; with Data the id's data is updated too.
	/// </summary>
	[Serializable]
	public class SecondaryIdLoginRequest : SerializableRequest {
		public string SecondaryId { get; set; }
		public SecondaryIdData Data { get; set; }

		public SecondaryIdLoginRequest(string secondaryId) {
			SecondaryId = secondaryId;
		}
	}
}
