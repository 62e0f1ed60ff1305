using System;

namespace SyleRex.TG.Config.Models.GameEvents
{
	/// <summary>
	/// One entry of events/events.json.
	/// </summary>
	public class GameEventDescription : IConfigItemDesription
	{
		public int ID { get; set; }
		public DateTime UpdatedAt { get; set; }
		public DateTimeOffset EndDate;

		/// <summary>
		/// Compared as instants, as GameEvent.CheckPastDue does.
		/// </summary>
		public bool IsPastDue()
		{
			return DateTimeOffset.Now > EndDate;
		}
	}
}
