using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Logs in with the stored primary id, signed with the stored key; it carries nothing itself.
	/// </summary>
	[Serializable]
	public class PrimaryIdLoginRequest : SerializableRequest {
	}
}
