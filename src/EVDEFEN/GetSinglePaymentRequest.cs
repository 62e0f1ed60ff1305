using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads one payment kept in the vault.
	/// </summary>
	[Serializable]
	public class GetSinglePaymentRequest : SerializableRequest {
		public string PaymentId { get; set; }
	}
}
