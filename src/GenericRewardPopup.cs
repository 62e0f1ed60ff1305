/*
 * Shows a reward page whose data travels through static fields: Show stores the rewards, moment,
 * options and callback before opening the page, and OnEnable reads them to fill it. Rewards are
 * granted when the page appears or on close, as the moment says.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The reward screen: shows the rewards and grants them when shown or when the player closes it,
/// as the reward moment says, then calls back.
/// </summary>
public class GenericRewardPopup : CPanel
{
	public const string PageName = "GenericRewardPopup";

	public GenericRewardUIBlock rewardBlock;
	public GameObject blackFade;
	public GameObject particles;

	/// <summary>
	/// Static, so a second Show before closing replaces the first call's data.
	/// </summary>
	static List<RewardData> _rewards;
	static RewardAssistant.RewardMoment _moment;
	static bool _showBlackFade, _showParticles;
	static Action _onClosed;

	public static void Show(List<RewardData> rewards, RewardAssistant.RewardMoment moment, bool isShowBlackFade, bool isShowParticles, Action onClosed)
	{
		_rewards = rewards;
		_moment = moment;
		_showBlackFade = isShowBlackFade;
		_showParticles = isShowParticles;
		_onClosed = onClosed;
		MonoService<UIAssistant>.Instance.ShowPage(PageName, false, true);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Enabled with no pending Show, or after closing, the page fills and grants nothing.
		if (_rewards == null)
			return;
		if (rewardBlock)
			rewardBlock.SetReward(_rewards);
		if (blackFade)
			blackFade.SetActive(_showBlackFade);
		if (particles)
			particles.SetActive(_showParticles);
		if (_moment == RewardAssistant.RewardMoment.RewardOnScreenShow)
			MonoService<RewardAssistant>.Instance.GrantReward(_rewards);
	}

	/// <summary>The close/claim button.</summary>
	public void OnCloseButtonClick()
	{
		// Taken and cleared before granting, so a second click grants nothing and never runs the
		// callback again.
		var rewards = _rewards;
		var onClosed = _onClosed;
		_rewards = null;
		_onClosed = null;
		if (rewards != null && _moment == RewardAssistant.RewardMoment.RewardOnButtonClick)
			MonoService<RewardAssistant>.Instance.GrantReward(rewards);
		ItemCounter.RefreshAll();
		MonoService<UIAssistant>.Instance.HidePage(PageName);
		if (onClosed != null)
			onClosed();
	}
}
