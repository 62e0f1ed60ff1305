/*
 * Keeps one transform aligned with another on the chosen axes during LateUpdate, which runs after
 * Update has moved objects that frame. With followOtherObject set, this object takes otherObject's
 * position; otherwise it moves otherObject to match this one. The distance between them at Start
 * is kept unless ignoreStartOffset is set.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour {
	
	public bool followX = true;
	public bool followY = true;
	public bool followZ = true;
	
	public bool ignoreStartOffset;
	public bool followOtherObject = true;
	
	public Transform otherObject;
	Vector3 offset;
	
	void Start() {
		if (!followOtherObject) {
			offset = otherObject.position - transform.position;
		} else {
			offset = transform.position - otherObject.position;
		}
	}
	
	void LateUpdate () {
		Vector3 target;
		
		if (followOtherObject) {
			// Subtracting the offset and adding it back later means followed axes end up at the
			// other position plus the start offset, and unfollowed axes keep their current value.
			target = ignoreStartOffset ? transform.position : transform.position - offset;
			if (followX) {
				target.x = otherObject.position.x;
			}
			
			if (followY) {
				target.y = otherObject.position.y;
			}
			
			if (followZ) {
				target.z = otherObject.position.z;
			}
			
			if (ignoreStartOffset) {
				transform.position = target;
			} else {
				transform.position = target + offset;
			}
			
		} else {
			target = ignoreStartOffset ? otherObject.position : otherObject.position - offset;
			if (followX) {
				target.x = transform.position.x;
			}
			
			if (followY) {
				target.y = transform.position.y;
			}
			
			if (followZ) {
				target.z = transform.position.z;
			}
			
			if (ignoreStartOffset) {
				otherObject.position = target;
			} else {
				otherObject.position = target + offset;
			}
		}
	}
	
}
