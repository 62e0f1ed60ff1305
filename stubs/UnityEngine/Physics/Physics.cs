// Stand-in for UnityEngine (physics): box colliders and ray casts against them, done geometrically on each enabled collider's
// world box (position and scale of its object; rotation is not applied). Layers named by the game get the next free index.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				var s = transform.lossyScale;
				var world = Vector3.Scale(size, s);
				return new Bounds(transform.position + Vector3.Scale(center, s), new Vector3(Mathf.Abs(world.x), Mathf.Abs(world.y), Mathf.Abs(world.z)));
			}
		}
	}

	public class BoxCollider2D : Behaviour
	{
		public Vector2 size { get; set; } = Vector2.one;
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Transform transform => collider?.transform;
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public static class LayerMask
	{
		static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

		// Builtin layers keep their numbers; a project layer gets the next free one from 8 the first time it is named.
		public static int NameToLayer(string layerName)
		{
			int i = names.IndexOf(layerName);
			if (i >= 0) return i;
			if (string.IsNullOrEmpty(layerName) || names.Count >= 32) return -1;
			while (names.Count < 8) names.Add(null);
			names.Add(layerName);
			return names.Count - 1;
		}
	}

	public static class SortingLayer
	{
		static readonly List<string> names = new List<string> { "Default" };

		// Sorting layers get ids in the order they are first named; "Default" is 0.
		public static int NameToID(string name)
		{
			if (name == null) return 0;
			int i = names.IndexOf(name);
			if (i < 0) { names.Add(name); i = names.Count - 1; }
			return i;
		}

		internal static string IDToName(int id) => id >= 0 && id < names.Count ? names[id] : "";
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = Cast(ray.origin, ray.direction, maxDistance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
			return hitInfo.collider != null;
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) =>
			Cast(origin, direction, maxDistance, DefaultRaycastLayers).ToArray();

		static IEnumerable<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
		{
			direction = direction.normalized;
			foreach (var c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (Enter(c.bounds, origin, direction, out float d) && d <= maxDistance)
					yield return new RaycastHit { collider = c, distance = d, point = origin + direction * d };
			}
		}

		// Slab test: the distance along the ray at which it enters the box (0 when it starts inside).
		static bool Enter(Bounds b, Vector3 o, Vector3 dir, out float distance)
		{
			float near = 0f, far = float.PositiveInfinity;
			for (int axis = 0; axis < 3; axis++)
			{
				float min = b.min[axis], max = b.max[axis], p = o[axis], v = dir[axis];
				if (Mathf.Abs(v) < 1e-9f)
				{
					if (p < min || p > max) { distance = 0f; return false; }
					continue;
				}
				float t1 = (min - p) / v, t2 = (max - p) / v;
				if (t1 > t2) (t1, t2) = (t2, t1);
				near = Mathf.Max(near, t1);
				far = Mathf.Min(far, t2);
				if (near > far) { distance = 0f; return false; }
			}
			distance = near;
			return true;
		}
	}
}
