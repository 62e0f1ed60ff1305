/*
 * Chip attribute that crushes the slots along its row, its column, or both, widened by extraWidth.
 * It fires on crush start, on crush finish, or on a mix with an allowed chip type, as
 * triggerCondition selects. SlotsToAffect builds and caches the slot set around an epicenter kept
 * in parentX and parentY. PerformCrush then fires impulses and starts one CrushAndBroadcast per
 * slot, delayed by its distance from the epicenter. It can also broadcast a score summary, and it
 * holds delayDestruction and Matching on the chip while it runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
	
public class LineBombAttribute : ChipAttribute
{
		public enum ExplosionTiming
		{
				onCrushStart,
				onCrushFinish,
				onMix
		}
		public ExplosionTiming triggerCondition;
		public bool crushRow = false;
		public bool crushColumn = false;
		/// <summary>
		/// Lines added on each side of the epicenter; 1 crushes three rows or columns.
		/// </summary>
		public int extraWidth = 0;
		public float ImpulseForce = 0f;       // Size of impulse explosion [0 - none]
		public float ImpulseDistance = 0f;    // How far impulse explosion should spread [0 - non-spread]
		public float ImpulseDuration = 0.25f; // In case of multiple explosions, tweak this parameter
		public float ImpulseDelayScale = 0f;  // Removal delay scale by distance from explosion center time
	
		/// <summary>
		/// Seconds of delay per slot of distance from the epicenter.
		/// </summary>
		public float CrushByDistanceDelay = 0.05f;
		public float ClearanceEffectLingerDuration = 0.05f; // slot clears will linger for this long on the slot to account for non-teleporting chips
		public float ChipSlotDistanceForLingeringClearance = 0.5f;

		public string mixRequirement;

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
	
		private int parentX = 0;
		private int parentY = 0;
	
		/// <summary>
		/// Waits the distance delay, then up to effectLingerDuration for a non-immune chip to come
		/// within ChipSlotDistanceForLingeringClearance of the slot, measured vertically for row
		/// slots and horizontally for column slots, times the board scale. The slot is crushed only
		/// if it then holds a block, an under layer or such a chip.
		/// </summary>
		private IEnumerator CrushAndBroadcast (KeyValuePair<Slot, bool> slot, EffectMessageData effectData, float delay = -1, float effectLingerDuration = -1)
		{
				if (delay > 0) {
						yield return new WaitForSeconds(delay);
				}
			
				if (effectLingerDuration > 0) {
						float time = 0;
						while (time < effectLingerDuration && !slot.Key.Block && (!slot.Key.Chip || slot.Key.Chip.ChipImmunityCollection.Contains (Self.UniqueId) || Mathf.Abs (slot.Value ? (slot.Key.transform.position.y - slot.Key.Chip.transform.position.y) : (slot.Key.transform.position.x - slot.Key.Chip.transform.position.x)) * slot.Key.Board.Scale > ChipSlotDistanceForLingeringClearance)) {
								time += Time.deltaTime;
								yield return 0;
						}
				}
				if (slot.Key.Block || slot.Key.Under || (slot.Key.Chip && !slot.Key.Chip.ChipImmunityCollection.Contains (Self.UniqueId) && Mathf.Abs (slot.Value ? (slot.Key.transform.position.y - slot.Key.Chip.transform.position.y) : (slot.Key.transform.position.x - slot.Key.Chip.transform.position.x)) * slot.Key.Board.Scale <= ChipSlotDistanceForLingeringClearance)) {
						// With ConsolidateScoreCallout, a chip joins the summary only when its
						// cell is newly marked scored.
						if (ConsolidateScoreCallout && MyBoard.MarkScored (slot.Key.X, slot.Key.Y)) {
								effectData.RegisterAffectedChip (slot.Key.Chip);
						}
						SharedCore.Messenger.Broadcast<int,int> (Board.OnEffect, slot.Key.X, slot.Key.Y);
						MyBoard.Crush (slot.Key.X, slot.Key.Y);
						slot.Key.Pause (ClearedSlotPauseDuration);
				}
		}
	
		private IEnumerator CrushSlotsInList (IDictionary<Slot,bool> slots, EffectMessageData effectData)
		{
				foreach (var slot in slots) {
						if (slot.Key && slot.Key.Chip && slot.Key.Chip.ChipImmunityCollection.Contains (Self.UniqueId)) {
								continue;
						}

						if (OnPreDestroyChipModification != null && slot.Key.Chip) {
								OnPreDestroyChipModification(slot.Key.Chip);
						}
						// Delay uses the larger of the x and y distances, so a slot 3 columns away
						// waits 3 × 0.05 = 0.15 s by default.
						StartCoroutine (CrushAndBroadcast (slot, effectData, Mathf.Max (Mathf.Abs (parentX - slot.Key.X), Mathf.Abs (parentY - slot.Key.Y)) * CrushByDistanceDelay, ClearanceEffectLingerDuration));
				}
				// Waits only for the longest distance delay, not for lingering; Max throws on an
				// empty set.
				yield return new WaitForSeconds (slots.Max (slot => Mathf.Max (Mathf.Abs (parentX - slot.Key.X), Mathf.Abs (parentY - slot.Key.Y))) * CrushByDistanceDelay);
		}
	
		/// <summary>
		/// Maps each slot to true when a row sweep added it and false when a column sweep did.
		/// </summary>
		protected IDictionary<Slot, bool> _slotsToAffect;
	
		public IDictionary<Slot, bool> SlotsToAffect (int x, int y)
		{
				// Built once: later calls return the cached set and ignore new x and y until
				// OnRecycle clears it.
				if (_slotsToAffect == null) {
						parentX = x;
						parentY = y;
						_slotsToAffect = new Dictionary<Slot, bool> ();
						if (crushRow) {
								// Covers y - extraWidth through y + extraWidth, so y 4 with
								// extraWidth 1 gives rows 3, 4 and 5.
								for (int i = y - extraWidth; i < y + (extraWidth + 1); i++) {
										var slots = MyBoard.GetHorizontalSlotsFromEpicenter (x, i, true);
										for (int j = 0; j < slots.Count; j++) {
												if (!_slotsToAffect.ContainsKey (slots [j])) {
														_slotsToAffect.Add (slots [j], true);
												}
										}
								}
						}
						if (crushColumn) {
								for (int i = x - extraWidth; i < x + (extraWidth + 1); i++) {
										var slots = MyBoard.GetVerticalSlotsFromEpicenter (i, y, true);
										for (int j = 0; j < slots.Count; j++) {
												// Slots a row already added keep their true value.
												if (!_slotsToAffect.ContainsKey (slots [j])) {
														_slotsToAffect.Add (slots [j], false);
												}
										}
								}
						}
				}
				return _slotsToAffect;
		}
	
		private IEnumerator PerformCrush (int x, int y)
		{
				// Incremented here and decremented as the last step, bracketing the whole crush.
				Self.delayDestruction++;
				var crushEffect = KickoffVisualCrushEffects (true);
				var slotsToAffect = SlotsToAffect (x, y);
				// The slot set is fixed before this one-frame wait.
				yield return 0;
				Self.Matching = true;
			
				ApplyImpulseFunctions ();
			
				var effectData = new EffectMessageData ();
				yield return StartCoroutine (CrushSlotsInList (slotsToAffect, effectData));

				if (ConsolidateScoreCallout) {
						if (Board.MarkScored (Self)) {
								effectData.RegisterAffectedChip (Self);
						}
						if (Board.MarkScored (MixWith)) {
								effectData.RegisterAffectedChip (MixWith);
						}
						effectData.EffectChip = Self;
						effectData.Position = new Vector2 (parentX, parentY);
						SharedCore.Messenger.Broadcast<Board, EffectMessageData> (Board.OnEffectSummary, MyBoard, effectData);
				}
			
				yield return new WaitForSeconds (0.2f);
				Self.Matching = false;
				yield return StartCoroutine (BlockForEffect (crushEffect));
				Self.delayDestruction--;
		}
	
		public override IEnumerator CrushStart (bool crushedByMatch = false)
		{
				if (ImplementsCrushStart) {
						PauseMixingSlots (MatchedSlotPauseDuration);
						_crushStartOperationsFinished = false;
						yield return StartCoroutine (PerformCrush (Self.X, Self.Y));
						_crushStartOperationsFinished = true;
				}
		}

		public override IEnumerator CrushFinish ()
		{
				if (ImplementsCrushFinish) {
						PauseMixingSlots (MatchedSlotPauseDuration);
						_crushFinishOperationsFinished = false;
						yield return StartCoroutine (PerformCrush (Self.X, Self.Y));
						_crushFinishOperationsFinished = true;
				}
		}

		public override bool CanMix (Chip secondary)
		{
				// Substring test: mixRequirement "AB,CD" accepts type "AB" and also "B"; null or
				// empty accepts none.
				return !string.IsNullOrEmpty (mixRequirement) && mixRequirement.Contains (secondary.chipType);
		}
	
		protected override void PreMix (Chip secondary, Vector2 mixToLocation)
		{
				// Fixes the set at the mix location ahead of PerformMix, so PerformCrush reuses
				// it.
				if (triggerCondition == ExplosionTiming.onMix && CanMix (secondary)) {
						parentX = (int)mixToLocation.x;
						parentY = (int)mixToLocation.y;
						SlotsToAffect (parentX, parentY);
				}
		}
	
		protected override IEnumerator PerformMix (Chip secondary, Vector2 mixToLocation)
		{
				parentX = (int)mixToLocation.x;
				parentY = (int)mixToLocation.y;
				if (triggerCondition == ExplosionTiming.onMix && CanMix (secondary)) {
						yield return StartCoroutine (BlockForEffect (KickoffVisualMixEffects ()));
						yield return StartCoroutine (PerformCrush (parentX, parentY));
				}
				yield return null;
		}
	
		private void ApplyImpulseFunctions ()
		{
				// Nothing happens without a positive force; column impulses center on parentX and
				// row impulses on parentY.
				if (ImpulseForce > 0f) {
						if (crushColumn) {
								MonoService<AnimationAssistant>.Instance.ColumnExplode (parentX, ImpulseDistance, ImpulseForce, ImpulseDelayScale, ImpulseDuration);
						}
						if (crushRow) {
								MonoService<AnimationAssistant>.Instance.RowExplode (parentY, ImpulseDistance, ImpulseForce, ImpulseDelayScale, ImpulseDuration);
						}
				}
		}
	
		public override void OnRecycle ()
		{
				base.OnRecycle ();
				_slotsToAffect = null;
		}
}
