// Stand-in for UnityEngine (engine core): coroutines and what they wait on (yield instructions, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly List<Coroutine> waiters = new List<Coroutine>();
		internal bool done;
		// What the coroutine waits for now, and when it began waiting.
		internal object waitingFor;
		internal int yieldFrame;
		internal bool yieldedAtEndOfFrame;
		internal float resumeAt;
	}

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed partial class WaitForEndOfFrame : YieldInstruction { }
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }

	// Waits while keepWaiting holds; the engine steps it like a nested enumerator, once a frame.
	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed partial class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting => Time.realtimeSinceStartup < until;
	}

	public sealed partial class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public sealed partial class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => predicate();
	}

	// An operation that ends later; the stand-in doing the work calls Finish (or sets progress on the way).
	public partial class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		public float progress { get; set; }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }

		public void Finish()
		{
			if (isDone) return;
			progress = 1f;
			isDone = true;
		}
	}

	public partial class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}
}
