/*
 * Crushes a chip by sending a pooled food-fight animation to its FoodFightBlock, if that block can
 * collect the chip's column. The slot is paused and the damage predicted, then after a short wait
 * the visual flies to the block. It fades out near the block, deals the damage on arrival and is
 * recycled. Every other case, and all mixing, goes to the ChipCollector held in originalCollector.
 * While enabled, the component listens for board effects on its own cell, which pause its slot and
 * set the pre-flight wait.
 */
using System.Collections;
using SharedCore;
using UnityEngine;

public class FoodFightCollector : ChipCollector
{
	public const string FoodFightAnimationAssetName = "FoodFightCollectionAnimation";

	public const float FlySpeed = 9f;

	private const float FoodFightSlotPauseTime = 0.12f;

	public static float FoodFightStartFadeoutDistanceToTarget = 1f;

	public ChipCollector originalCollector;

	public FoodFightBlock associatedBlock;

	public int value = 1;

	/// <summary>
	/// Extra wait before the flight; it is set to FlightPauseDurationOnEffect when an effect hits
	/// this chip's cell.
	/// </summary>
	public float PauseFlight = 0.25f;

	public float SlotPauseDurationOnEffect = 0.12f;

	public float FlightPauseDurationOnEffect = 0.25f;

	protected override void Awake()
	{
		self = GetComponent<Chip>();
		originalCollector = self.GetComponent<ChipCollector>();
	}

	protected void OnEnable()
	{
		Messenger.AddListener<int, int>(global::Board.OnEffect, OnEffectCheck);
	}

	protected void OnDisable()
	{
		Messenger.RemoveListener<int, int>(global::Board.OnEffect, OnEffectCheck);
	}

	/// <summary>
	/// Reacts only to effects on the active board that hit this chip's own cell.
	/// </summary>
	private void OnEffectCheck(int x, int y)
	{
		if (global::Board.Active != Board)
		{
			return;
		}
		if (self.X == x && self.Y == y)
		{
			Board[x, y].Pause(SlotPauseDurationOnEffect);
			PauseFlight = FlightPauseDurationOnEffect;
		}
	}

	public override bool CanMix(Chip secondary)
	{
		return originalCollector.CanMix(secondary);
	}

	public override IEnumerator Mix(Chip secondary, Vector2 mixToLocation, bool isSecondary)
	{
		yield return StartCoroutine(originalCollector.Mix(secondary, mixToLocation, isSecondary));
	}

	public override IEnumerator Crush()
	{
		// Falls back to the original crush in five cases: there is no block, the block can't
		// collect this column, or the chip has a MovableBlockerAttribute. It also falls back when
		// a power-up is being created on this slot (the view's Goal equals the slot position) or
		// the power id is neither 0 nor 10.
		bool creatingAPowerupInThisLocation = self.View.Goal != Vector3.zero && self.View.Goal == self.Slot.transform.position;
		bool isCollectableType = self.PowerId == 0 || self.PowerId == 10;
		if (associatedBlock == null || !associatedBlock.CanCollectColumn(self.X) || GetComponent<MovableBlockerAttribute>() != null || creatingAPowerupInThisLocation || !isCollectableType)
		{
			yield return StartCoroutine(originalCollector.Crush());
			yield break;
		}
		// The multiplied value is predicted on the block now and applied only when the visual
		// arrives; localAssociated keeps that block captured for the delayed callbacks.
		int finalValue = self.ApplyMultiplier(value);
		self.Slot.Pause(FoodFightSlotPauseTime);
		FoodFightBlock localAssociated = associatedBlock;
		if (localAssociated)
		{
			localAssociated.PredictDamage(finalValue);
		}
		AudioAssistant.Shot("ChipCrush");
		GameObject replacedVisual = MonoService<ContentAssistant>.Instance.GetPooledItem(FoodFightAnimationAssetName);
		ChipColorBroadcaster broadcaster = replacedVisual.GetComponent<ChipColorBroadcaster>();
		broadcaster.SpriteSortingOffset = 1;
		broadcaster.SpriteLayer = "Foreground";
		// A chip with a base chip takes its look from a temporary base chip instance, which is
		// parented here, hidden, read by the broadcaster and then recycled.
		if (self.BaseChip == null)
		{
			broadcaster.Initialize(self.View);
		}
		else
		{
			GameObject baseChipGO = self.BaseChip.Retrieve();
			baseChipGO.transform.SetParent(self.transform, false);
			Chip baseChip = baseChipGO.GetComponent<Chip>();
			baseChip.View.DestroyVisual();
			broadcaster.Initialize(baseChip.View);
			baseChipGO.Recycle();
		}
		self.View.DestroyVisual();
		replacedVisual.transform.SetParent(self.Slot.transform, false);
		// The total wait before the flight is 0.125 seconds plus PauseFlight.
		yield return new WaitForSeconds(0.125f);
		yield return new WaitForSeconds(PauseFlight);
		if (localAssociated)
		{
			ReferenceValue<bool> triggeredFadeout = new ReferenceValue<bool>(false);
			// Flies along the chip's own x to the block's height and depth. The first delegate
			// fires the FadeOut trigger once the visual is within
			// FoodFightStartFadeoutDistanceToTarget, and the ReferenceValue flag keeps it to one
			// trigger. The second applies the damage and recycles the visual.
			Vector3 targetPosition = new Vector3(self.transform.position.x, localAssociated.transform.position.y, localAssociated.transform.position.z);
			yield return replacedVisual.GetOrAddComponent<VisualCloneChip>().StartCoroutine(replacedVisual.FlyTowardsAtSpeed(targetPosition, 9f, 3f, delegate
			{
				if (!triggeredFadeout.Value && Vector2.Distance(replacedVisual.transform.position, targetPosition) <= FoodFightStartFadeoutDistanceToTarget)
				{
					triggeredFadeout.Value = true;
					replacedVisual.GetComponent<Animator>().SetTrigger("FadeOut");
				}
			}, delegate
			{
				if (localAssociated)
				{
					localAssociated.TakeDamage(finalValue);
				}
				replacedVisual.Recycle();
			}));
		}
		else
		{
			// Without a block, the visual only fades out and no damage is dealt.
			Animator visualAnimator = replacedVisual.GetComponent<Animator>();
			visualAnimator.SetTrigger("FadeOut");
		}
	}
}
