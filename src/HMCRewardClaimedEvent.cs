using System.Collections.Generic;

/// <summary>A happy monster factory was destroyed and paid out: its color and the rewards.</summary>
public class HMCRewardClaimedEvent : ObviLiaEventMonitor
{
	public HMCRewardClaimedEvent() { EventName = "HMC Reward Claimed"; EventID = 15; }

	protected override void Setup(params object[] pars)
	{
		base.Setup(pars);
		Add("factory_color", (int)pars[1]);
		Add("RegionNumber", ProfileAssistant.Instance.LocalProfile.SelectedRegion);
		foreach (var reward in (List<HappyMonsterFactoryReward>)pars[0])
			Add("reward_" + reward.Type, reward.Amount);
	}
}
