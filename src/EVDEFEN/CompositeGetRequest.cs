using System;
using System.Collections.Generic;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads the vault parts named in Types (data, metadata, payments).
	/// </summary>
	[Serializable]
	public class CompositeGetRequest : SerializableRequest {
		public List<string> Types { get; set; }

		public CompositeGetRequest(List<string> types) {
			Types = types;
		}
	}
}
