// Stand-in for UnityEngine (engine core): Component, Behaviour, MonoBehaviour — lifecycle messages, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component : Object
	{
		[ThreadStatic] static GameObject making;
		GameObject go;

		/// <summary>
		/// A component made with new rather than through Make gets a null game object here, and no
		/// warning is logged, unlike Unity, which warns when a MonoBehaviour is created with new.
		/// </summary>
		public Component() { go = making; making = null; }

		// Creates a component for a game object; the object is known inside the component's constructor.
		internal static Component Make(Type type, GameObject owner)
		{
			making = owner;
			try { return (Component)Activator.CreateInstance(type, true); }
			catch (System.Reflection.TargetInvocationException e) { throw e.InnerException ?? e; }
			finally { making = null; }
		}

		public GameObject gameObject => go;
		public Transform transform => go?.transform;
		public override string name { get => go?.name ?? base.name; set { if (go != null) go.name = value; else base.name = value; } }
		public string tag { get => go.tag; set => go.tag = value; }

		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
		public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, null, options);
	}

	public partial class Behaviour : Component
	{
		internal bool enabled0 = true, awoken, enabledCalled;

		public bool enabled
		{
			get => enabled0;
			set
			{
				if (enabled0 == value || destroyed) return;
				enabled0 = value;
				if (value && gameObject != null && gameObject.activeInHierarchy) CameAlive();
				else if (!value) WentAsleep();
			}
		}
		public bool isActiveAndEnabled => enabled0 && !destroyed && gameObject != null && gameObject.activeInHierarchy;

		internal void CameAlive()
		{
			if (!awoken) { awoken = true; Engine.Register(this); Engine.Message(this, "Awake"); }
			if (enabled0 && !enabledCalled && !destroyed && gameObject.activeInHierarchy) { enabledCalled = true; Engine.Message(this, "OnEnable"); }
		}

		internal void WentAsleep()
		{
			if (enabledCalled) { enabledCalled = false; Engine.Message(this, "OnDisable"); }
			if (!gameObject.activeInHierarchy && this is MonoBehaviour mb) mb.StopAllCoroutines();
		}
	}

	public partial class MonoBehaviour : Behaviour
	{
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}
		public Coroutine StartCoroutine(string methodName)
		{
			var m = Engine.FindMethod(GetType(), methodName, 0);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			return StartCoroutine((IEnumerator)m.Invoke(this, null));
		}
		public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(this, c => c == routine);
		public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(this, c => c.root == routine);
		public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);

		/// <summary>
		/// A method name that matches no method is skipped here without a word, unlike Unity, which
		/// logs an error that the invoked method couldn't be called.
		/// </summary>
		public void Invoke(string methodName, float time) =>
			Engine.Later(Time.time + time, () => { if (this) Engine.CallByName(this, methodName, null); });
	}
}
