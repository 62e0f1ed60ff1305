/*
 * Builds the gold gift claim and send lists under Content, as rows kept in two static lists. Init
 * fills both lists, then toggles the "all gifts sent" message. Messenger events drive the
 * rebuilds: friends becoming ready and the reset timer force a full rebuild, UpdateSendList forces
 * a send-list rebuild, OnContentUpdate refreshes the message, and logout recycles every row. The
 * rows remove themselves from these lists when they finish.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using SharedCore;
using EVDEFEN;
using UnityEngine;

using System.Linq;

public class GoldGiftsScrollList : MonoBehaviour
{
	public GameObject Content;
	public GameObject Claim0Prefab;
	public GameObject Claim1Prefab;
	public GameObject Send0Prefab;
	public GameObject Send1Prefab;
	public GameObject AllGiftSentMessage;

	public int MAX_SEND = 50;

	public bool IsFacebookReinitRequest = true;

	/// <summary>
	/// The lists are static, so they outlive this component; row classes also remove their own
	/// entries.
	/// </summary>
	public static List<GoldClaimListElement> GoldClaimListElements = new List<GoldClaimListElement>();
	public static List<GoldSendListElement> GoldSendListElements = new List<GoldSendListElement>();

	public static string UpdateSendList = "GoldGiftsScrollList.UpdateSendList";
	public static string OnContentUpdate = "GoldGiftsScrollList.OnContentUpdate";

	protected void OnEnable()
	{
		Init();
		Messenger.AddListener("OnFacebookFriendsReady", this.OnFacebookLoginSuccess);
		Messenger.AddListener(UpdateSendList, this.OnUpdateSendList);
		Messenger.AddListener(OnContentUpdate, this.ShowAllGiftSent);
		Messenger.AddListener(GoldResetTimer.OnTimerReset, this.OnFacebookLoginSuccess);
		Messenger.AddListener("FacebookAssistant.OnFbLogout", this.OnFacebookLogout);
	}

	protected void OnDisable()
	{
		Messenger.RemoveListener("OnFacebookFriendsReady", this.OnFacebookLoginSuccess);
		Messenger.RemoveListener(UpdateSendList, this.OnUpdateSendList);
		Messenger.RemoveListener(OnContentUpdate, this.ShowAllGiftSent);
		Messenger.RemoveListener(GoldResetTimer.OnTimerReset, this.OnFacebookLoginSuccess);
		Messenger.RemoveListener("FacebookAssistant.OnFbLogout", this.OnFacebookLogout);
	}

	public void Init(bool forceUpdate = false)
	{
		PopulateClaimList(forceUpdate);
		PopulateSendList(forceUpdate);
		ShowAllGiftSent();
	}

	void OnUpdateSendList()
	{
		PopulateSendList(true);
	}

	public void OnFacebookLoginSuccess()
	{
		Init(true);
	}

	public void OnFacebookLogout()
	{
		foreach (var claimElement in GoldClaimListElements)
		{
			if (claimElement != null)
				claimElement.gameObject.Recycle();
		}

		GoldClaimListElements.Clear();

		foreach (var sendElement in GoldSendListElements)
		{
			if (sendElement != null)
				sendElement.gameObject.Recycle();
		}

		GoldSendListElements.Clear();
	}

	public void PopulateClaimList(bool forceUpdate)
	{
		// Without forceUpdate, existing claim rows are kept as they are.
		if (GoldClaimListElements.Count > 0 && !forceUpdate)
		{
			return;
		}

		foreach (var claimElement in GoldClaimListElements)
		{
			if (claimElement != null)
				claimElement.gameObject.Recycle();
		}

		GoldClaimListElements.Clear();

		// With no requests, the method returns without broadcasting OnContentUpdate.
		if (MonoService<GoldGiftAssistant>.Instance.CurrentGoldRequests.Count < 1)
		{
			return;
		}

		// Only the first claimsRemainingToday requests get rows. With 5 requests and 3 claims
		// remaining, indices 3 and 4 are skipped.
		var claimsRemainingToday = MonoService<GoldGiftAssistant>.Instance.GetClaimsRemainingToday();

		List<string> requestIdsToRemove = new List<string>();
		for (int i = 0; i < MonoService<GoldGiftAssistant>.Instance.CurrentGoldRequests.Count; i++)
		{
			Dictionary<string, object> goldRequest = MonoService<GoldGiftAssistant>.Instance.CurrentGoldRequests[i];
			string request_id = goldRequest["id"].ToString();
			if (i < claimsRemainingToday)
			{
				// A request with no sender is queued for removal and gets no row.
				if (!goldRequest.ContainsKey("from"))
				{
					requestIdsToRemove.Add(request_id);
				}
				else
				{
					// Odd indices use Claim0Prefab and even ones Claim1Prefab, so rows alternate:
					// index 0 gets Claim1, index 1 gets Claim0.
					GameObject prefab = (i % 2 != 0) ? Claim0Prefab : Claim1Prefab;
					var go = Instantiate(prefab) as GameObject;
					go.transform.SetParent(Content.transform);
					go.transform.localScale = Vector3.one;
					// Each new row goes first, so later requests appear above earlier ones.
					go.transform.SetAsFirstSibling();

					GoldClaimListElement element = go.GetComponent<GoldClaimListElement>();
					element.RequestId = request_id;

					Dictionary<string, object> fromFbProfile = goldRequest["from"] as Dictionary<string, object>;
					string fb_id = fromFbProfile["id"].ToString();
					element.FbId = fb_id;

					element.FriendName.text = fromFbProfile["name"].ToString();
					MonoService<FacebookAssistant>.Instance.SetProfilePicture(fb_id, element.ProfileImage);

					GoldClaimListElements.Add(element);
				}
			}
		}

		if (requestIdsToRemove.Count > 0) //request wiped, probably from another version
		{
			foreach (string request_id in requestIdsToRemove)
			{
				MonoService<FacebookAssistant>.Instance.RemoveClaimRequest(request_id, true);
			}
		}

		Messenger.Broadcast(OnContentUpdate);
	}


	public void PopulateSendList(bool forceUpdate)
	{
		// When logged out, no rows are built, but the message and the broadcast still run.
		if (FB.IsLoggedIn)
		{
			DateTime? resetTime = MonoService<ProfileAssistant>.Instance.LocalProfile.GoldGiftState.SendLimitResetTime;
			if (resetTime != null)
			{
				var delta = resetTime.Value - IndependentClock.Instance.ReliableUtcNow();
				// Any time left before the reset counts: 2 hours gives about 0.083 days, which
				// blocks sending.
				if (delta.TotalDays > 0) //user is limited for today
				{
					ShowAllGiftSent();
					Messenger.Broadcast(OnContentUpdate);
					return;
				}
			}

			var anyItems = GoldSendListElements.Count > 0;
			// A forced update does not clear existing rows; duplicates are skipped per friend in
			// AddFriendItem.
			if (!anyItems || forceUpdate)
			{
				// Counting starts from the existing rows, so new rows continue the prefab
				// alternation and MAX_SEND covers every row.
				int count = GoldSendListElements.Count;

				// In-game friends are added first and fill the slots before invitable friends,
				// since count carries over through ref.
				AddFriendItem(MonoService<FacebookAssistant>.Instance.FB_IngameFriends, ref count, isIngameFriend: true);
				AddFriendItem(MonoService<FacebookAssistant>.Instance.FB_InvitableFriends, ref count, isIngameFriend: false);
			}
		}

		ShowAllGiftSent();
		Messenger.Broadcast(OnContentUpdate);
	}

	void ShowAllGiftSent()
	{
		var anyItems = GoldSendListElements.Any();
    // The message appears only for a logged-in user with no send rows.
    AllGiftSentMessage.SetActive(!anyItems && FB.IsLoggedIn);
	}

	public void AddFriendItem(Dictionary<string, FacebookAssistant.FacebookFriendData> friends, ref int count, bool isIngameFriend)
	{
		foreach (var friend in friends)
		{
			// Friends that GoldGiftAssistant does not allow are skipped.
			if (!GoldGiftAssistant.CanSendGoldToFriend(friend.Key))
			{
				continue;
			}

			// Find returns a row or null, and the Unity bool test treats null or destroyed rows as
			// absent.
			if (GoldSendListElements.Find(item => item.FbId == friend.Key))
			{
				continue;
			}

			// With MAX_SEND at 50 and 48 rows already present, two more rows are added and the
			// loop then breaks.
			if (count < MAX_SEND)
			{
				GameObject prefab = (count % 2 != 0) ? Send0Prefab : Send1Prefab;
				var go = Instantiate(prefab) as GameObject;
				go.transform.SetParent(Content.transform);
				go.transform.localScale = Vector3.one;
				go.transform.SetAsLastSibling();
				GoldSendListElement element = go.GetComponent<GoldSendListElement>();
				element.FriendName.text = friend.Value.name;
				element.FbId = friend.Key;
				element.IsGameFriend = isIngameFriend;
				MonoService<FacebookAssistant>.Instance.SetProfilePicture(friend.Key, element.ProfileImage);

				GoldSendListElements.Add(element);

				count++;
			}
			else
			{
				break;
			}
		}
	}
}
