using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The friends leaderboard of the level popup: a row per friend with a score on the selected level, best first; a friend
/// who asked for gold and may be sent gold today has Help on their row. helpingFriend is the friend whose request for
/// gold the "HelpAFriendPopup" shows; helping sends that friend gold with the popup's text as message.
/// </summary>
public class LeaderboardPopup : MonoBehaviour
{
	public static LeaderboardPopup m;

	public LeaderboardEntry helpingFriend;
	public Transform entries;
	public LeaderboardEntry entryPrefab;

	void Awake()
	{
		m = this;
	}

	void OnDestroy()
	{
		if (m == this)
			m = null;
	}

	void OnEnable()
	{
		foreach (Transform entry in entries)
			Destroy(entry.gameObject);
		Dictionary<string, int> scores;
		if (!MonoService<LeaderboardAssistant>.Instance.LevelScores.TryGetValue(MonoService<ProfileAssistant>.Instance.LocalProfile.SelectedLevel, out scores))
			return;
		var facebook = MonoService<FacebookAssistant>.Instance;
		List<Dictionary<string, object>> asks;
		facebook.PendingFacebookRequests.TryGetValue(GoldGiftAssistant.FbRequestKeyAskGold, out asks);
		foreach (var score in scores.Where(s => s.Value > 0 && facebook.FB_IngameFriends.ContainsKey(s.Key)).OrderByDescending(s => s.Value))
		{
			var entry = Instantiate(entryPrefab, entries);
			entry.FbId = score.Key;
			entry.Name.text = facebook.FB_IngameFriends[score.Key].name;
			entry.Score.text = score.Value.ToString();
			entry.HelpButton.SetActive(asks != null && asks.Any(r => r.ContainsKey("from") && ((Dictionary<string, object>)r["from"])["id"].ToString() == score.Key)
				&& GoldGiftAssistant.CanSendGoldToFriend(score.Key));
		}
	}

	/// <summary>A row's Help: the popup asking to send that friend the gold they asked for.</summary>
	public void ShowHelpAFriend(LeaderboardEntry friend)
	{
		helpingFriend = friend;
		MonoService<UIAssistant>.Instance.ShowPage("HelpAFriendPopup", false, true);
	}

	public void OnHelpFriendClicked(string message)
	{
		// Once sent, the rows are made again: the friend helped has no Help until gold may be sent again.
		MonoService<GoldGiftAssistant>.Instance.RequestGoldGift(new List<string> { helpingFriend.FbId }, message, () =>
		{
			MonoService<ProfileAssistant>.Instance.SaveProfile();
			OnEnable();
		}, GoldGiftAssistant.FbRequestKeySendGold);
		MonoService<UIAssistant>.Instance.HidePage("HelpAFriendPopup", false, false);
	}
}
