/*
 * One row in the gold gift send list, with a toggle and a ribbon that marks game friends or
 * regular friends. ConfirmSent marks the row as sent and counts it in a static counter. It then
 * plays the hide animation if the row is active, or removes the row at once. RemoveItem runs at
 * the end of that animation or on disable: it removes the row from the shared list, broadcasts
 * OnContentUpdate once the counter reaches zero, and destroys the object.
 */
using SharedCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GoldSendListElement : MonoBehaviour
{
	public TextMeshProUGUI FriendName;
	public Image ProfileImage;
	public Animation Animations;
	public Toggle SelectedCheckmark;
	[HideInInspector]
	public string FbId;
	[HideInInspector]
	public bool IsSent;
	bool _isGameFriend = false;
	public const string OnToogleChanged = "GoldSendListElement.OnToogleChanged";

	[Header("Ribbon Icons")]
	public GameObject RibbonTBFriend;
	public GameObject RibbonRegularFriend;
	
	public string HideAnimationName = "SendItemHide";
	public string IdleAnimationName = "SendItemIdle";
	
	public bool IsGameFriend
	{
		get { return _isGameFriend; }
		set
		{
			// Exactly one of the two ribbons is visible at a time, and this setter keeps it that
			// way.
			_isGameFriend = value;
			RibbonTBFriend.SetActive(_isGameFriend);
			RibbonRegularFriend.SetActive(!_isGameFriend);
		}
	}
	
	/// <summary>
	/// Counts rows that are confirmed sent but not yet removed. After three ConfirmSent calls the
	/// counter is 3, and the content update is broadcast only when the third row is removed.
	/// </summary>
	public static int activeElements = 0;

	public void ConfirmSent()
	{
		IsSent = true;
		activeElements++;

		if(this.gameObject.activeInHierarchy)
			Animations.Play(HideAnimationName);
		else
			RemoveItem();
	}

	void OnEnable()
	{
		if (IsSent)
			Destroy(this.gameObject); // Key off OnEnable for cleanup actions after scene transitions
		else
			Animations.Play(IdleAnimationName);
	}

	void OnDisable()
	{
		// Key off OnDisable for cleanup actions after scene transitions
		RemoveItem();
	}

	void OnHideAnimationFinished()
	{
		RemoveItem();
	}

	bool _isDestroying;
	void RemoveItem()
	{
		// Destroy triggers OnDisable, which calls this again, so the flag keeps the counter from
		// dropping twice for the same row.
		if (!_isDestroying && IsSent)
		{
			_isDestroying = true;

			activeElements--;

			if (GoldGiftsScrollList.GoldSendListElements.Contains(this))
			{
				GoldGiftsScrollList.GoldSendListElements.Remove(this);
			}

			if (activeElements == 0)
				Messenger.Broadcast(GoldGiftsScrollList.OnContentUpdate);

			if (this.gameObject)
			{
				Destroy(this.gameObject);
			}
		}
	}

	//Send Toggle item
	public void OnToggle(bool isOn)
	{
		// The new toggle state is not passed along with the broadcast.
		Messenger.Broadcast(OnToogleChanged);
	}
}
