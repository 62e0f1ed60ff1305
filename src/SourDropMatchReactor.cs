using UnityEngine;
using System.Linq;
using SharedCore;
using TMPro;

// Resonsible  what is going when a combine drop is matched
public class SourDropMatchReactor : MatchedChipReactor {

	// Use both uncombined and combined assets if this chip combines with other ones 
	const string CDCPrimaryAssetName = "DropCombinePrimary";
	const string CDCSecondaryAssetName = "DropCombineSecondary";

	public override void DoPostMatchSpawn(Solution solution) {
		// If any chip refuses CanDestroy, no combine happens.
		if (!solution.Chips.Any(chip => !chip.CanDestroy())) {
			CombineForDropChip(solution);
		}
	}

	// Create combined drop chip 
	void CombineForDropChip(Solution solution) {

		// Find a central chip of the solution

		int highestYVal = solution.Chips.Max(combChip => combChip.Y);
		// Example: chips on row 5 at X 2, 3, 4 with values 1, 2, 2 keep X 3 and 4. Index 2 / 2 = 1
		// then selects X 4.
		var highestYChips = solution.Chips.Where(combChip => combChip.Y == highestYVal);
		int highestCVal = highestYChips.Max(combChip => combChip.CollectionValue);

		var highestDropChips = highestYChips.Where(combChip => combChip.CollectionValue == highestCVal)
		.OrderBy(cdt => cdt.X).ToList();

		var target = highestDropChips[highestDropChips.Count() / 2];
		solution.CreatedChipPosition = new int2(target.X, target.Y);

		PerformDropChipCombine(solution, target);
	}
	
	private void PerformDropChipCombine(Solution solution, Chip target) {
		var targetSlot = _chip.Board[target.X, target.Y];
		if (targetSlot) {
			targetSlot.Paused = true;

			// The new chip's color comes from the matched pattern's bit mask.
			var color = (ChipColor)MatchableItem.ConvertBitMaskToInt(solution.MatchedPattern.MatchedBits);
			var newSum = solution.Chips.Sum(combDropChip => combDropChip.CollectionValue);

			Chip dropPiece1 = solution.Chips.FirstOrDefault();

			// get the secondary slot pause and merge duration 
			float secondarySlotPauseDuration = 0;
			// Without a DropChipCollector on the first chip, the defaults are no pause and a 0.25
			// second merge.
			float mergeDuration = 0.25f;
			if(dropPiece1) {
				var dropCollector = dropPiece1.GetComponent<DropChipCollector>();
				if(dropCollector) {
					secondarySlotPauseDuration = dropCollector.SlotPauseDurationAfterMerging;
					mergeDuration = dropCollector.DropCombineMergeDuration;
				}
			}



			AudioAssistant.Shot("drop_combine");
			foreach(var dropPiece in solution.Chips) {
				
				dropPiece.Slot.Pause(secondarySlotPauseDuration);
				dropPiece.Board.StartCoroutine(CreateDropPieceStandIn(CDCSecondaryAssetName, dropPiece)
										.FlyToAndDestroyInTime(target.transform.position, mergeDuration, 3f));

			}

			GameObject dropCreateAnimation = CreateDropPieceStandIn(CDCPrimaryAssetName, target);

			Chip dropCombinableTemporary = dropCreateAnimation.GetComponent<Chip>();
			dropCombinableTemporary.Matchable = MatchableItem.NullMatchable;

			DropCombineChip.MergingCounter++;
			targetSlot.Chip = dropCombinableTemporary;
			targetSlot.Paused = false;
			System.Action<string> groupBehahiorsWhenTargetSlotIsReady = trigger => {
				if(trigger == "continue") {
					var replacingDropChip = _chip.Board.CreateChip(dropCombinableTemporary.X,
						dropCombinableTemporary.Y, color, solution.MatchedPattern.Pattern.PostCollapseChipCreationId, true);
					replacingDropChip.CollectionValue = newSum;

					if(dropCombinableTemporary && dropCombinableTemporary.View) {
						replacingDropChip.View.CloneMovement(dropCombinableTemporary.View);
					}
					dropCreateAnimation.Recycle();
					DropCombineChip.MergingCounter--;
				} else if(trigger == "increment") {
					var countText = dropCreateAnimation.GetComponentInChildren<TextMeshPro>();
					if(countText) {
						countText.text = newSum.ToString();
					}
				}
			};

			var animationEvents = dropCreateAnimation.GetComponentInChildren<AnimationEvents>();
			if(animationEvents) {
				animationEvents.onTrigger += groupBehahiorsWhenTargetSlotIsReady;
			} else {
				// With no animation events, the replacement chip is created immediately.
				groupBehahiorsWhenTargetSlotIsReady("continue");
			}
		}
	}

	/// <summary>
	/// Hides the original visual and places a pooled asset under the board at the chip's position.
	/// The asset's label shows the chip's own value.
	/// </summary>
	GameObject CreateDropPieceStandIn(string assetName, Chip originPiece) {
		originPiece.View.DestroyVisual();
		var go = MonoService<ContentAssistant>.Instance.GetPooledItem(assetName, originPiece.Board.transform);
		go.transform.position = originPiece.transform.position;
		var countText = go.GetComponentInChildren<TextMeshPro>();
		if(countText) {
			countText.text = originPiece.CollectionValue.ToString();
		}
		return go;
	}
}
