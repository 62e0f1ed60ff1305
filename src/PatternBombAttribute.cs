/*
 * Chip attribute that damages board cells by an editable pattern of DamageBehaviour cells centered
 * on the chip or its mix location. ToggleCoordinate and IncrementCoordinateImpulse edit the
 * pattern, and OnValidate culls cells outside it. SlotsToAffect maps cells to slots once and skips
 * cells whose Reference chain hits an effect blocker. PerformCrush spawns per-cell effects, waits
 * for the main effect, and then crushes and broadcasts each slot. locationX and locationY must be
 * set before SlotsToAffect or KickoffVisualCrushEffects runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// One pattern cell: Location in pattern coordinates, an impulse, Damage from 0 to 2, and
/// Reference, an offset to another cell that must be free of effect blockers.
/// </summary>
[System.Serializable]
public class DamageBehaviour
{
  [SerializeField]
  public Vector2 Location;
  [SerializeField]
  public Vector2 Impulse;
  [SerializeField]
  public Vector2 Reference = Vector2.zero;
  [SerializeField]
  public int Damage = 1;

  public DamageBehaviour(Vector2 location)
  {
    Location = location;
  }
}

public class PatternBombAttribute : ChipAttribute
{
	public enum ExplosionTiming
	{
			onCrushStart,
			onCrushFinish,
			onMix
	}
	public ExplosionTiming triggerCondition;
	public List<DamageBehaviour> damageDetails = new List<DamageBehaviour>();
	public int patternWidth = 5;
	public int patternHeight = 5;

	public GameObject perSquareEffect;
	public GameObject perSquareEffectSecondary;
	public float ImpulseDuration = .25f; // In case of multiple explosions, tweak this parameter
	public float RadialImpulseForce = 0f;  // Size of impulse explosion [0 - none]
	public float RadialImpulseRadius = 0f; // How far impulse explosion should spread [0 - non-spread]
	public float ImpulseDelayScale = 0f;   // Removal delay scale by distance from explosion center time

	public string mixRequirement;

	void CullOutOfBoundsItems ()
  {
    // Bounds are inclusive, so with width 5 a cell at x 5 is kept.
    this.damageDetails = this.damageDetails.Where(v => v.Location.x <= this.patternWidth && v.Location.y <= this.patternHeight).ToList();
  }

  public DamageBehaviour GetDamageBehaviour(int x, int y)
  {
    return this.damageDetails.FirstOrDefault(i => (int)i.Location.x == x && (int)i.Location.y == y);
  }

  /// <summary>
  /// A new cell starts at Damage 1, and later toggles cycle 1, 2, 0, 1. A cell at 0 is removed
  /// unless it has an impulse, in which case it stays with zero damage.
  /// </summary>
  public void ToggleCoordinate(int x, int y)
  {
    var behaviour = this.GetDamageBehaviour(x, y);
    if (behaviour == null)
    {
      this.damageDetails.Add(new DamageBehaviour(new Vector2(x, y)));
      return;
    }

    behaviour.Damage += 1;
    if (behaviour.Damage > 2)
      behaviour.Damage = 0;

    if (behaviour.Damage == 0 && behaviour.Impulse.x == 0 && behaviour.Impulse.y == 0)
    {
      this.damageDetails.Remove(behaviour);
    }
  }

  public void IncrementCoordinateImpulse(int x, int y, Vector2 amount)
  {
    var behaviour = this.GetDamageBehaviour(x, y);
    // Only existing cells get an impulse; unknown coordinates are ignored.
    if (behaviour != null)
      behaviour.Impulse += amount;
  }

  public override bool ImplementsCrushStart {
    get {
      return triggerCondition == ExplosionTiming.onCrushStart;
    }
  }
  public override bool ImplementsCrushFinish {
    get {
      return triggerCondition == ExplosionTiming.onCrushFinish;
    }
  }

  public override IEnumerable<Slot> SlotsToAffect ()
  {
    if (_slotsToAffect == null) {
			_slotBehaviour = new Dictionary<Slot, DamageBehaviour> ();
			_slotsWithImpulse = new Dictionary<Slot, DamageBehaviour> ();
			
			_slotsToAffect = this.damageDetails.
			                 Where(dmg => !Blocked(dmg)).
			                 Select(dmgDet => {
						// With a 5 by 5 pattern the origin is (-2,-2), so cell (2,2) lands on
						// locationX, locationY.
						var slot = MyBoard[
									(int)(this.origin.x + dmgDet.Location.x + locationX),
								               (int)(this.origin.y + dmgDet.Location.y + locationY)
							       ];
    					if (slot) {
								_slotBehaviour[slot] = dmgDet;
						}
						if (slot && dmgDet.Impulse != Vector2.zero) {
								_slotsWithImpulse[slot] = dmgDet;
						}
						// Zero-damage cells still record their behaviour and impulse but are not
						// returned.
						return dmgDet.Damage > 0 ? slot : null;
			}).Where(slot => slot != null).ToList ();
    }

    return _slotsToAffect;
  }

  public Vector2 origin
  {
    get
    {
      // Integer division: width 5 and width 4 both give -2.
      return new Vector2((float)(this.patternWidth / 2), (float)(this.patternHeight / 2)) * -1;
    }
  }

  void OnValidate ()
  {
    this.CullOutOfBoundsItems();
  }

  /// <summary>
  /// Walks the Reference chain, moving to the cell at Location + Reference until Reference is zero
  /// or no cell is found. Each cell after the first is checked for an effect blocker. Example: cell
  /// (4,2) with Reference (-1,0) is blocked if cell (3,2) exists and sits on a blocker.
  /// </summary>
  private bool Blocked (DamageBehaviour behaviour)
  {
		var first = true;
      while (behaviour != null) {
				if (!first) {
						if (MyBoard.EffectBlocker (
                		(int)(this.origin.x + behaviour.Location.x + locationX),
                		(int)(this.origin.y + behaviour.Location.y + locationY)
                		)) {
								return true;
						}
				}
          var nextLocation = behaviour.Location + behaviour.Reference;
					var nextBehaviour = behaviour.Reference == Vector2.zero ? null : this.damageDetails.Find(i => i.Location == nextLocation);
		  behaviour = nextBehaviour;
				first = false;
      }
    return false;
  }

	private IEnumerator PerformCrush ()
	{
		Self.delayDestruction++;
		var crushEffect = KickoffVisualCrushEffects (true);
		Self.Matching = true;

		var effectData = new EffectMessageData ();
		var slotList = SlotsToAffect ();
			
	    foreach (var slot in slotList) {
				var slotBehaviour = _slotBehaviour [slot];
	      if (slotBehaviour.Damage > 0) {
	        // This first pass only pauses occupied slots and spawns effects; crushing waits for
	        // the main effect.
	        if (slot && (slot.Chip || slot.Block || slot.Under)) {
		        	slot.Pause (ClearedSlotPauseDuration);
	        }
					if (slot && !MyBoard.EffectBlocker (slot.X, slot.Y) && slot.Enabled) {
					  	// Uses perSquareEffect when Damage is 1 at the mix position or 2
					  	// elsewhere, or when no secondary prefab is set; otherwise uses the
					  	// secondary.
					  	SpawnEffectPrefab (slotBehaviour.Damage == (selfIsAtMixPosition ? 1 : 2) || !perSquareEffectSecondary ? perSquareEffect : perSquareEffectSecondary, slot.transform.position, null, null);
					}
				}
			}
			yield return StartCoroutine (BlockForEffect (crushEffect));
			foreach (var slot in slotList) {
				// Every affected slot is announced, so listeners such as blockers react even when
				// nothing is crushed here.
				SharedCore.Messenger.Broadcast<int,int> (Board.OnEffect, slot.X, slot.Y);
				if (slot.Chip && !slot.Chip.ChipImmunityCollection.Contains (Self.UniqueId)) {
						if (ConsolidateScoreCallout && MyBoard.MarkScored (slot.X, slot.Y)) {
								effectData.RegisterAffectedChip (slot.Chip);
						}
						if (OnPreDestroyChipModification != null && slot && slot.Chip) {
								OnPreDestroyChipModification(slot.Chip);
						}
	          MyBoard.Crush(slot.X, slot.Y);
	      } else if (slot.Block || slot.Under) {
					MyBoard.Crush (slot.X, slot.Y, false, true);
				}
	    }
		if (ConsolidateScoreCallout) {
				if (Board.MarkScored (Self)) {
						effectData.RegisterAffectedChip (Self);
				}
				if (Board.MarkScored (MixWith)) {
						effectData.RegisterAffectedChip (MixWith);
				}
				effectData.EffectChip = Self;
				effectData.Position = new Vector2 (locationX, locationY);
				SharedCore.Messenger.Broadcast<Board, EffectMessageData> (Board.OnEffectSummary, MyBoard, effectData);
		}
		yield return new WaitForSeconds (.5f);
		Self.Matching = false;
		Self.delayDestruction--;
	}

	public override IEnumerator CrushStart (bool crushedByMatch = false)
	{
	  // Set before the trigger check, so the position is current whenever CrushStart runs,
	  // whatever the trigger.
	  locationX = Self.X;
	  locationY = Self.Y;
		if (ImplementsCrushStart) {
				PauseMixingSlots (MatchedSlotPauseDuration);
				_crushStartOperationsFinished = false;
				yield return StartCoroutine (PerformCrush ());
				_crushStartOperationsFinished = true;
		}
	}

	public override IEnumerator CrushFinish ()
	{
		if (ImplementsCrushFinish) {
				PauseMixingSlots (MatchedSlotPauseDuration);
				_crushFinishOperationsFinished = false;
				yield return StartCoroutine (PerformCrush ());
				_crushFinishOperationsFinished = true;
		}
	}

	public override bool CanMix (Chip secondary)
	{
		return !string.IsNullOrEmpty (mixRequirement) && mixRequirement.Contains (secondary.chipType);
	}

	protected override void PreMix (Chip secondary, Vector2 mixToLocation)
	{
		if (triggerCondition == ExplosionTiming.onMix && CanMix (secondary)) {
			locationX = (int)mixToLocation.x;
			locationY = (int)mixToLocation.y;
			SlotsToAffect();
		}
	}

	protected override IEnumerator PerformMix (Chip secondary, Vector2 mixToLocation)
	{
		if (triggerCondition == ExplosionTiming.onMix && CanMix (secondary)) {
			yield return StartCoroutine (BlockForEffect (KickoffVisualMixEffects ()));
			// The mix location replaces the chip position after the mix visuals end and before the
			// crush.
			locationX = (int)mixToLocation.x;
			locationY = (int)mixToLocation.y;
			secondary.ParentRemove ();
			yield return StartCoroutine (PerformCrush ());
		}
		yield return null;
	}

	public override GameObject KickoffVisualCrushEffects (bool primaryIsInteractedWith = false)
	{
			var ret = base.KickoffVisualCrushEffects (primaryIsInteractedWith);
			// Called at the start of PerformCrush and centered on locationX, locationY.
			if (RadialImpulseForce > 0f) {
				MonoService<AnimationAssistant>.Instance.RadialExplode (new Vector3(locationX, locationY), RadialImpulseRadius, RadialImpulseForce, ImpulseDelayScale, ImpulseDuration);

			}
			return ret;
	}

	protected List<Slot> _slotsToAffect;
	private Dictionary<Slot, DamageBehaviour> _slotBehaviour;
	private Dictionary<Slot, DamageBehaviour> _slotsWithImpulse;
	private int locationX;
	private int locationY;

	public override void OnRecycle ()
	{
			base.OnRecycle ();
			// Clearing the caches makes the next use rebuild them for its own location.
			_slotsToAffect = null;
			_slotBehaviour = null;
			_slotsWithImpulse = null;
	}
}
