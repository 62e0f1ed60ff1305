/*
 * Sends flying visual clones of this chip to each basket in targets when the chip is mixed or
 * crushed, and each clone damages its basket on landing. Mix and Crush both start the flights
 * through KickoffFlyToBasketAndTallyAnimations, which starts one FlyToTallyAndDestroy coroutine
 * per clone. Each of those coroutines decrements the shared basketAnimationsInMotion counter when
 * it ends, and Crush polls that counter before it finishes. OnRecycle empties targets, so a pooled
 * instance carries no baskets into its next use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// One basket to hit; Copies counts the clones beyond the first, so Copies 2 sends three clones.
/// </summary>
public class BasketCollectorTarget
{
	public BasketBlock Target;
	public int Copies;
}

public class BasketCollector : SuperfoodCollector
{
	public List<BasketCollectorTarget> targets = new List<BasketCollectorTarget>();
	public float ChipsFlySpeed = 5f;
	public float NextChipInCascadeVelocity = 1.2f;
	/// <summary>
	/// Counter of clone flights still running; Crush keeps yielding while it is above zero.
	/// </summary>
	private int basketAnimationsInMotion = 0;

	private static float ChipPoseY = 1f;
	private static float ChipPoseFlySpeed = 3f;
	private static float ChipPosePauseTime = .15f;
	
	public override bool CollectorMixesFirst ()
	{
		return true;
	}

	/// <summary>
	/// Damage is computed once, before any flight. With pose set, the clone first flies ChipPoseY
	/// units out in a direction spread evenly by index, so 4 clones go out at 0, 90, 180 and 270
	/// degrees, and then it pauses ChipPosePauseTime.
	/// </summary>
	private static IEnumerator FlyToTallyAndDestroy (GameObject go, BasketCollector collector, BasketBlock basket, float speed, bool pose, int index, int totalBaskets)
	{
		var damageAmount = collector.self.ApplyMultiplier(collector.self.CollectionValue);
		if (pose) {
			var rotateAngle = ((float)index / (float)totalBaskets) * 360f;
			var targetPose = go.transform.position + Quaternion.Euler (0f, 0f, rotateAngle) * new Vector3 (0f, ChipPoseY, 0f);
			yield return go.GetComponent<VisualCloneChip> ().StartCoroutine (go.FlyTowardsAtSpeed (targetPose, ChipPoseFlySpeed));
			yield return new WaitForSeconds (ChipPosePauseTime);
		}
		var reLayerName = basket.ChipRelayerName;
		var reLayer = basket.ChipRelayerValue;
		basket.CollectBegin();
		yield return go.GetComponent<VisualCloneChip> ().StartCoroutine (go.FlyTowardsAtSpeed (basket.Target, speed));
		go.AssignLayerOrder(reLayerName, reLayer);
		yield return go.GetComponent<VisualCloneChip> ().StartCoroutine (go.FlyTowardsAtSpeed (basket.WorldCenter, speed));
		// The basket may be destroyed while the clone is flying; Unity's null check skips the
		// damage then, but the clone is still recycled and counted down.
		if (basket) {
			basket.TakeDamage (damageAmount, true);
			basket.CollectEnd();
		}
		AudioAssistant.Shot ("basket_collect", 1f, 3);
		go.Recycle ();
		collector.basketAnimationsInMotion--;
	}
	
	public override IEnumerator Mix (Chip secondary, Vector2 mixToLocation, bool isSecondary)
	{
			eaten = true;
			KickoffFlyToBasketAndTallyAnimations ();
			KickoffFlyToTargetIfNeeded ();
			SendChipToCharacterIfNeed ();
			var foodFightCollector = GetComponent<FoodFightCollector> ();
			if (foodFightCollector != null) {
					yield return StartCoroutine (foodFightCollector.Mix (secondary, mixToLocation, isSecondary));
			} else
					yield return 0;
	}
	
	private void KickoffFlyToBasketAndTallyAnimations ()
	{
			// A null or destroyed target is subtracted at once, so it never holds Crush waiting.
			basketAnimationsInMotion = targets.Count;
			foreach (var target in targets) {
					if (!target.Target) {
							basketAnimationsInMotion--;
							continue;
					}
					var copies = target.Copies + 1;
					self.Collector.extraCloneCount += target.Copies > 0 ? target.Copies : 1;
					for (var i = 0; i < copies; i++) {
							GameObject visual;
							// For these line and string types the clone comes from a pooled
							// BaseChip instance rather than this chip's own view, and that
							// temporary chip is recycled right after cloning.
							if (self.chipType == Fields.MediumColorLine
							    || self.chipType == Fields.PowerColorLine
							    || self.chipType == Fields.SuperFoodString
							    || self.chipType == Fields.MTLString
									|| self.chipType == Fields.M4V
									|| self.chipType == Fields.M4H
							    || self.PowerId == MixedPowers.M4M
							    || self.PowerId == MixedPowers.FM4L) {
									var temporaryChip = ObjectPoolManagerExtension.Retrieve (self.BaseChip).GetComponent<Chip> ();
									visual = temporaryChip.View.CloneVisual (false, "Foreground", 7 + target.Copies - i);
									temporaryChip.View.DestroyVisual ();
									temporaryChip.gameObject.Recycle ();
							} else {
									visual = self.View.CloneVisual (false, "Foreground", 7 + target.Copies - i);
							}
							var component = visual.GetOrAddComponent<VisualCloneChip> ();
							// Later clones fly faster and draw lower: with Copies 2 and the
							// defaults, clones 0, 1 and 2 fly at 5, 6.2 and 7.4 with sort orders
							// 9, 8 and 7.
							var velocity = ChipsFlySpeed + (i * NextChipInCascadeVelocity);
							component.StartCoroutine (FlyToTallyAndDestroy(visual, this, target.Target, velocity, target.Copies > 0, i, copies));
					}
			}
	}
	
	public override IEnumerator Crush ()
	{
			AudioAssistant.Shot ("ChipCrush");
			KickoffFlyToBasketAndTallyAnimations ();
			SendChipToCharacterIfNeed ();
			// For these types the slot stays paused and the visual stays until the flights end;
			// other types lose the visual first and then wait.
			if (self.chipType == "MTL" || 
					self.chipType == "M4V" ||
					self.chipType == "M4H") {
					Slot slotToPause = self.Slot;
					slotToPause.Paused = true;
					while (basketAnimationsInMotion > 0) {
							yield return 0;
					}
					self.View.DestroyVisual ();
					slotToPause.Paused = false;
			} else {
					self.View.DestroyVisual ();
					while (basketAnimationsInMotion > 0) {
							yield return 0;
					}
			}
			// After the basket flights, also waits for the inherited inFlightCount to reach zero.
			while (inFlightCount > 0) {
					yield return 0;
			}
	}
	
	private void SendChipToCharacterIfNeed ()
	{
			if (CharacterShouldEat ()) {
					StartCoroutine (MakeCharacterEatFood (true));
			}
	}
	
	public override void OnRecycle ()
	{
			targets.Clear ();
	}
}
