using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads the payments kept in the vault; it carries nothing itself.
	/// </summary>
	[Serializable]
	public class GetPaymentsRequest : SerializableRequest {
	}
}
