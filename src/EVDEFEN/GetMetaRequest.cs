using System;
using EVDEFEN.Model;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads the vault meta entries the filter selects.
	/// </summary>
	[Serializable]
	public class GetMetaRequest : SerializableRequest {
		public MetaFilter filter;
	}
}
