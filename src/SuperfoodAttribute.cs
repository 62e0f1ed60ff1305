/*
 * Plays the mix between a superfood chip and a partner whose PowerId is 8, which the enum below
 * names M5. PerformMix swaps in the M5 effect prefabs when the partner's chipType is "M5" and
 * pauses both slots. It then starts the visual effect, lets TryToEat attach the eating animations
 * to that effect's destruction, and waits for the effect and the shared eating flag before handing
 * off to ActivateCharacterMix.
 */
using System.Collections;
using UnityEngine;

public class SuperfoodAttribute : ChipAttribute
{
	/// <summary>
	/// PowerIds of the special chips, named as their chipType: the power-ups a pattern creates
	/// (MTL 1, M4V 6, M4H 7, M5 8), the superfood the meter spawns (9) and the megafood (90).
	/// </summary>
	public enum ChipType
	{
		MTL = 1,
		M4V = 6,
		M4H = 7,
		M5 = 8,
		SuperFood = 9,
		NorvedexFood = 90
	}

	public GameObject m5MixEffectVertical;

	public GameObject m5BottomMixHorizontal;

	public GameObject m5CrushEffect;

	public override bool CanMix(Chip secondary)
	{
		return (int)secondary.PowerId == 8;
	}

	/// <summary>
	/// Returns a shared flag that PerformMix polls. For partners not typed "M5", both collectors'
	/// eating animations start when the effect's AnimationEvents raises onDestroy; this chip's
	/// collector gets the flag so it can report completion.
	/// </summary>
	private SharedCore.ReferenceValue<bool> TryToEat(Chip secondary, GameObject mixEffect)
	{
		SharedCore.ReferenceValue<bool> completedEating = new SharedCore.ReferenceValue<bool>(true);
		if (secondary.chipType != "M5")
		{
			SharedCore.AnimationEvents component = mixEffect.GetComponentInChildren<SharedCore.AnimationEvents>();
			if (component)
			{
				component.onDestroy += delegate
				{
					SuperfoodCollector partnerCollector = secondary.GetComponent<SuperfoodCollector>();
					if (partnerCollector)
					{
						partnerCollector.StartCoroutine(partnerCollector.MakeCharacterEatFood(false));
					}
					base.Self.GetComponent<SuperfoodCollector>().MakeCharacterEatFoodReferenceComplete(false, completedEating);
				};
			}
		}
		else
		{
			completedEating.Value = true;
		}
		return completedEating;
	}

	protected override IEnumerator PerformMix(Chip secondary, Vector2 mixToLocation)
	{
		if (CanMix(secondary))
		{
			AudioAssistant.Shot("superfood_mix");
			if (secondary.chipType == "M5")
			{
				// These writes replace inherited effect fields and nothing here restores them, so
				// later mixes by this attribute keep the M5 prefabs.
				mixEffectVertical = m5MixEffectVertical;
				mixEffectHorizontal = m5BottomMixHorizontal;
				crushEffect = m5CrushEffect;
			}
			base.Self.Slot.Paused = true;
			secondary.Slot.Paused = true;
			GameObject mixEffect = KickoffVisualMixEffects();
			SharedCore.ReferenceValue<bool> completedEating = TryToEat(secondary, mixEffect);
			yield return StartCoroutine(BlockForEffect(mixEffect));
			// Polls once per frame on the same flag object TryToEat gave the collector.
			while (!completedEating.Value)
			{
				yield return 0;
			}
			TBSessionAssistant.Instance.ActivateCharacterMix(base.Self, secondary, mixPositionMidpoint);
		}
		yield return null;
	}
}
