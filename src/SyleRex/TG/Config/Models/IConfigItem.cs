/*
 * Contract for a config item with an id, a participation state, named files and an optional update
 * time, plus the participation and config data-type enums.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using DateTime = System.DateTime;

namespace SyleRex.TG.Config.Models
{
	public interface IConfigItem
	{
		int Id { get; }

		ParticipationEnum Participation { get; }

		Dictionary<string, string> Files { get; set; }

		bool CheckPastDue();

		void UpdateParticipation(List<IConfigItem> other);

		void LoadParticipation(ParticipateData data);

		ParticipateData GetParticipationData();

		DateTime? Updated { get; }

		bool OnRemovedFromServer();
	}

	public enum ParticipationEnum
	{
		PARTICIPATE = 0,
		NOT_DEFINED = 1,
		NOT_PARTICIPATE = 2,
		NOT_AVAILABLE = 3,
		PAST_DUE = 4,
		/// <summary>
		/// ENROLLING and PLAY share value 0 with PARTICIPATE, and DONT_PLAY shares 2 with
		/// NOT_PARTICIPATE, so they compare equal and ToString may print either name.
		/// </summary>
		ENROLLING = PARTICIPATE,
		PLAY = PARTICIPATE,
		DONT_PLAY = NOT_PARTICIPATE,
	}

	public enum TGConfigDataType
	{
		[JsonProperty(PropertyName = "number")]
		Number = 0,
		[JsonProperty(PropertyName = "text")]
		Text = 1,
		[JsonProperty(PropertyName = "boolean")]
		Boolean = 2,
		[JsonProperty(PropertyName = "binary")]
		Binary = 3,
		[JsonProperty(PropertyName = "array")]
		Array = 4,
		[JsonProperty(PropertyName = "context")]
		Context = 5,
	}
}
