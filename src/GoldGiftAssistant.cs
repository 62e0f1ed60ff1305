using System;
using System.Collections.Generic;
using System.Linq;
using EVDEFEN;
using SharedCore;
using UnityEngine;

/// <summary>
/// Gold gifts between Facebook friends. Friends send "send_gold" app requests; each claimed one
/// fills the gold meter, and a full meter pays gold. Claims per day are capped, and a friend gets
/// gold from the player at most once a day; after sending, sending waits for the daily reset.
/// </summary>
public class GoldGiftAssistant : MonoService<GoldGiftAssistant>
{
	public const string FbRequestKeySendGold = "send_gold";
	public const string FbRequestKeyAskGold = "ask_gold";
	public const string SendAllClaimAllEvent = "GoldGiftAssistant.SendAllClaimAllEvent";

	public int MaxClaimsPerDay = 5;
	public int GiftsPerGold = 3;
	public int GoldPerFullMeter = 1;
	public string SendGoldTitle = "ObviLia";
	public string SendGoldMessage = "Here is some gold for you!";

	/// <summary>Recipients of the last request sent.</summary>
	[HideInInspector] public int numGoldSent;
	List<string> lastRecipients = new List<string>();

	[Serializable]
	public class GoldGiftState
	{
		public DateTime? ClaimLimitResetTime;
		public int ClaimedGold;
		public DateTime? SendLimitResetTime;
		public int GiftsOnMeter;
		public Dictionary<string, DateTime> GoldSentTo = new Dictionary<string, DateTime>();
	}

	static GoldGiftState State { get { return MonoService<ProfileAssistant>.Instance.LocalProfile.GoldGiftState; } }

	static DateTime Now { get { return IndependentClock.Instance.ReliableUtcNow(); } }

	/// <summary>The gold requests friends sent that are not claimed yet.</summary>
	public List<Dictionary<string, object>> CurrentGoldRequests
	{
		get
		{
			List<Dictionary<string, object>> requests = null;
			if (MonoService<FacebookAssistant>.HasInstance())
				MonoService<FacebookAssistant>.Instance.PendingFacebookRequests.TryGetValue(FbRequestKeySendGold, out requests);
			return requests ?? new List<Dictionary<string, object>>();
		}
	}

	void OnEnable()
	{
		Messenger.AddListener<bool>(SendAllClaimAllEvent, SendAllClaimAll);
	}

	void OnDisable()
	{
		Messenger.RemoveListener<bool>(SendAllClaimAllEvent, SendAllClaimAll);
	}

	public int GetClaimsRemainingToday()
	{
		var state = State;
		if (state.ClaimLimitResetTime == null || state.ClaimLimitResetTime <= Now)
		{
			state.ClaimLimitResetTime = null;
			state.ClaimedGold = 0;
		}
		GoldGiftMeter.giftsToNextLevel = GiftsPerGold - state.GiftsOnMeter;
		return Mathf.Max(0, MaxClaimsPerDay - state.ClaimedGold);
	}

	public static bool CanSendGoldToFriend(string fbId)
	{
		DateTime sent;
		return !State.GoldSentTo.TryGetValue(fbId, out sent) || (Now - sent).TotalDays >= 1;
	}

	public void OnGoldGiftClaimed(GoldClaimListElement element)
	{
		if (element.IsClaimed || GetClaimsRemainingToday() <= 0)
			return;
		var state = State;
		var profile = MonoService<ProfileAssistant>.Instance.LocalProfile;
		if (state.ClaimedGold++ == 0)
			state.ClaimLimitResetTime = Now.AddDays(1);
		if (++state.GiftsOnMeter >= GiftsPerGold)
		{
			state.GiftsOnMeter = 0;
			profile.HardCurrencyAmount += GoldPerFullMeter;
		}
		GoldGiftMeter.giftsToNextLevel = GiftsPerGold - state.GiftsOnMeter;
		if (GoldGiftMeter.Instance)
			GoldGiftMeter.Instance.Show((float)state.GiftsOnMeter / GiftsPerGold);

		MonoService<FacebookAssistant>.Instance.RemoveClaimRequest(element.RequestId, true);
		element.ConfirmClaimed();
		ItemCounter.RefreshAll();
		MonoService<ProfileAssistant>.Instance.SaveProfile();
	}

	/// <summary>Asks for or sends gold with an app request; numGoldSent then holds the recipients (those sent gold are
	/// recorded, for the callback to save) and callback runs.</summary>
	public void RequestGoldGift(List<string> fbIds, string message, Action callback, string requestKey)
	{
		numGoldSent = 0;
		StartCoroutine(MonoService<FacebookAssistant>.Instance.SendAppRequest(fbIds, message, SendGoldTitle, requestKey, (results, recipients) =>
		{
			lastRecipients = recipients.ToList();
			numGoldSent = lastRecipients.Count;
			if (requestKey == FbRequestKeySendGold)
				foreach (var id in lastRecipients)
					State.GoldSentTo[id] = Now;
			if (callback != null)
				callback();
		}));
	}

	/// <summary>The screen's button: claims every claimable gift, then sends gold to the selected friends (all when allFriends).</summary>
	void SendAllClaimAll(bool allFriends)
	{
		foreach (var claim in GoldGiftsScrollList.GoldClaimListElements.ToList())
		{
			if (claim && !claim.IsClaimed)
				OnGoldGiftClaimed(claim);
		}

		var rows = GoldGiftsScrollList.GoldSendListElements.Where(row => row && !row.IsSent && (allFriends || row.SelectedCheckmark.isOn)).ToList();
		if (rows.Count == 0)
			return;
		RequestGoldGift(rows.Select(row => row.FbId).ToList(), SendGoldMessage, () =>
		{
			if (numGoldSent == 0)
				return;
			var state = State;
			var now = Now;
			foreach (var row in rows.Where(r => lastRecipients.Contains(r.FbId)))
			{
				row.ConfirmSent();
			}
			state.SendLimitResetTime = now.AddDays(1);
			MonoService<ProfileAssistant>.Instance.SaveProfile();
			Messenger.Broadcast(SendGiftToast.SendGiftToastEvent, numGoldSent, numGoldSent == 1 ? rows.First(r => r.FbId == lastRecipients[0]).FriendName.text : string.Empty);
		}, FbRequestKeySendGold);
	}
}
