// Stand-in for UnityEngine (events): UnityEvent with 0-1 arguments and the UnityAction delegates; listeners run in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		List<Delegate> calls = new List<Delegate>();

		// For Instantiate: the copy has the same listeners, and listeners added to one later do not reach the other; a
		// listener that is a method of an object copied along calls that method on the copy (as the engine's
		// persistent calls do).
		internal UnityEventBase Copy(Func<object, object> copied)
		{
			var copy = (UnityEventBase)MemberwiseClone();
			copy.calls = calls.ConvertAll(d => d.Target == null || copied(d.Target) == d.Target ? d : Delegate.CreateDelegate(d.GetType(), copied(d.Target), d.Method));
			return copy;
		}

		public void RemoveAllListeners() { calls.Clear(); }

		protected void Add(Delegate d) { if (d != null) calls.Add(d); }

		protected void Remove(Delegate d) { calls.Remove(d); }

		// A copy is run, so listeners may add or remove listeners while the event runs.
		protected Delegate[] Snapshot() { return calls.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }

		public void Invoke()
		{
			foreach (UnityAction a in Snapshot()) a();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> a in Snapshot()) a(arg0);
		}
	}
}
