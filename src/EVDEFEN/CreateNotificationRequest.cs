using System;
using EVDEFEN.Model;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Creates a notification (queued).
	/// </summary>
	[Serializable]
	public class CreateNotificationRequest : SerializableRequest {
		public NotificationCreating Entity { get; set; }
	}
}
