using System;
using AllPrimaryIds = SyleRex.TG.Core.Model.Responses.Vortex.AllPrimaryIds;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads the public vault data of other players.
	/// </summary>
	[Serializable]
	public class PublicGetRequest : SerializableRequest {
		public AllPrimaryIds Identifier { get; set; }

		public PublicGetRequest(AllPrimaryIds identifier) {
			Identifier = identifier;
		}
	}
}
