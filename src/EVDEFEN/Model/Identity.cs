/*
 * Serializable pair of an id string and its IdentityData.
 */
using System;

namespace EVDEFEN.Model {
	[Serializable]
	public class Identity {
		public string id;
		public IdentityData data;
	}
}
