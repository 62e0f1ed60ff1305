using System;
using Newtonsoft.Json.Linq;

namespace EVDEFEN.Model {
	/// <summary>
	/// A notification to create; the entity is what goes to the notification service.
	/// </summary>
	[Serializable]
	public class NotificationCreating {
		public JObject entity;
	}
}
