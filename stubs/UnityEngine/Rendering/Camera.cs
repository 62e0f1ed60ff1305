// Stand-in for UnityEngine (rendering): cameras with the point conversions done as plain projection maths from the camera's
// transform (orthographic by its size, perspective by its field of view) over the whole Screen; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public struct Plane
	{
		Vector3 normal;
		float distance;

		public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }

		// False when the ray runs parallel to the plane or points away from it.
		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, normal);
			if (System.Math.Abs(along) < 1e-6f) { enter = 0f; return false; }
			enter = -(Vector3.Dot(ray.origin, normal) + distance) / along;
			return enter > 0f;
		}
	}

	public struct Ray
	{
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
		public Vector3 origin { get; }
		public Vector3 direction { get; }
		public Vector3 GetPoint(float distance) => origin + direction * distance;
	}

	public class Camera : Behaviour
	{
		static readonly List<Camera> cameras = new List<Camera>();

		public Camera() { cameras.Add(this); }

		static IEnumerable<Camera> Live() { cameras.RemoveAll(c => c == null); return cameras.Where(c => c.isActiveAndEnabled); }

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main => Live().FirstOrDefault(c => c.tag == "MainCamera");
		// Only set while a camera renders, which never happens here.
		public static Camera current => null;
		public static Camera[] allCameras => Live().ToArray();
		public static int allCamerasCount => Live().Count();

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public float depth { get; set; }

		float Aspect => Screen.height == 0 ? 1f : (float)Screen.width / Screen.height;
		// Half the view's height at a distance in front of the camera.
		float HalfHeight(float distance) => orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

		public Vector3 ViewportToWorldPoint(Vector3 p)
		{
			float h = HalfHeight(p.z);
			var t = transform;
			return t.position + t.forward * p.z + t.right * ((p.x - 0.5f) * 2f * h * Aspect) + t.up * ((p.y - 0.5f) * 2f * h);
		}

		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			var t = transform;
			var d = p - t.position;
			float z = Vector3.Dot(d, t.forward);
			float h = HalfHeight(z);
			if (h == 0f) return new Vector3(0.5f, 0.5f, z);
			return new Vector3(Vector3.Dot(d, t.right) / (2f * h * Aspect) + 0.5f, Vector3.Dot(d, t.up) / (2f * h) + 0.5f, z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
		public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * Screen.width, p.y * Screen.height, p.z);
		public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
		public Vector3 WorldToScreenPoint(Vector3 p) => ViewportToScreenPoint(WorldToViewportPoint(p));

		public Ray ViewportPointToRay(Vector3 p)
		{
			if (orthographic) return new Ray(ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.forward);
			return new Ray(transform.position, ViewportToWorldPoint(new Vector3(p.x, p.y, 1f)) - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 p) => ViewportPointToRay(ScreenToViewportPoint(p));
	}
}
