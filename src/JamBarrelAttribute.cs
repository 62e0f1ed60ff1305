/*
 * On crush start, subscribes to the barrel's animation events, so a "Spawn" trigger calls
 * CreateUnder with UnderData at the chip's coordinates. The coroutine itself ends after one frame.
 */
using System.Collections;
using SharedCore;
using UnityEngine;

public class JamBarrelAttribute : ChipAttribute {
	public BoardData.UnderData UnderData;

	public override IEnumerator CrushStart(bool crushedByMatch = false) {
		var animationEvents = Self.gameObject.GetComponentInChildren<AnimationEvents>();
		if(animationEvents) {
			animationEvents.onTrigger += trigger => {
				if(trigger == "Spawn") {
					MyBoard.CreateUnder(Self.X, Self.Y, UnderData);
				}
			};
		}
		yield return null;
	}

	public override bool ImplementsCrushStart { get { return true; } }
}
