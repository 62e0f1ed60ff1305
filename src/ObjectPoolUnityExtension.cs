/*
 * Extension methods that return a GameObject to its pool through its PooledObject component,
 * destroying it when it has none.
 */
using UnityEngine;

public static class ObjectPoolUnityExtension
{
	public static void Recycle(this GameObject subject) {
		var pooledObject = subject.GetComponent<PooledObject>();
		if(pooledObject) {
			pooledObject.Recycle();
		}
		else {
			Object.Destroy(subject);
		}
	}

	public static void RecycleChildren (this GameObject self) {
		self.transform.KillChildren();
	}

	public static void RecycleChildren (this Transform self) {
		self.transform.KillChildren();
	}
}
