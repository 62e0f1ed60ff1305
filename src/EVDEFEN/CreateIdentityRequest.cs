using System;
using EVDEFEN.Model;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Creates an identity for the secondary id the logon strategy made.
	/// </summary>
	[Serializable]
	public class CreateIdentityRequest : SerializableRequest {
		public SecondaryIdentifier SecondaryIdentifier { get; set; }

		public CreateIdentityRequest(SecondaryIdentifier secondaryIdentifier) {
			SecondaryIdentifier = secondaryIdentifier;
		}
	}
}
