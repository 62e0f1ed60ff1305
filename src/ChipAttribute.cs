/*
 * Base behaviour for a chip's crush and mix sequence, kept on pooled chips. Callers can check the
 * Implements flags, run the LockChipDestruction, CrushStart and CrushFinish coroutines, and poll
 * the matching Finished properties, which subclasses clear and set. A mix runs InitializeMix once,
 * then Mix crushes both chips, plays a sound and hands off to PerformMix. The cached slots, pause
 * state and mix positions persist until OnRecycle clears them. The static BlockForEffect and the
 * spawn helpers let subclasses wait on effect prefabs and start them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using SharedCore;

public class ChipAttribute : PooledComponentInterface
{
	/// <summary>
	/// PowerIds of chips that attributes treat specially: Soda is the score bonus chip that the
	/// superfood zap may replace like a plain chip.
	/// </summary>
	public static class EChipAttributes
	{
		public const int Soda = Chip.SpecialId.ScoreBonus;
	}

	[Header("Common Slot Pauses")]
	public float MixedSlotsPauseDuration = 0.5f;
	public float MatchedSlotPauseDuration = 0.5f;
	public float ClearedSlotPauseDuration;
	public bool ConsolidateScoreCallout = true;

	//are considered counter attributes (nought attributes) because of
	//when a type of chip (e.g marshmallow) interacts with another type 
	//or when it scores by itself
	[Header("Other Attributes")]
	public Chip Self;
	public Chip MixWith;
	public bool selfIsAtMixPosition;
	public Vector3 mixPositionMidpoint;
	public Vector3 mixWorldPosition;
	public GameObject mixEffectHorizontal; 
	public GameObject mixEffectVertical;
	public GameObject crushEffect;

	protected ChipColorBroadcaster colorBroadcaster;
	private Slot _selfSlot;
	private Slot _mixSlot;
	private bool _mixInitialized;

	//Called when this Chip is about to be destroyed so that any listeners
	//can safely connect to it and have the valid Chip visual
	public Action<Chip> OnPreDestroyChipModification;

	public virtual bool CountInScore()
	{
		return true;
	}

	public Board MyBoard
	{
		get
		{
			// Falls back to Board.Active when there is no Self or the chip is not in a slot.
			return Self != null && Self.Slot != null ? Self.Slot.Board : Board.Active;
		}
	}

	public Slot selfSlot
	{
		get
		{
			// Cached on first read, so a later move of Self to another slot is not seen until
			// OnRecycle clears the cache.
			if (!_selfSlot) _selfSlot = Self.Slot;
			return _selfSlot;
		}
	}

	public Slot MixSlot 
	{ 
		get 
		{
			// Returns null only when there is neither a mix partner nor a cached slot; once
			// cached, the slot is returned even if MixWith has since become null.
			if(!MixWith && !_mixSlot)
			{
				return null;
			}

			if (!_mixSlot) _mixSlot = MixWith.Slot;
			return _mixSlot;
		} 
	}

	/// <summary>
	/// This timed pause leaves pausedState alone, so UnPauseMixingSlots does not undo it.
	/// </summary>
	public void PauseMixingSlots(float duration)
	{
		if (selfSlot)
		{
			selfSlot.Pause(duration, true);
		}

		if(MixSlot)
		{
			MixSlot.Pause(duration, true);
		}
	}

	protected bool pausedState;

	public void PauseMixingSlots()
	{
		// pausedState makes repeated calls harmless and lets UnPauseMixingSlots clear only the
		// pauses set here.
		if (!pausedState)
		{
			pausedState = true;
			if(selfSlot)
			{
				selfSlot.Paused = true;
			}

			if(MixSlot)
			{
				MixSlot.Paused = true;
			}
		}
	}

	public void UnPauseMixingSlots()
	{
		if(pausedState)
		{
			pausedState = false;
			if(selfSlot)
			{
				selfSlot.Paused = false;
			}

			if(MixSlot)
			{
				MixSlot.Paused = false;
			}
		}
	}


	public virtual bool ImplementsCrushStart 
	{ 
		get 
		{ 
			return false;
		} 
	}

	public virtual bool ImplementChipLockDestruction
	{
		get 
		{ 
			return false;
		} 
	}
	
	public virtual bool ImplementsCrushFinish 
	{ 
		get 
		{
			return false;
		} 
	}

	protected bool _crushStartOperationsFinished;

	public bool CrushStartOperationsFinished
	{
		get 
		{ 
			// A destroyed Unity object compares equal to null, so a destroyed attribute reports
			// itself finished and a caller polling it can move on.
			return _crushStartOperationsFinished || this == null;
		}
	}

	protected bool _chipLockDestructionFinished;

	public bool ChipLockDestructionFinished
	{
		get 
		{ 
			return _chipLockDestructionFinished || this == null;
		}
	}

	public virtual IEnumerable<Slot> SlotsToAffect()
	{
		return Enumerable.Empty<Slot>();
	}

	protected bool _crushFinishOperationsFinished;

	public bool CrushFinishOperationsFinished 
	{
		get 
		{ 
			return _crushFinishOperationsFinished || this == null;
		} 
	}

	public virtual void Awake()
	{
		// Self must be set here before any slot, view or mix member is used.
		Self = GetComponent<Chip>();
	}

	public virtual IEnumerator LockChipDestruction(bool crushedByMatch = false)
	{
		yield return null;
	}

	public virtual IEnumerator CrushStart(bool crushedByMatch = false)
	{
		yield return null;
	}

	public virtual IEnumerator CrushFinish()
	{
		yield return null;
	}

	//Used by mixable ChipAttributes to inform Chips whether this 2 attribute combination
	//is supported for the mixable attribute
	public virtual bool CanMix(Chip secondary)
	{
		return false;
	}

	public void InitializeMix
	(
		Chip secondary, 
		Vector2 mixToLocation
	)
	{
		// Guarded so that Mix can call this after a caller has already initialized the mix; the
		// values from the first call stay.
		if(!_mixInitialized)
		{
			MixWith = secondary;

			if(secondary)
			{
				//for initialization of some things in the "perform mix" block before Mix is called
				mixPositionMidpoint = Vector3.Lerp(selfSlot.transform.position, secondary.Slot.transform.position, 0.5f);
			}
			else
			{
				mixPositionMidpoint = selfSlot.transform.position;
			}

			// With the self slot at (2,5) and mixToLocation (2,5), selfIsAtMixPosition is true and
			// mixWorldPosition is the self slot's position; otherwise mixWorldPosition is the
			// partner slot's position.
			selfIsAtMixPosition = selfSlot.X == mixToLocation.x && selfSlot.Y == mixToLocation.y;
			mixWorldPosition = selfIsAtMixPosition ? selfSlot.transform.position : secondary.Slot.transform.position;
			// Pauses both slots for MixedSlotsPauseDuration, which is half a second by default.
			PauseMixingSlots(MixedSlotsPauseDuration);
			_mixInitialized = true;
		}
	}

	//Semi-Template method for changing chips
	public IEnumerator Mix
	(
		Chip secondary, 
		Vector2 mixToLocation
	)
	{
		InitializeMix(secondary, mixToLocation);
		PreMix(secondary, mixToLocation);
		// Both chips are crushed as if by a match before PerformMix runs; the partner is crushed
		// through Self's slot using its own coordinates.
		Self.Slot.CrushBlock(Self.X, Self.Y, crushedbyMatch: true);
		SharedCore.Messenger.Broadcast(Board.OnBonusChipDestroy, Self);
		
		if(secondary)
		{
			SharedCore.Messenger.Broadcast(Board.OnBonusChipDestroy, secondary);
			Self.Slot.CrushBlock(secondary.X,secondary.Y,crushedbyMatch: true);
		}

		// Two M4 chips play "m4_m4_mix", and an M4 with an MTL in either order plays "m4_mtl_mix".
		// Any other pair plays "m4_create" unless either chip is a CoffeeSack or JamBarrel. A mix
		// with no partner plays no sound.
		if (secondary && secondary.chipType.Contains("M4") && Self.chipType.Contains("M4"))
		{
			AudioAssistant.Shot("m4_m4_mix");
		}
		else if (secondary && secondary.chipType.Contains("M4") && Self.chipType.Contains("MTL"))
		{
			AudioAssistant.Shot("m4_mtl_mix");
		}
		else if (secondary && secondary.chipType.Contains("MTL") && Self.chipType.Contains("M4"))
		{
			AudioAssistant.Shot("m4_mtl_mix");
		}
		else if(secondary)
		{
			bool playGeneric = true;
			if (secondary.chipType.Contains("CoffeeSack") || Self.chipType.Contains("CoffeeSack"))
			{
				playGeneric = false;
			}
			if (secondary.chipType.Contains("JamBarrel") || Self.chipType.Contains("JamBarrel"))
			{
				playGeneric = false;
			}
			if(playGeneric)
			{
				AudioAssistant.Shot("m4_create");
			}
		}

		// Mix ends only when the subclass's PerformMix coroutine ends.
		yield return PerformMix(secondary, mixToLocation);
	}

	protected virtual void PreMix
	(
		Chip secondary, 
		Vector2 mixToLocation
	)
	{
	}

	protected virtual IEnumerator PerformMix
	(
		Chip secondary, 
		Vector2 mixToLocation
	)
	{
		yield return null;
	}

	public static IEnumerator BlockForEffect(GameObject effectGO, float maxBlockTime)
	{
		yield return BlockForEffect(effectGO, null, maxBlockTime);
	}

	/// <summary>
	/// Waits until the effect is destroyed or inactive, until maxBlockTime seconds run out, or
	/// until its AnimationEvents fire a trigger or destroy event, and then calls onDoneCallback. A
	/// null effect calls the callback at once.
	/// </summary>
	public static IEnumerator BlockForEffect(GameObject effectGO, Action onDoneCallback = null, float maxBlockTime = 10)
	{
		if (effectGO)
		{
			ReferenceValue<bool> done = new ReferenceValue<bool>(false);

			var animationEvents = effectGO.GetComponentInChildren<AnimationEvents>();
			if(animationEvents)
			{
				Action reactToUnblock = ()=>
				{
					// done makes the callback run once, whichever comes first: the animation event
					// or the end of the wait loop.
					if(!done.Value)
					{
						done.Value = true;

						if(onDoneCallback != null) onDoneCallback();
					}
				};

				animationEvents.onTrigger += (trigger)=>reactToUnblock();
				animationEvents.onDestroy += reactToUnblock;
			}

			while (effectGO && effectGO.activeSelf && maxBlockTime > 0 && !done.Value)
			{
				// Counts down with Time.smoothDeltaTime, so with the default of 10 the wait ends
				// after about ten seconds of frames.
				maxBlockTime -= Time.smoothDeltaTime;
				yield return null;
			}

			//In case the user didn't implement a trigger, 
			//assume that if it was destroyed we should return anyway.
			if(!done.Value)
			{
				done.Value = true;
				if(onDoneCallback != null) onDoneCallback();
			}
		}
		else if(onDoneCallback != null) onDoneCallback();
	}

	protected GameObject SpawnEffectPrefab
	(
		GameObject effectPrefab, 
		Vector3 position, 
		ChipViewComponent selfViewOverride = null,
		ChipViewComponent mixViewOverride = null
	)
	{
		// When VFX are disabled, returns null and leaves the chip's visual in place.
		if (MonoService<Game>.Instance.disableVFX) return null;

		ChipViewComponent selfView = selfViewOverride ?? Self.View;
		ChipViewComponent mixView = mixViewOverride ? mixViewOverride : MixWith ? MixWith.View : null;

		if(effectPrefab != null)
		{
			// The chip's own visual is removed before the effect takes its place.
			Self.View.DestroyVisual();
			var effectInstance = ObjectPoolManagerExtension.Retrieve(Self.Slot.gameObject, effectPrefab, position);
			// Overwritten by each spawn, so it holds the broadcaster of the last spawned effect,
			// or null if that effect has none.
			colorBroadcaster = effectInstance.GetComponent<ChipColorBroadcaster>();
			if (colorBroadcaster != null)
			{
				//just 1 chip is crushed, no mix
				if (MixWith == null)
				{
					colorBroadcaster.Initialize(selfView);
				}
				else
				{
					//initialize for a mix
					colorBroadcaster.Initialize(selfView, mixView);
				}
			}

			return effectInstance;
		}

		return null;
	}

	///General purpose
	public virtual GameObject KickoffVisualCrushEffects(bool primaryIsInteractedWith = false)
	{
		ChipViewComponent selfView = Self.View;
		ChipViewComponent mixView = MixWith ? MixWith.View : null;

		// When the interacted chip is not the one at the mix position, the two views swap, so the
		// effect's primary view is the partner's.
		if(primaryIsInteractedWith && !selfIsAtMixPosition)
		{
			selfView = mixView;
			mixView = Self.View;
		}

		return SpawnEffectPrefab(crushEffect, 
			MixWith != null ? mixWorldPosition : selfSlot.transform.position, 
			selfViewOverride: selfView, 
			mixViewOverride: mixView);
	}

	// Twostep only
	public virtual GameObject KickoffVisualCrushEffectAroundMidpoint()
	{
		return SpawnEffectPrefab(crushEffect, 
			MixWith != null ? mixPositionMidpoint : selfSlot.transform.position);
	}

	protected virtual GameObject KickoffVisualMixEffects()
	{
		GameObject mixEffectGO = null;
		if(MixWith)
		{
			// Chips at X 2 and 3 give a horizontal effect with the left chip's view as the base.
			// Chips in the same column compare Y instead, and the chip with the smaller Y becomes
			// the base.
			var isHorizontal = Self.X != MixWith.X;
			//determine the more left/top chip to use as the base chipview
			//for the visuals
			var visualBase = 
				isHorizontal ? 
				Self.X < MixWith.X ?
				Self.View :
				MixWith.View
				:
				Self.Y < MixWith.Y ?
				Self.View :
				MixWith.View;

			var visualSecondary = visualBase == Self.View ? MixWith.View : Self.View;

			mixEffectGO = SpawnEffectPrefab(isHorizontal ? mixEffectHorizontal : mixEffectVertical, mixPositionMidpoint, visualBase, visualSecondary);
			// Once the effect is spawned, both visuals are removed and both views move to the
			// midpoint.
			Self.View.DestroyVisual();
			MixWith.View.DestroyVisual();

			Self.View.transform.position = mixPositionMidpoint;
			MixWith.View.transform.position = mixPositionMidpoint;
		}

		return mixEffectGO;
	}

	public virtual int Score()
	{
		return 0;
	}

	public override void OnRetrieve()
	{
		// Set on retrieval so a fresh chip does not hold up callers polling these two properties.
		_crushStartOperationsFinished = true;
		_crushFinishOperationsFinished = true;
	}

	public override void OnRecycle()
	{
		// Unpausing first, while the slot caches and pausedState still hold, releases any pause
		// set by PauseMixingSlots(); the fields are reset afterward.
		UnPauseMixingSlots();
		_crushStartOperationsFinished = true;
		_crushFinishOperationsFinished = true;
		selfIsAtMixPosition = false;
		mixWorldPosition = Vector3.zero;
		mixPositionMidpoint = Vector3.zero;
		_mixSlot = null;
		MixWith = null;
		OnPreDestroyChipModification = null;
		pausedState = false;
		_selfSlot = null;
		_mixInitialized = false;
	}
}
