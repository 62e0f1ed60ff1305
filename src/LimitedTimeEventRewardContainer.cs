/*
 * Fills reward icons by position rather than by type: icon i shows reward i, and every icon beyond
 * the reward count stays hidden. With 3 rewards and 2 icons, only the first two rewards appear.
 */
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class LimitedTimeEventRewardContainer : GenericRewardUIBlock
{
    public List<GenericRewardIcon> RewardIcons = new List<GenericRewardIcon>();
    protected override void UpdateIconsForReward()
    {
        for (int i = 0; i < RewardIcons.Count; i++)
        {
            RewardIcons[i].gameObject.SetActive(false);
        }

        if (CurrentRewards != null)
        {
            for (int i = 0; i < CurrentRewards.Count && i < RewardIcons.Count; i++)
            {
                RewardIcons[i].SetReward(CurrentRewards[i]);
                RewardIcons[i].gameObject.SetActive(true);
            }
        }
    }
}
