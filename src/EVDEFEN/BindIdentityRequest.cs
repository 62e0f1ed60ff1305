using System;
using EVDEFEN.Model;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Binds a secondary id to the current identity; a dry run only asks whether it would bind.
	/// </summary>
	[Serializable]
	public class BindIdentityRequest : SerializableRequest {
		public SecondaryIdentifier SecondaryIdentifier { get; set; }
		public bool AllowAutoSwitch { get; set; }
		public bool DryRun { get; set; }

		public BindIdentityRequest(SecondaryIdentifier secondaryIdentifier, bool allowAutoSwitch) {
			SecondaryIdentifier = secondaryIdentifier;
			AllowAutoSwitch = allowAutoSwitch;
		}
	}
}
