using System;
using Payment = SyleRex.TG.Core.Model.Responses.Vault.PaymentModel;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Asks the vault to verify a store receipt; it needs no token.
	/// </summary>
	[Serializable]
	public class VerifySinglePaymentRequest : SerializableRequest {
		public Payment Payment { get; set; }
		public string PaymentId { get; set; }
	}
}
