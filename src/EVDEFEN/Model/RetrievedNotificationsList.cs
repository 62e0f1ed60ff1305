using System;

namespace EVDEFEN.Model {
	/// <summary>
	/// A page of the player's notifications; nothing in the game reads its fields.
	/// </summary>
	[Serializable]
	public class RetrievedNotificationsList {
	}
}
