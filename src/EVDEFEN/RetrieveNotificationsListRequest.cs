using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads a page of the player's notifications.
	/// </summary>
	[Serializable]
	public class RetrieveNotificationsListRequest : SerializableRequest {
		public int limit;
		public int offset;
	}
}
