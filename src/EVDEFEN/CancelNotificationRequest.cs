using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Cancels a notification (queued).
	/// </summary>
	[Serializable]
	public class CancelNotificationRequest : SerializableRequest {
		public string notitifcationId;
	}
}
