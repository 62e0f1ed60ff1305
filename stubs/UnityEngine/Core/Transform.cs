// Stand-in for UnityEngine (engine core): Transform and RectTransform — hierarchy, sibling order, local/world placement.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		internal Transform parent0;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 localPos, localScl = Vector3.one;
		Quaternion localRot = Quaternion.identity;

		public Vector3 localPosition { get => localPos; set => localPos = value; }
		public Quaternion localRotation { get => localRot; set => localRot = value; }
		public Vector3 localScale { get => localScl; set => localScl = value; }
		public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => parent0 == null ? localPos : parent0.TransformPoint(localPos);
			set => localPos = parent0 == null ? value : parent0.InverseTransformPoint(value);
		}
		public Quaternion rotation
		{
			get => parent0 == null ? localRot : parent0.rotation * localRot;
			set => localRot = parent0 == null ? value : Quaternion.Inverse(parent0.rotation) * value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => parent0 == null ? localScl : Vector3.Scale(parent0.lossyScale, localScl);
		/// <summary>
		/// The forward setter turns the shortest way from Vector3.forward, so the roll about the
		/// new forward is not kept level. Unity sets the rotation from Quaternion.LookRotation with
		/// world up instead.
		/// </summary>
		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.FromToRotation(Vector3.forward, value); }
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
		public Vector3 right => rotation * Vector3.right;

		public void Translate(Vector3 translation) => localPos += parent0 == null ? rotation * translation
			: parent0.InverseTransformDirection(rotation * translation);
		public void Rotate(Vector3 eulers) => localRot = localRot * Quaternion.Euler(eulers);
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
		/// <summary>
		/// The axis goes to AxisAngle as given and is not normalized, so only a unit axis gives a
		/// pure rotation. Unity's result does not depend on the axis length.
		/// </summary>
		public void Rotate(Vector3 axis, float angle, Space relativeTo) => rotation = relativeTo == Space.World
			? Quaternion.AxisAngle(axis, angle) * rotation : rotation * Quaternion.AxisAngle(axis, angle);

		public Vector3 TransformPoint(Vector3 p)
		{
			for (var t = this; t != null; t = t.parent0) p = t.localRot * Vector3.Scale(t.localScl, p) + t.localPos;
			return p;
		}
		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			if (parent0 != null) p = parent0.InverseTransformPoint(p);
			return Divide(Quaternion.Inverse(localRot) * (p - localPos), localScl);
		}
		internal Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		static Vector3 Divide(Vector3 v, Vector3 s) => new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

		public Transform parent { get => parent0; set => SetParent(value, true); }
		public void SetParent(Transform parent) => SetParent(parent, true);
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parent0) return;
			for (var t = newParent; t != null; t = t.parent0)
				if (t == this) { Debug.LogError("Can't set a transform as a child of itself."); return; }
			bool was = gameObject.activeInHierarchy;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			AttachTo(newParent);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				var ps = parent0 == null ? Vector3.one : parent0.lossyScale;
				localScl = Divide(scale, ps);
			}
			bool now = gameObject.activeInHierarchy;
			if (was && !now) gameObject.Deactivated();
			else if (!was && now) gameObject.Activated(true);
		}
		// Moves the transform under another parent (or to the roots) without touching its local values.
		internal void AttachTo(Transform newParent)
		{
			if (parent0 != null) parent0.children.Remove(this);
			else Engine.RemoveRoot(gameObject);
			parent0 = newParent == null || newParent.destroyed ? null : newParent;
			if (parent0 != null) parent0.children.Add(this);
			else Engine.AddRoot(gameObject);
		}
		internal void CopyLocal(Transform src)
		{
			localPos = src.localPos; localRot = src.localRot; localScl = src.localScl;
		}
		// A new transform of another kind (RectTransform) takes the place of this one.
		internal virtual void TakeOver(Transform old)
		{
			CopyLocal(old);
			parent0 = old.parent0;
			if (parent0 != null) parent0.children[parent0.children.IndexOf(old)] = this;
			children.AddRange(old.children);
			foreach (var c in children) c.parent0 = this;
			old.children.Clear();
		}

		List<Transform> Siblings => parent0 != null ? parent0.children : Engine.rootList;
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public int GetSiblingIndex() => Siblings.IndexOf(this);
		public void SetSiblingIndex(int index)
		{
			var list = Siblings;
			list.Remove(this);
			list.Insert(Mathf.Clamp(index, 0, list.Count), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(Siblings.Count);

		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string n) => Find(n);

		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
	}

	public partial class RectTransform : Transform
	{
		internal Vector2 pivot0 = new Vector2(0.5f, 0.5f);
		Vector2 anchorMin0 = new Vector2(0.5f, 0.5f), anchorMax0 = new Vector2(0.5f, 0.5f), size = new Vector2(100, 100);

		Rect ParentRect => parent0 is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);
		// The point in the parent the anchored position is measured from.
		Vector2 AnchorReference
		{
			get
			{
				var pr = ParentRect;
				Vector2 min = pr.position + Vector2.Scale(pr.size, anchorMin0), max = pr.position + Vector2.Scale(pr.size, anchorMax0);
				return min + Vector2.Scale(max - min, pivot0);
			}
		}

		public Vector2 anchorMin { get => anchorMin0; set => anchorMin0 = value; }
		public Vector2 anchorMax { get => anchorMax0; set => anchorMax0 = value; }
		public Vector2 sizeDelta { get => size; set => size = value; }
		public Vector2 anchoredPosition
		{
			get => (Vector2)localPosition - AnchorReference;
			set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
		}
		public Rect rect
		{
			get
			{
				var full = Vector2.Scale(ParentRect.size, anchorMax0 - anchorMin0) + size;
				return new Rect(-pivot0.x * full.x, -pivot0.y * full.y, full.x, full.y);
			}
		}
		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(size, pivot0);
			set
			{
				var d = value - offsetMin;
				size -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - pivot0);
			}
		}
		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(size, Vector2.one - pivot0);
			set
			{
				var d = value - offsetMax;
				size += d;
				anchoredPosition += Vector2.Scale(d, pivot0);
			}
		}

		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			var r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y));
			fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height));
			fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height));
			fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y));
		}
	}
	public enum Space { World, Self }
}
