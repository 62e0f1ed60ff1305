using System;

namespace EVDEFEN.Model {
	/// <summary>
	/// A notification as the notification service returns it; nothing in the game reads its fields.
	/// </summary>
	[Serializable]
	public class RetrievedNotification {
	}
}
