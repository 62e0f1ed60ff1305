using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads the current identity with its keys; it carries nothing itself.
	/// </summary>
	[Serializable]
	public class RetrieveIdentityRequest : SerializableRequest {
	}
}
