/*
 * Before running the base crush, picks the first child's animator. It also listens for a
 * "Continue" animation trigger, which unpauses the chip's slot once, guarded by _crushUnpaused.
 */
using System.Collections;
using SharedCore;
using UnityEngine;

public class JamBarrelCollector : ChipCollector {
	public override IEnumerator Crush() {
		Animator = transform.GetChild(0).GetComponentInChildren<Animator>();
		var animationEvents = self.gameObject.GetComponentInChildren<AnimationEvents>();
		if(animationEvents) {
			animationEvents.onTrigger += trigger => {
				if(!_crushUnpaused.Value && trigger == "Continue") {
					_crushUnpaused.Value = true;
					self.Slot.Paused = false;
				}
			};
		}
		yield return base.Crush();
	}
}
