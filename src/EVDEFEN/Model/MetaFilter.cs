using System;

namespace EVDEFEN.Model {
	/// <summary>
	/// Selects vault meta entries by type and time span (Unix milliseconds); unset parts select all.
	/// </summary>
	[Serializable]
	public class MetaFilter {
		public string type;
		public long? from;
		public long? to;
	}
}
