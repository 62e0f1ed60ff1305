using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads the vault data without type wrappers; it carries nothing itself.
	/// </summary>
	[Serializable]
	public class PlainGetRequest : SerializableRequest {
	}
}
