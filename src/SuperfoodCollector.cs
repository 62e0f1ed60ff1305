using System;
using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary> Regular and norvedex superfoods rely on this collector for processing whether or not they are eaten by a character. </summary>
public class SuperfoodCollector : ChipCollector {
	/** Events that the SuperfoodCollector may emit. */
	public static class Events
	{
		/** The event string for EtaAnnouncement. */
		public static string EtaAnnouncement = "SuperfoodEtaAnnouncement";
	}
	/** If active, the character has already eaten this superfood. */
	protected bool eaten;

	/** If present this will be the graphical effect of the superfood's eaten animation. */
	public GameObject foodBeingEatenPrefab;
	/** This food will count for this many chips worth of food racked up in the session. */
	public int FoodValue = 1;

	/** Returns true if this food may mix with the secondary chip. */
	public override bool CanMix(Chip secondary) {
		// This chip mixes only when its power id is 9 or 90 and the secondary's power id is 8.
		return (self.PowerId == 9 || self.PowerId == 90) && (secondary.PowerId == 8);
	}

	/** Marks this chip as eaten when mixed, sending it to the character first if no chip of the favorite color is left. */
	public override IEnumerator Mix(Chip secondary, Vector2 mixToLocation, bool isSecondary) {
		if (secondary.chipType == "M5") {
			// Any over no matching slots gives false. So with no chip of the favorite color left,
			// this food goes to the character.
			bool shouldEat = TBSessionAssistant.Instance.CurrentCharacter && Board.Active.GetSlots(true, false, false, true).Any(slot => slot.Chip && (slot.Chip.Color == TBSessionAssistant.Instance.CurrentCharacter.FavoriteColor));
			if (!shouldEat) {
				// eaten is cleared first because CharacterShouldEat refuses once it is set.
				eaten = false;
				SendChipToCharacterIfNeed();
			}
		}
		// Set in every case, so a later Crush on this chip plays the plain crush instead of
		// another fly-down.
		eaten = true;
		yield return 0;
	}

	/** Cause this food to fly down to the character's mouth if the character likes the color. */
	private void SendChipToCharacterIfNeed() {
		if (CharacterShouldEat()) {
			// A clone of the visual makes the flight, and the chip's own view is left in place.
			GameObject foodClone = self.View.CloneVisual(false);
			VisualCloneChip visualClone = foodClone.GetOrAddComponent<VisualCloneChip>();
			// The coroutine runs on the clone's component, and the clone is recycled at the end.
			// Activation is counted only on arrival.
			visualClone.StartCoroutine(FlyToCharacter(
				foodClone,
				true,
				() => {
					SharedCore.Messenger.Broadcast(ChipCollectorEvents.OnCharacterCollectSuperFood);
					(TBSessionAssistant.Instance.CurrentSession as TBSession).eatenFood += FoodValue;
				}
			));
		}
	}

	/** Causes the best character who likes this color to eat this food. */
	public void MakeCharacterEatFoodReferenceComplete(bool notifyOfActivation, SharedCore.ReferenceValue<bool> complete) {
		// Prepare the food clone to fly to the best character
		GameObject foodClone = null;
		if (!foodBeingEatenPrefab) {
			foodClone = self.View.CloneVisual(false); // If there is no custom eaten graphic, just clone the chip itself
		} else { // Else duplicate the provided graphic
			foodClone = self.Slot.gameObject.LoadFromPrefab(foodBeingEatenPrefab); // Don't allow for renaming of the instance
			foodClone.transform.position = self.View.transform.position;
			ChipColorBroadcaster chipBroadcaster = foodClone.GetComponent<ChipColorBroadcaster>();
			if (chipBroadcaster != null) {
				chipBroadcaster.Initialize(self.View);
			}
		}
		VisualCloneChip script = foodClone.GetOrAddComponent<VisualCloneChip>();
		// From here only the clone is visible.
		self.View.DestroyVisual();
		if (notifyOfActivation) {
			EatFoodForCharacterActivation();
		}
		// Reset before the flight starts, so a reused flag cannot end the caller's wait at once.
		complete.Value = false;
		Action<string> callback = (trigger) => {
			script.StartCoroutine(FlyToCharacter(
				foodClone,
				true,
				() => complete.Value = true
			));
		};
		// A clone with AnimationEvents starts its flight on a trigger from its animation. Without
		// them the flight starts at once.
		SharedCore.AnimationEvents animationEvents = foodClone.GetComponent<SharedCore.AnimationEvents>();
		if (animationEvents) {
			animationEvents.onTrigger += callback;
		} else {
			callback(string.Empty);
		}
	}

	/// <summary>
	/// Plays the activate sound, then yields until the food clone has reached the character.
	/// </summary>
	public IEnumerator MakeCharacterEatFood(bool notifyOfActivation = true) {
		// Prepare the food clone to fly to the best character
		AudioAssistant.Shot("superfood_activate");
		var complete = new SharedCore.ReferenceValue<bool>(false);
		MakeCharacterEatFoodReferenceComplete(notifyOfActivation, complete);
		while (!complete.Value) {
			yield return null;
		}
	}

	/** Checks if the character should eat this food. */
	public bool CharacterShouldEat() {
		// False once eaten, for any other chip type, when there is no current character, or when
		// the color is not that character's favorite.
		return !eaten && ((self.chipType == "SuperFood" || self.chipType == "NorvedexFood") && TBSessionAssistant.Instance.CurrentCharacter && (self.Color == TBSessionAssistant.Instance.CurrentCharacter.FavoriteColor));
	}

	/** Called to notify that a character is eating the food */
	public void EatFoodForCharacterActivation() {
		if (CharacterShouldEat()) {
			// eaten is set before counting, so repeated calls add FoodValue only once.
			eaten = true;
			SharedCore.Messenger.Broadcast(ChipCollectorEvents.OnCharacterCollectSuperFood);
			(TBSessionAssistant.Instance.CurrentSession as TBSession).eatenFood += FoodValue;
		}
	}

	/** Adds a special eat animation to the base crush operation. */
	public override IEnumerator Crush() {
		if (CharacterShouldEat()) {
			// The base crush runs alongside it; this coroutine waits only for the fly-down.
			base.StartCoroutine(base.Crush());
			yield return base.StartCoroutine(MakeCharacterEatFood());
		} else {
			yield return base.Crush();
		}
	}

	/** Performs the animation of the food flying down to the character and calls the specified callback when done. */
	public static IEnumerator FlyToCharacter(GameObject chip, bool destroy = false, Action callback = null) {
		TBCharacter chr = CutSceneManager.Instance.CurrentCharacter;
		// Without a mouth target, the character's position shifted by +1 in z is used, e.g. (2, 3,
		// 0) becomes (2, 3, 1).
		Vector3 mouthTarget = chr.MouthTarget != null ? chr.MouthTarget.position : chr.transform.position - new Vector3(0, 0, -1);
		Vector3 direction = (chip.transform.position - mouthTarget).normalized;
		// Points from the mouth toward the chip, flattened to the board plane; after zeroing z its
		// length may drop below one.
		direction.z = 0;
		// The larger half-extent of the character bounds, e.g. extents (1.5, 2) give 2.
		float sizeOffset = chr.bounds.bounds.extents.x > chr.bounds.bounds.extents.y ? chr.bounds.bounds.extents.x : chr.bounds.bounds.extents.y;
		// When a mouth target exists it must have at least one child, which marks the midpoint.
		Transform midpoint = chr.MouthTarget != null ? chr.MouthTarget.GetChild(0) : null;
		Vector3 offsetCharPosition = midpoint != null ? midpoint.position : mouthTarget;

		// Add a some offset so the first point is not super close to the main character.
		offsetCharPosition += direction * sizeOffset;

		// The start and the mouth are repeated so the spline's outer control points lie on them.
		// path[2] starts at the chip and takes the offset midpoint only when the mouth moves.
		Vector3[] path = new Vector3[] {
			chip.transform.position,
			chip.transform.position,
		  	chip.transform.position,
			mouthTarget,
			mouthTarget
		};

		// It is necessary to signal the UI with the time left before the superfood reaches the character. Otherwise, the UI
		// may try to check superfood charing legality while power-ups are being merged into the superfood.
		SharedCore.Messenger.Broadcast<float>(Events.EtaAnnouncement, SRConfig.Current.SuperFoodFlydownTime + Time.time);
		LTDescr flightTween = null;
		// SplineFly hands back its tween through the callback; until then flightTween is null and
		// retargeting is skipped.
		Board.Active.StartCoroutine(chip.SplineFly(path, SRConfig.Current.SuperFoodFlydownTime, LeanTweenType.easeInOutQuint, t => flightTween = t));
		float progress = 0f;
		float progres01 = 0f;
		float scaling = 0f;
		Vector3 currentScale = Vector3.one;
		AnimationCurve animCurve = chr.FoodFlightScale;
		float flydownTime = SRConfig.Current.SuperFoodFlydownTime;
		// This timer runs apart from the tween with the same duration. The callback fires when
		// this count, not the tween, reaches flydownTime.
		while (progress < flydownTime) { // keep an eye on if the character mouth target has changed
			progress += Time.deltaTime;
			if (flightTween != null) {
				Vector3 newPos = chr.MouthTarget != null ? chr.MouthTarget.position : mouthTarget;
				// The spline is rebuilt only when the mouth has moved more than 0.1 units (squared
				// distance 0.01).
				if ((newPos - path[3]).sqrMagnitude > .01f) {
					offsetCharPosition = midpoint != null ? midpoint.position : mouthTarget;
					offsetCharPosition += direction * sizeOffset;
					path[2] = offsetCharPosition;
					path[3] = newPos;
					path[4] = path[3];
					flightTween.spline = new LTSpline(path);
				}
			}
			// On the last frame this can exceed 1 by up to one frame's deltaTime.
			progres01 = progress / flydownTime;
			scaling = animCurve.Evaluate(progres01);
			currentScale.x = scaling;
			currentScale.y = scaling;
			currentScale.z = scaling;
			chip.transform.localScale = currentScale;
			yield return null;
		}
		// The callback runs before the clone is recycled.
		if (callback != null) {
			callback();
		}
		if (destroy) {
			chip.gameObject.Recycle();
		}
	}

	public override void OnRetrieve() {
		// Pooled chips must start uneaten, or CharacterShouldEat would stay false after reuse.
		eaten = false;
		base.OnRetrieve();
	}

	public override void OnRecycle() {
		// Cleared again on return to the pool for the same reason.
		eaten = false;
		base.OnRecycle();
	}
}
