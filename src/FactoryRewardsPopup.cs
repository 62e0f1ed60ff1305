using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;

/// <summary>
/// The Happy Monster factory's rewards page: "FactoryRewardsPreviewPopup" shows them with the stars the factory needs
/// (context: the rewards, the stars), "FactoryRewardsPopup" when it falls (context: the rewards, the Action to call when
/// the page closes). Each reward type shows its elements and amount.
/// </summary>
public class FactoryRewardsPopup : CPanel, ICpanelParametric
{
	public List<FactoryRewardItem> RewardItems;
	public TextMeshProUGUI StarsThreshold;

	Action _onClosed;

	public void ShowScreen(params object[] input)
	{
		var rewards = (List<HappyMonsterFactoryReward>)input[0];
		foreach (var item in RewardItems)
		{
			var ofType = rewards.Where(r => r.Type == item.Type).ToList();
			item.UIElements.SetActive(ofType.Count > 0);
			item.AmountCounter.text = ofType.Sum(r => r.Amount).ToString();
		}
		_onClosed = input[1] as Action;
		if (StarsThreshold)
			StarsThreshold.text = input[1] is int ? input[1].ToString() : "";
	}

	/// <summary>Close: back to the page it showed over, then the context's Action runs.</summary>
	public void OnClose()
	{
		var onClosed = _onClosed;
		_onClosed = null;
		MonoService<UIAssistant>.Instance.HideCurrentPage();
		if (onClosed != null)
			onClosed();
	}
}
