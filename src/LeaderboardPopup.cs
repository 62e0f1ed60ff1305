using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The friends leaderboard popup. helpingFriend is the friend whose request for gold the
/// "HelpAFriendPopup" shows; helping sends that friend gold with the popup's text as message.
/// </summary>
public class LeaderboardPopup : MonoBehaviour
{
	public static LeaderboardPopup m;

	public LeaderboardEntry helpingFriend;

	void Awake()
	{
		m = this;
	}

	void OnDestroy()
	{
		if (m == this)
			m = null;
	}

	public void OnHelpFriendClicked(string message)
	{
		MonoService<GoldGiftAssistant>.Instance.RequestGoldGift(new List<string> { helpingFriend.FbId }, message, null, GoldGiftAssistant.FbRequestKeySendGold);
		MonoService<UIAssistant>.Instance.HidePage("HelpAFriendPopup", false, false);
	}
}
