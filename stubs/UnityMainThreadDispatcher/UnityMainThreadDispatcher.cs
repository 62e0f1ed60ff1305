// Stand-in for UnityMainThreadDispatcher: routines queued from any thread start on the main thread in the
// dispatcher's next Update.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
	static UnityMainThreadDispatcher instance;
	readonly Queue<IEnumerator> queue = new Queue<IEnumerator>();

	public static UnityMainThreadDispatcher Instance()
	{
		if (!instance) throw new InvalidOperationException("There is no UnityMainThreadDispatcher in the scene.");
		return instance;
	}

	void Awake() => instance = this;

	void OnDestroy()
	{
		if (instance == this) instance = null;
	}

	public void Enqueue(IEnumerator action)
	{
		lock (queue) queue.Enqueue(action);
	}

	void Update()
	{
		IEnumerator[] due;
		lock (queue) { due = queue.ToArray(); queue.Clear(); }
		foreach (var routine in due) StartCoroutine(routine);
	}
}
