/*
 * Contract for a config item summary with id, update time and past-due check.
 */
using System;

namespace SyleRex.TG.Config.Models
{
	public interface IConfigItemDesription
	{
		int ID { get; }

		DateTime UpdatedAt { get; }

		bool IsPastDue();
	}
}
