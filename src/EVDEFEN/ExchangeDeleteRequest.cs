/*
 * Serializable request whose only own member, Keys, lists the exchange entries to delete; it stays
 * null until assigned.
 */
using System;
using System.Collections.Generic;
using ExchangeKey = SyleRex.TG.Core.Model.Responses.Vault.ExchangeKey;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Removes exchange entries (queued).
	/// </summary>
	[Serializable]
	public class ExchangeDeleteRequest : SerializableRequest {
		public List<ExchangeKey> Keys { get; set; }
	}
}
