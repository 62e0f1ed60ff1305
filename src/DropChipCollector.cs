/*
 * Collects drop chips once they sit on a drop-target slot. TryCollect starts collection
 * immediately if the chip is within 0.1 units of the slot, or defers it to the chip's slot-arrival
 * callback. CollectChip caches the slot's multiplier, then pauses and crushes the slot. That leads
 * into Crush, which flies the chip to the current character's collect accessory, or off the bottom
 * of the screen, and then applies its PowerId effect. Score reuses the cached multiplier, and
 * OnRecycle resets all per-chip state.
 */
using System;
using System.Collections;
using SharedCore;
using UnityEngine;
using TMPro;

public class DropChipCollector : ChipCollector {

	public Slot Slot;
	public TextMeshPro collectionValueDisplay;

	// Actual value of the collected drop, as the chip data could be already recycled.
	int dropMultiplier = 1;

	public bool TallyScore = true;

	[Header("Timings")]
	[Tooltip("Pause duration for slots when we collect Sour Drop (fall out the board)")]
	public float SlotPauseDurationAfterCollection = 0.3f;

	[Tooltip("Pause duration for slots with old Sour Drops that have merged")]
	public float SlotPauseDurationAfterMerging = 0.3f;

	[Tooltip("Speed how fast is a drop combine piece merge ")]
	public float DropCombineMergeDuration = 1f / 4f;

	/// <summary>
	/// Hides the count label when the value is below 2, so 0 and 1 show nothing. It reads
	/// self.CollectionValue rather than the passed newValue.
	/// </summary>
	private void OnCollectionValueChange(int newValue) {
		if (collectionValueDisplay != null) {
			if (self.CollectionValue < 2) {
				collectionValueDisplay.gameObject.SetActive(false);
			} else {
				collectionValueDisplay.gameObject.SetActive(true);
				collectionValueDisplay.text = self.CollectionValue.ToString();
			}
		}
	}

	/// <summary>
	/// Returns true once collection has started, either now or deferred. Returns false and does
	/// nothing if there is no drop-target slot, or if the chip is swapping or already destroying.
	/// </summary>
	public bool TryCollect() {
		if(self.Slot && self.Slot.DropTarget && !self.swapping && !self.Destroying) {
			var cdp = GetComponent<DropCombineChip>();
			if (cdp) cdp.ReachTheDropSlot();

			// Clears any earlier arrival callback so repeated calls do not stack handlers before
			// the one added below.
			self.View.SlotArrivalCallback = null;
			Slot = self.Slot;

			if(Vector3.Distance(self.transform.position, Slot.transform.position) < 0.1f) {
				CollectChip();
			} else {
				// Re-reads the slot on each arrival and collects only within 0.1 units. It returns
				// false after collecting and true otherwise.
				self.View.SlotArrivalCallback += () => {
					Slot = self.Slot;
					if(Vector3.Distance(self.transform.position, Slot.transform.position) < 0.1f) {
						CollectChip();
						return false;
					}
					return true;
				};
			}
			return true;
		}
		return false;
	}

	private void CollectChip() {
		// Cached before the slot is crushed, because Crush and Score need it after the slot and
		// chip data may have changed.
		dropMultiplier = self.Slot.DropMultiplier;
		AudioAssistant.Shot("drop_collect");
		if(self && self.Slot) {
			self.Slot.Pause(SlotPauseDurationAfterCollection);
			self.Slot.CrushSlot(false, true, true);
		}
		self.View.SlotArrivalCallback = null;
	}

	public override IEnumerator Crush() {
		// Fail safe, should not ever happen. In case it will happen we should not break the whole game 
		if(!self.destroyable) {
			self.Destroying = false;
			yield break;
		}

		// InFlight is raised here and lowered at the end, so it counts this chip for the whole
		// flight.
		if(Slot || TallyScore) {
			CharacterAccessory.InFlight++;
			AudioAssistant.Shot("SugarCrush");

			self.Slot.Pause(SlotPauseDurationAfterCollection);
			self.Matching = false;

			yield return new WaitForSeconds(0.2f);

			// New: glide the chips over to the current target 
			var accessory = MonoService<CutSceneManager>.Instance.CurrentCharacter.GetAccessory(TargetMethod.Collect, self.Color, self.PowerId);

			// Uses the accessory's CollectionTarget if set, else its own transform, but only while
			// the accessory is active in the hierarchy.
			var target = accessory != null && accessory.gameObject.activeInHierarchy
				? (accessory.CollectionTarget != null ? accessory.CollectionTarget : accessory.transform) : null;

			// With no target, the chip aims straight down to y = -10, keeping its x and z.
			Vector3 posTarget = target != null ? target.position : new Vector3(transform.position.x, -10, transform.position.z);

			float velocity = 0;
			Vector3 impulse = new Vector3(Game.Random.Range(0f, 3f), Game.Random.Range(1f, 5f), 0f);
			// Mirrors the random sideways push so the chip first drifts toward the target's side.
			impulse.x = (posTarget.x > transform.position.x ? impulse.x : impulse.x * -1f);

			self.View.AddImpulse(impulse, 0f, 0.25f);
			foreach(var sprite in self.GetComponentsInChildren<SpriteRenderer>())
				sprite.sortingLayerName = "UI";

			float rotationSpeed = Game.Random.Range(-30f, 30f);
			float growSpeed = Game.Random.Range(0.2f, 0.8f);

			if(accessory != null) {
				Messenger.Broadcast<CharacterAccessory, Chip>("CharacterAccessory.ChipOnTheWay", accessory, self);
			}

			// Move until it reaches the target position
			while(Vector3.Distance(transform.position, posTarget) > 0.2f) {
				// Speed grows 20 units per second and caps at 40, so it reaches the cap after 2
				// seconds. Both the push and the approach scale with localScale.x.
				velocity += Time.deltaTime * 20;
				velocity = Mathf.Min(velocity, 40);

				transform.position += impulse * Time.deltaTime * transform.localScale.x; // local scale is just for the tutorial...
				transform.position = Vector3.MoveTowards(transform.position, posTarget, Time.deltaTime * velocity * transform.localScale.x);
				transform.Rotate(0f, 0f, rotationSpeed * Time.deltaTime);
				transform.localScale += Vector3.one * growSpeed * Time.deltaTime;

				yield return 0;
			}


			// Standard collect
			switch(self.PowerId) {
				// PowerId 11 reduces the target by dropMultiplier * CollectionValue after
				// ApplyMultiplier. PowerIds 12, 14, 15 and 16 instead raise the recorded slot's
				// DropMultiplier by 2, 3, 5 and 10.
				case 11 :
				Board.ReduceTargetCount(self.Color, self.PowerId, string.Empty, self.ApplyMultiplier(dropMultiplier * self.CollectionValue));
				break;
				case 12 :
				if(Slot) Slot.DropMultiplier += 2;
				break;
				case 14 :
				if(Slot) Slot.DropMultiplier += 3;
				break;
				case 15 :
				if(Slot) Slot.DropMultiplier += 5;
				break;
				case 16 :
				if(Slot) Slot.DropMultiplier += 10;
				break;
				case 20 :
				// Tries the target under id 11 first, and uses the chip's own PowerId only when
				// that call returns false.
				if(!Board.ReduceTargetCount(self.Color, 11, string.Empty, self.ApplyMultiplier(dropMultiplier * self.CollectionValue)))
				Board.ReduceTargetCount(self.Color, self.PowerId, string.Empty, self.ApplyMultiplier(dropMultiplier * self.CollectionValue));
				break;

			}

			// Sent even when accessory is null, paired with the earlier ChipOnTheWay message.
			Messenger.Broadcast<CharacterAccessory>("CharacterAccessory.ChipHasArrived", accessory);
			CharacterAccessory.InFlight--;
		}
	}

	/// <summary>
	/// Worked example: baseScore 100, multiplier 2 and CollectionValue 3 give 100 * (6 - 1) = 500.
	/// A plain drop with both values at 1 scores 0.
	/// </summary>
	public override int Score() {
		return TallyScore ? self.baseScore * (dropMultiplier * self.CollectionValue - 1) : 0;
	}

	#region Events functions
	public override bool CountInScore() {
		return TallyScore;
	}
	public override void OnRetrieve() {
		self.OnCollectionValueChange += OnCollectionValueChange;
		OnCollectionValueChange(self.CollectionValue);
	}

	public override void OnRecycle() {
		base.OnRecycle();
		TallyScore = true;
		dropMultiplier = 1;
		Slot = null;
	}
	#endregion
}
