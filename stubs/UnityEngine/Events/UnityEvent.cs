// Stand-in for UnityEngine (events): UnityEvent with 0-1 arguments and the UnityAction delegates; listeners run in the order added.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	[Serializable]
	public abstract class UnityEventBase
	{
		List<Delegate> calls = new List<Delegate>();

		// For Instantiate: the copy has the same listeners, and listeners added to one later do not reach the other. As the
		// engine does with the inspector's listeners, one on an object of the cloned hierarchy (or a closure over such
		// objects, as the host's inspector listeners are written) calls the object's clone.
		internal UnityEventBase Copy(Dictionary<Object, Object> map)
		{
			var copy = (UnityEventBase)MemberwiseClone();
			copy.calls = calls.Select(d => Remap(d, map)).ToList();
			return copy;
		}

		static Delegate Remap(Delegate d, Dictionary<Object, Object> map)
		{
			var target = d.Target;
			if (target is Object o)
				return map.TryGetValue(o, out var clone) ? d.Method.CreateDelegate(d.GetType(), clone) : d;
			if (target == null || !target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
				return d;
			var closure = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
			foreach (var f in target.GetType().GetFields())
				if (f.GetValue(target) is Object captured && map.TryGetValue(captured, out var capturedClone))
					f.SetValue(closure, capturedClone);
			return d.Method.CreateDelegate(d.GetType(), closure);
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
