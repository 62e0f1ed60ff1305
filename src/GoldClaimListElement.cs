/*
 * One row in the gold gift claim list. A click forwards the row to GoldGiftAssistant if
 * GoldGiftScreen allows input. ConfirmClaimed marks the row as claimed, plays its hide animation
 * and spawns feedback text. RemoveItem runs on enable, on disable and at the end of the hide
 * animation: a claimed row leaves the shared static list, broadcasts OnContentUpdate and destroys
 * itself, while an unclaimed row returns to its idle animation.
 */
using SharedCore;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GoldClaimListElement : MonoBehaviour
{
	public TextMeshProUGUI FriendName;
	public Image ProfileImage;
	public Animation Animations;
	[HideInInspector]
	public bool IsClaimed;
	[HideInInspector]
	public string RequestId;
	[HideInInspector]
	public string FbId;
	public string HideAnimationName = "ClaimItemHide";
	public string IdleAnimationName = "ClaimItemIdle";

	public void OnClaimClick()
	{
		if (GoldGiftScreen.isAllowInput)
		{
			// Moves the shared InputTimeout 0.3 s past the current real time before the claim is
			// forwarded.
			GoldGiftScreen.InputTimeout = Time.realtimeSinceStartup + 0.3f;
			MonoService<GoldGiftAssistant>.Instance.OnGoldGiftClaimed(this);
		}
	}

	public void ConfirmClaimed()
	{
	  IsClaimed = true;
	  Animations.Play(HideAnimationName);
	  SpawnClaimGiftFX();
	}

	void OnHideAnimationFinished()
	{
		RemoveItem();
	}

	void OnEnable()
	{
	  RemoveItem();
	}

	void OnDisable()
	{
	  RemoveItem();
	}

	void RemoveItem()
	{
	  // Only claimed rows are removed, so enabling or disabling an unclaimed row just resets its
	  // animation.
	  if (IsClaimed)
	  {
		  if (GoldGiftsScrollList.GoldClaimListElements.Contains(this))
		  {
		    GoldGiftsScrollList.GoldClaimListElements.Remove(this);
		  }
		  Messenger.Broadcast(GoldGiftsScrollList.OnContentUpdate);
		  
		  if (this.gameObject)
		  {
		  	Destroy(this.gameObject);
		  }
	  }
	  else
	  {
	  	Animations.Play(IdleAnimationName);
	  }
	}
	
	public void SpawnClaimGiftFX()
	{
	  if (GoldGiftScreen.ClaimFeedbackTextStatic && GoldGiftScreen.Instance)
	  {
	    // Clones the static feedback-text object at its own position and rotation.
	    var fx = Instantiate(GoldGiftScreen.ClaimFeedbackTextStatic, GoldGiftScreen.ClaimFeedbackTextStatic.transform.position, GoldGiftScreen.ClaimFeedbackTextStatic.transform.rotation) as GameObject;
	    fx.transform.SetParentNoScale(GoldGiftScreen.Instance.transform);
	    // After reparenting, the parent is the GoldGiftScreen transform, so the screen moves last
	    // among its siblings and draws on top.
	    fx.transform.parent.SetAsLastSibling();
	    // The feedback clone removes itself after 2 seconds.
	    Destroy(fx, 2f);
	  }
	}
}
