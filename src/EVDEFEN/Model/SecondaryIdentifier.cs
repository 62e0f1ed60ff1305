using System;
using SyleRex.TG.Tools;

namespace EVDEFEN.Model {
	/// <summary>
	/// An id from another id provider, written "&lt;type&gt;:&lt;id&gt;" (e.g. "facebook:123"), with its data.
	/// </summary>
	[Serializable]
	public class SecondaryIdentifier {
		public string id;
		public SecondaryIdData data;

		/// <summary>
		/// The type's prefix is its Description; TEST, which has none, uses its lower-case name.
		/// </summary>
		public static string CreateSecondaryId(SecondaryIdType type, string id) {
			return type.ToDescription() + ":" + id;
		}
	}
}
