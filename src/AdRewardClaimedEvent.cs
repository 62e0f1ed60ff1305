using System.Collections.Generic;

/// <summary>A rewarded ad was watched to the end: where, what kind, and the rewards.</summary>
public class AdRewardClaimedEvent : ObviLiaEventMonitor
{
	public enum AdSource { DailyDraw }
	public enum AdType { VideoAd }

	public AdRewardClaimedEvent() { EventName = "Ad Reward Claimed"; EventID = 14; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		Add("reward source", (int)(AdSource)pars[1]);
		Add("video type", (int)(AdType)pars[2]);
		foreach (var reward in (List<RewardData>)pars[0])
			Add("reward_" + reward.Type, reward.Amount);
	}
}
