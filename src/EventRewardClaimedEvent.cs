using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>A reward of a limited-time event was claimed: the event, its kind, the reward variant and what was given.</summary>
public class EventRewardClaimedEvent : ObviLiaEventMonitor
{
	public EventRewardClaimedEvent() { EventName = "Event Reward Claimed"; EventID = 6; }

	[Serializable]
	public class EventRewardAnalyticsData
	{
		public enum EventRewardVariant
		{
			EarlierRegularChest,
			FinalPerfectChest,
			HappyHour,
			FactoryChallenge,
			ChallengeFirstInterval,
			ChallengeSecondInterval,
			ChallengeFinalInterval
		}

		public int EventId;
		public List<RewardData> RewardData;
		public LimitedTimeEventAssistant.EventType EventTypeRewarded;
		public EventRewardVariant RewardVariant;

		/// <summary>A challenge's rewards come at the end of its intervals 0, 1 and 2.</summary>
		public static EventRewardVariant GetChallengeRewardVariantFromRewardId(int rewardId)
		{
			return rewardId <= 0 ? EventRewardVariant.ChallengeFirstInterval
				: rewardId == 1 ? EventRewardVariant.ChallengeSecondInterval
				: EventRewardVariant.ChallengeFinalInterval;
		}
	}

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		var data = (EventRewardAnalyticsData)pars[0];
		Add("event_id", data.EventId);
		Add("event_type", (int)data.EventTypeRewarded);
		Add("RewardVariant", (int)data.RewardVariant);
		if (data.RewardData != null)
			foreach (var reward in data.RewardData)
				Add("reward_" + reward.Type, reward.Amount);
	}
}
