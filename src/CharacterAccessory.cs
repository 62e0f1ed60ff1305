/*
 * Shows a board accessory's progress toward one level target and animates it, driven by Messenger
 * broadcasts. OnEnable subscribes to edit-mode, chip-on-the-way, chip-arrived, position-updated
 * and full events, and OnDisable resets the animator and unsubscribes. SetTarget picks a
 * TargetData from the active board, and OnPositionUpdated derives totalTarget, the predicted
 * remaining count and the labels from it. Chips in flight then lower the prediction and move the
 * animator's CollectedPercent, and arrivals refresh the counter text and may broadcast Scored
 * once.
 */
using I2.Loc;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using SharedCore;
using TMPro;

[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = true)]
public class CharacterAccessory : MonoBehaviour
{
	/// <summary>
	/// Chip handlers act only for Chip; block and under arrivals come through the virtual
	/// On...Arrived methods.
	/// </summary>
	public enum TargetType
	{
		None,
		Chip,
		Block,
		Under
	}

	/// <summary>
	/// The chip events carry the target accessory, so each instance ignores broadcasts meant for
	/// others; AccessoryFull carries none and reaches every enabled accessory.
	/// </summary>
	public const string ChipHasArrived = "CharacterAccessory.ChipHasArrived";
	public const string ChipOnTheWay = "CharacterAccessory.ChipOnTheWay";
	public const string PositionUpdated = "CharacterAccessory.PositionUpdated";
	public const string AccessoryFull = "CharacterAccessory.AccessoryFull"; // Match counter has filled in
	public const string Scored = "AccessoryScored"; // Match counter has been fulfilled
	
	public const string OnCollectibleHasArrivedAnimTrigger = "onCollectibleHasArrived";
	public const string CollectedPercentAnimKey = "CollectedPercent";
	public const string FromPercentAnimKey = "FromPercent";
	public const string BlocksCollectedAnimKey = "BlocksCollected";
	public const string IsFullAnimKey = "IsFull";
	
	public Animator AnimController;
	public TargetType TargetCollectible = TargetType.Chip;
	public static int InFlight = 0;
	public float BlockFlyToTime = 5.0f;

	public string sfx_arrival_Name = string.Empty;
	public string sfx_full_Name = string.Empty;
	public string sfx_appear_Name = string.Empty;

	[Header("Target Type")]
	public TargetMethod TargetMethod;
	public ChipColor TargetColor;
	public string EntryState = string.Empty;

	public float MoveToNextBoardTimeMultiplier = 1f;
	public int TargetPowerId = -1;

	[Space(10f)]
	public TextMeshPro CurrentAmt;
	public TextMeshPro TotalAmt;
	public ChallengeToastPopup.Targets AccessoryType;

	public bool CountDown = true;
	
	[HideInInspector]
	public TargetData Target;

	/// <summary>
	/// Captured from the target at position update; it is the denominator of the collected percent
	/// and the ceiling of the counter clamp.
	/// </summary>
	public int totalTarget = 0;
	/// <summary>
	/// The count still expected once every dispatched chip lands; it starts at totalTarget and
	/// drops when a chip is sent, before it arrives.
	/// </summary>
	protected int predictedTargetValue = 0;
	
	public Transform CollectionTarget;

	/// <summary>
	/// Keeps Scored to one broadcast until OnEnable or EditModeToggle clears it.
	/// </summary>
	private bool scored = false;

	public string[] IdleStateNames = null;
	protected int[] _idleStateHashes = null;

	// Fields for entrance anim
	public string EntranceState = string.Empty;
	public float EntranceAnimWaitTime = 0.0f;

	[Header("Toast")]
	public float InitToastDelay = 1f;
	public float DelayBeforeShowArrow = 0.3f;
	
	public static readonly string OnAccessoryReady = "OnAccessoryReady";
	
	void Start()
	{
		// Hash all idle states for CheckAllowedToSetChipArrivedTrigger()
		if(IdleStateNames != null)
		{
			// If IdleStateNames is null the hashes stay null and the arrival trigger is always
			// allowed.
			_idleStateHashes = new int[IdleStateNames.Length];
			for(int i = 0; i < IdleStateNames.Length; i++)
			{
				_idleStateHashes[i] = Animator.StringToHash(IdleStateNames[i]);
			}
		}
	}

	public virtual void OnEnable()
	{
		if (CollectionTarget == null)
		{
			CollectionTarget = transform;
		}

		scored = false;
		PrimeAnimator();

		Messenger.AddListener<bool>("EditMode", EditModeToggle);
		Messenger.AddListener<CharacterAccessory>(ChipHasArrived, OnChipHasArrived);
		Messenger.AddListener<CharacterAccessory,Chip>(ChipOnTheWay, OnChipOnTheWay);
		Messenger.AddListener(PositionUpdated, OnPositionUpdated);
		Messenger.AddListener<bool>(AccessoryFull, SetIsFull);
	}

	private void PrimeAnimator()
	{
		if(AnimController)
		{
			if(!string.IsNullOrEmpty(EntryState))
			{
				AnimController.Play(EntryState, 0, 0.0f);
			}

			// Ticking by a negligible time applies the entry state's pose now instead of on the
			// next frame.
			AnimController.Update(float.Epsilon);
			AnimController.Update(float.Epsilon);
		}
	}

	public virtual void OnDisable()
	{
		ResetAnims();

		Messenger.RemoveListener<bool>("EditMode", EditModeToggle);
		Messenger.RemoveListener<CharacterAccessory>(ChipHasArrived, OnChipHasArrived);
		Messenger.RemoveListener<CharacterAccessory,Chip>(ChipOnTheWay, OnChipOnTheWay);
		Messenger.RemoveListener(PositionUpdated, OnPositionUpdated);
		Messenger.RemoveListener<bool>(AccessoryFull, SetIsFull);
	}

	public void EditModeToggle(bool editMode)
	{
		ResetAnims();
		scored = false;
		// CurrentAmt must be assigned, since it is written without a null check.
		CurrentAmt.text = "0";
	}


	public void OnChipOnTheWay(CharacterAccessory accessory, Chip chip)
	{
		if (TargetCollectible == TargetType.Chip && accessory == this)
		{
			if (Target != null && Target.TargetMethod == TargetMethod.Collect)
			{
				// change predicted count
				predictedTargetValue -= chip.ApplyMultiplier(chip.CollectionValue);
				// The clamp stops a multiplied chip value from overshooting; with totalTarget 10,
				// predicted 4 and a chip worth 3, predicted becomes 1 and the percent is 1 - 1/10
				// = 0.9.
				if (predictedTargetValue < 0)
				{
					predictedTargetValue = 0;
				}

				var percentCollected = (1f - ((float)predictedTargetValue) / ((float)totalTarget));
				if(AnimController)
				{
					AnimController.SetFloat(CollectedPercentAnimKey, percentCollected);
				}
			}
		}
	}

	public void OnChipHasArrived(CharacterAccessory accessory)
	{
		if (accessory != this || TargetCollectible != TargetType.Chip)
		{
			return;
		}

		if (Target != null && Target.TargetMethod == TargetMethod.Collect)
		{
			// With CountDown false, totalTarget 10 and Target.Count 7, this gives (7-10)*-1 = 3;
			// the clamp keeps the result within 0..totalTarget.
			int adjustedTargetCount = (Target.Count - totalTarget) * (CountDown ? 1 : -1);
			if (Target.Count == totalTarget)
			{
				AudioAssistant.Shot(sfx_full_Name);
			}
			else
			{
				AudioAssistant.Shot(sfx_arrival_Name);
			}

			adjustedTargetCount = Mathf.Clamp(adjustedTargetCount, 0, totalTarget);
		
			// With a "/total" label the adjusted count is shown, and without one the raw
			// Target.Count.
			string amtValue = (TotalAmt != null ? adjustedTargetCount.ToString() : Target.Count.ToString());
			// A "0" is shown as "1" and fires the trigger here, and the trigger may be set again
			// below if layer 0 is idle.
			if (amtValue == "0")
			{
				amtValue = "1";

				if (AnimController)
				{
					AnimController.SetTrigger(OnCollectibleHasArrivedAnimTrigger);
				}
			}
			CurrentAmt.text = amtValue;
			if (Target.Count == 0 && !scored)
			{
				scored = true;
				Messenger.Broadcast(Scored, this);
			}
		}

		// Runs for every chip arrival, whatever the target method.
		if (AnimController && CheckAllowedToSetChipArrivedTrigger())
		{
			AnimController.SetTrigger(OnCollectibleHasArrivedAnimTrigger);
		}
	}

	public virtual void OnBlockArrived(IBlock block)
	{
		// The label just catches up to the prediction already moved by the on-the-way handler.
		CurrentAmt.text = predictedTargetValue.ToString();
	}

	public virtual void OnUnderArrived(Under under)
	{
		CurrentAmt.text = predictedTargetValue.ToString();
	}
	
	public virtual void OnUnderOnTheWay(Under under)
	{
		// Counting down, each under in flight lowers the prediction by one, and counting up raises
		// it.
		predictedTargetValue += CountDown ? -1 : 1;
	}

	public virtual bool PredictedToBeComplete()
	{
		return (CountDown) ? predictedTargetValue <= 0 : predictedTargetValue >= totalTarget;
	}

	protected bool CheckAllowedToSetChipArrivedTrigger()
	{
		// Without configured idle states this always allows the trigger; otherwise layer 0 must be
		// out of transition and in an idle state, so an arrival never interrupts another
		// animation.
		return _idleStateHashes == null || _idleStateHashes.Length == 0 || 
			(!AnimController.IsInTransition(0) && 
			_idleStateHashes.Contains(AnimController.GetCurrentAnimatorStateInfo(0).shortNameHash));
	}

	public void OnPositionUpdated()
	{
		// totalTarget is recomputed and the prediction reset to it, which discards earlier
		// in-flight predictions.
		ResetAnims();

		if (Target != null)
		{
			SetupTotalTargetValue();

			predictedTargetValue = totalTarget;
			CurrentAmt.text = (TotalAmt != null ? "0" : predictedTargetValue.ToString());

			// If there is no entrance anim to play then set the object active right away.
			if (string.IsNullOrEmpty(EntranceState))
			{
				gameObject.SetActive(true);
			}
		}

		if (TotalAmt != null)
		{
			TotalAmt.text = "/" + totalTarget;
		}
	}

	/// <summary>
	/// Only Collect targets set totalTarget here; other methods keep the earlier value unless an
	/// override sets it.
	/// </summary>
	protected virtual void SetupTotalTargetValue()
	{
		if (Target.TargetMethod == TargetMethod.Collect)
		{
			totalTarget = Target.Count;
		}
	}

	public virtual void SetTarget()
	{
		// Takes the first target with a positive count that matches method and color, and also
		// power id when TargetPowerId is non-negative; with no match Target is null and the
		// Collect branches stay idle.
		Target = Board.Active.Data.Targets.Find(td => td.Count > 0 && td.TargetMethod == TargetMethod && td.Color == TargetColor && (TargetPowerId < 0 || td.PowerId== TargetPowerId));
	}

	public IEnumerator PlayEntranceAnim(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		if ( gameObject == null)
		{
			Log.Error("Accessory's own gameObject is null!");
			yield break;
		}
		gameObject.SetActive(true);

		AudioAssistant.Shot(sfx_appear_Name);

		if(AnimController && !string.IsNullOrEmpty(EntranceState))
		{
			AnimController.Play(EntranceState);
		}
	}
	
	public IEnumerator SendEntranceFinishedEvent()
	{
		// OnAccessoryReady goes out after InitToastDelay, then after DelayBeforeShowArrow an
		// inactive child arrow is enabled if popups allow it.
		yield return new WaitForSeconds(InitToastDelay);
		Messenger.Broadcast(OnAccessoryReady, AccessoryType);
		yield return new WaitForSeconds(DelayBeforeShowArrow);
		if (ChallengeToastPopup.CanShowArrow)
		{
			var arrow = GetComponentInChildren<ChallengeToastArrow>(true);
			if (arrow != null)
			{
				arrow.gameObject.SetActive(true);
			}
		}
	}

	public void SetIsFull(bool full)
	{
		AnimController.SetBool(IsFullAnimKey, full);
	}

	protected void ResetAnims()
	{
		if(AnimController && !string.IsNullOrEmpty(EntryState))
		{
			// Cycling the object restarts the animator, so leftover state and triggers don't carry
			// into the replayed EntryState.
			AnimController.gameObject.SetActive(false);
			AnimController.gameObject.SetActive(true);

			AnimController.Play(EntryState, 0, 0.0f);

			AnimController.Update(float.Epsilon);
			AnimController.Update(float.Epsilon);
		}
	}
}
