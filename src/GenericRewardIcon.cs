using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one reward: the entry configured for its type, with its amount; the other entries are
/// hidden.
/// </summary>
public class GenericRewardIcon : MonoBehaviour
{
	public List<RewardUIComponent> Rewards = new List<RewardUIComponent>();

	public void SetReward(RewardData reward)
	{
		RewardUIComponent shown = Rewards.Find(r => r != null && r.Type == reward.Type);
		foreach (RewardUIComponent entry in Rewards)
		{
			if (entry != null && entry.UIElements != null)
				entry.UIElements.SetActive(entry == shown);
		}
		if (shown != null && shown.AmountCounter)
			shown.SetAmount(reward.Amount);
	}
}
