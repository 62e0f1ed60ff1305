/*
 * Gives each cloud's animator a random speed between 0.7 and 1, so the animations drift apart.
 */
using UnityEngine;

public class Cloud : MonoBehaviour {

	void Start () {
		Animator anim = GetComponentInChildren<Animator>();
		
		if(anim != null)
			anim.speed = Random.Range(0.7f, 1f);
	}
}
