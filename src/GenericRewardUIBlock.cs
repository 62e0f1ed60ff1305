/*
 * Shows one UI component for each reward type in a reward list and sets its amount text. SetReward
 * stores the list and refreshes right away, and enabling the object refreshes it again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class GenericRewardUIBlock : MonoBehaviour

{
    protected List<RewardData> CurrentRewards;
    public List<RewardUIComponent> Rewards = new List<RewardUIComponent>();
    public virtual void SetReward(List<RewardData> Rewards)
    {
        CurrentRewards = Rewards;
        OnEnable();
    }

    protected virtual void OnEnable()
    {
        UpdateIconsForReward();
    }

    /// <summary>
    /// Hides every component first. Then, for each reward, it shows the first component of the same
    /// type. Rewards with no matching component are skipped, and when two rewards share a type, the
    /// later amount is the one that stays.
    /// </summary>
    protected virtual void UpdateIconsForReward()
    {
        foreach (RewardUIComponent c in Rewards)
        {
            if (c != null && c.UIElements != null)
            {
                c.UIElements.SetActive(false);
            }
        }

        if (CurrentRewards != null)
        {
            foreach (RewardData reward in CurrentRewards)
            {
                RewardUIComponent rewardComponent = Rewards.Find(r => r.Type == reward.Type);
                if(rewardComponent == null)
                    continue;
                
                rewardComponent.UIElements.SetActive(true);
                if (rewardComponent.AmountCounter)
                {
                    rewardComponent.SetAmount(reward.Amount);
                }
            }
        }
    }
}
