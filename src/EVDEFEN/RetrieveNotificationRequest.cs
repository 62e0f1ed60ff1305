using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// Reads one notification.
	/// </summary>
	[Serializable]
	public class RetrieveNotificationRequest : SerializableRequest {
		public string notitifcationId;
	}
}
