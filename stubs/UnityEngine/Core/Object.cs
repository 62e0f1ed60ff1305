// Stand-in for UnityEngine (engine core): Object — identity, names, destruction (destroyed objects equal null), Instantiate, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		static int nextId;
		readonly int id = ++nextId;
		internal bool destroyed;
		string objName;

		public virtual string name { get => objName ?? ""; set => objName = value; }
		public int GetInstanceID() => id;
		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override int GetHashCode() => id;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

		static bool IsNull(Object o) => (object)o == null || o.destroyed;
		public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !IsNull(o);

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			if (t > 0f) Engine.Later(Time.time + t, () => Destroy(obj));
			else Engine.QueueDestroy(obj);
		}
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			var t = go.transform;
			while (t.parent != null) t = t.parent;
			t.gameObject.dontDestroyOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		/// <summary>
		/// Only components on active objects are searched, so asking for GameObject or another
		/// non-component type finds nothing in this stub, unlike Unity, which also returns active
		/// GameObjects.
		/// </summary>
		static Object[] FindObjectsOfType(Type type) =>
			Engine.AllObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components).Where(type.IsInstanceOfType).ToArray();

		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, (position, rotation));
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, (position, rotation));

		static Object Clone(Object original, Transform parent, (Vector3 position, Quaternion rotation)? place)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null)
			{
				// A non-GameObject original is copied shallowly: reference fields and lists stay
				// shared with the original, and the readonly id is copied too, so the copy's
				// GetInstanceID and GetHashCode equal the original's. Unity instead gives a clone
				// its own instance ID and copies its serialized data.
				var copy = (Object)original.MemberwiseClone();
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var rootCopy = CopyHierarchy(go, map);
			rootCopy.name = go.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component c && !(c is Transform))
				{
					CopyFields(c, pair.Value, map, 0);
					if (c is Behaviour b) ((Behaviour)pair.Value).enabled0 = b.enabled0;
					// The engine's clone of an animator is in the original's state (a state is no serialized field here).
					if (c is Animator animator) ((Animator)pair.Value).state = animator.state;
					if (c is Animation animation) ((Animation)pair.Value).CopyClips(animation);
				}
			if (parent != null) rootCopy.transform.SetParent(parent, false);
			else Engine.Created(rootCopy);
			if (place != null) { rootCopy.transform.position = place.Value.position; rootCopy.transform.rotation = place.Value.rotation; }
			rootCopy.Activated(rootCopy.transform.parent == null || rootCopy.transform.parent.gameObject.activeInHierarchy);
			return original is GameObject ? rootCopy : map[original];
		}

		static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map)
		{
			var dst = new GameObject(src.name, src.transform.GetType(), true);
			map[src] = dst;
			map[src.transform] = dst.transform;
			dst.transform.CopyLocal(src.transform);
			dst.activeSelf0 = src.activeSelf;
			dst.tag = src.tag;
			dst.layer = src.layer;
			foreach (var c in src.components)
				if (!(c is Transform)) map[c] = dst.AttachNew(c.GetType());
			foreach (Transform child in src.transform)
				CopyHierarchy(child.gameObject, map).transform.AttachTo(dst.transform);
			return dst;
		}

		// Instantiate copies what the engine would serialize: public or [SerializeField] fields (every field of the
		// stand-ins' own types) of plain values, objects, [Serializable] classes and arrays/lists of them.
		// References into the cloned hierarchy point to the clones; [Serializable] class values are copied deep.
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static FieldInfo[] SerializedFields(Type type)
		{
			if (fieldCache.TryGetValue(type, out var fields)) return fields;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType)
						&& (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly))
						list.Add(f);
			return fieldCache[type] = list.ToArray();
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
				|| t.IsValueType && !t.IsGenericType || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t);
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (var f in SerializedFields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
		}

		static object Copy(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
			if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
			if (value is Events.UnityEventBase listeners) return listeners.Copy(map);
			if (depth > 10) return null;
			var type = value.GetType();
			if (value is Array arr)
			{
				var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(Copy(arr.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (value is IList list && type.IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(type);
				foreach (var item in list) copy.Add(Copy(item, map, depth + 1));
				return copy;
			}
			if (type.Assembly == typeof(Object).Assembly && type.IsValueType) return value;
			var result = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null
				? System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type, true);
			(value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			CopyFields(value, result, map, depth + 1);
			(result as ISerializationCallbackReceiver)?.OnAfterDeserialize();
			return result;
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
