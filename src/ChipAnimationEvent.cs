/*
 * Animation event hooks: cross-fade a named clip, or destroy this object.
 */
using UnityEngine;

public class ChipAnimationEvent : MonoBehaviour {
	void PlayAnimation(string name) {
		GetComponent<Animation>().CrossFade(name, 0.2f);
	}

	void DestroySelf() {
		Destroy(gameObject);
	}
}
