using System;

namespace EVDEFEN.Model {
	/// <summary>
	/// The payload of a service token: the identity it was issued to.
	/// </summary>
	[Serializable]
	public class TokenIdentity {
		public Identity identity;
	}
}
