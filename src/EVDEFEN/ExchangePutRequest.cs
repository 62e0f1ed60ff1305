using System;
using Newtonsoft.Json.Linq;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Leaves an exchange entry for a player (queued).
	/// </summary>
	[Serializable]
	public class ExchangePutRequest : SerializableRequest {
		public string TargetUser { get; set; }
		public string Context { get; set; }
		public string Identifier { get; set; }
		public string AppId { get; set; }
		public JObject Data { get; set; }
	}
}
