using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads the exchange entries left for a player in a context.
	/// </summary>
	[Serializable]
	public class ExchangeGetRequest : SerializableRequest {
		public string TargetUser { get; set; }
		public string Context { get; set; }
		public string AppId { get; set; }
	}
}
