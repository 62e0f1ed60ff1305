/*
 * Serializable request whose only own member, Event, holds the analytics event given to the
 * constructor, which stores it as passed, null included.
 */
using System;
using VortexEvent = SyleRex.TG.Core.Model.Responses.Vortex.VortexEvent;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Sends one analytics event (queued).
	/// </summary>
	[Serializable]
	public class VortexEventRequest : SerializableRequest {
		public VortexEvent Event { get; set; }

		public VortexEventRequest(VortexEvent vortexEvent) {
			Event = vortexEvent;
		}
	}
}
