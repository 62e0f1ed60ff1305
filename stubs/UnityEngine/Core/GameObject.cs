// Stand-in for UnityEngine (engine core): GameObject — components, active state, Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf0 = true;
		internal bool dontDestroyOnLoad, isAsset;
		Transform tr;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, typeof(Transform), false) { Engine.Created(this); }
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (var t in components) AddComponent(t);
		}
		// A bare object: a transform of the given type and nothing else; not yet among the roots.
		internal GameObject(string name, Type transformType, bool clone)
		{
			this.name = name;
			tr = (Transform)Component.Make(transformType, this);
			components.Add(tr);
		}

		public Transform transform => tr;
		public GameObject gameObject => this;
		/// <summary>
		/// Any tag is accepted in this stub, unlike Unity, which throws when the tag is not defined
		/// in the Tag Manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is accepted in this stub, while Unity limits layers to 0 through 31 and reports
		/// an error for others.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf => activeSelf0;
		public bool activeInHierarchy => activeSelf0 && !destroyed && !isAsset && (tr.parent == null || tr.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (value == activeSelf0 || destroyed) return;
			bool was = activeInHierarchy;
			activeSelf0 = value;
			if (activeInHierarchy != was) { if (was) Deactivated(); else Activated(true); }
		}

		// Brings the object and its active children to life: Awake once, OnEnable for enabled behaviours.
		internal void Activated(bool parentActive)
		{
			if (!parentActive || !activeSelf0 || destroyed) return;
			foreach (var c in components.ToArray())
				if (c is Behaviour b && !b.destroyed && b.gameObject == this) b.CameAlive();
			foreach (var child in tr.children.ToArray())
				if (child.gameObject.tr == child) child.gameObject.Activated(activeInHierarchy);
		}

		internal void Deactivated()
		{
			foreach (var c in components.ToArray())
				if (c is Behaviour b) b.WentAsleep();
			foreach (var child in tr.children.ToArray())
				if (child.gameObject.activeSelf0) child.gameObject.Deactivated();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.type) == null) AddComponent(req.type);
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type.IsInstanceOfType(tr)) return tr;
				var old = tr;
				tr = (Transform)Component.Make(type, this);
				tr.TakeOver(old);
				components[0] = tr;
				old.destroyed = true;
				return tr;
			}
			var c = Component.Make(type, this);
			components.Add(c);
			if (c is Behaviour b && activeInHierarchy) b.CameAlive();
			return c;
		}
		// Attaches a component without waking it (for Instantiate).
		internal Component AttachNew(Type type)
		{
			var c = Component.Make(type, this);
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		internal Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)InChildren(typeof(T), includeInactive).FirstOrDefault();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		public T GetComponentInParent<T>() => (T)(object)InParents(typeof(T)).FirstOrDefault();

		internal IEnumerable<Component> InChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) yield break;
			foreach (var c in components)
				if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
			foreach (var child in tr.children.ToArray())
				foreach (var c in child.gameObject.InChildren(type, includeInactive)) yield return c;
		}

		internal IEnumerable<Component> InParents(Type type)
		{
			for (var t = tr; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy)
					foreach (var c in t.gameObject.components)
						if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
		}

		public static GameObject Find(string name)
		{
			var parts = name.Split('/');
			bool rootOnly = name.StartsWith("/");
			var candidates = rootOnly ? Engine.Roots.ToList() : Engine.AllObjects();
			string first = parts[rootOnly ? 1 : 0], rest = string.Join("/", parts.Skip(rootOnly ? 2 : 1));
			foreach (var go in candidates)
			{
				if (go.name != first || !go.activeInHierarchy) continue;
				var found = rest.Length == 0 ? go.transform : go.transform.Find(rest);
				if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
			}
			return null;
		}

		internal void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (var c in components.ToArray())
				if (c is MonoBehaviour mb && !mb.destroyed)
					received |= Engine.CallByName(mb, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
