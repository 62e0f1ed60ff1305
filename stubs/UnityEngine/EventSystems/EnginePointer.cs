// Stand-in for UnityEngine (event system): the host's pointer feed. Each call reaches the first object, from the target up
// through its parents, that has an active, enabled handler of that kind, and calls every such handler on it (as the engine's event system does);
// an exception in a handler is logged and the frame goes on. A screen point reaches the nearest collider a camera's ray hits there.
using System;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static partial class Engine
	{
		public static bool PointerDown(GameObject target, Vector2 position, PointerEventData.InputButton button = PointerEventData.InputButton.Left) =>
			Send<IPointerDownHandler>(target, Data(position, false, button), (h, d) => h.OnPointerDown(d));
		public static bool PointerUp(GameObject target, Vector2 position, bool dragging = false) =>
			Send<IPointerUpHandler>(target, Data(position, dragging), (h, d) => h.OnPointerUp(d));
		public static bool PointerClick(GameObject target, Vector2 position) =>
			Send<IPointerClickHandler>(target, Data(position, false), (h, d) => h.OnPointerClick(d));
		public static bool PointerEnter(GameObject target, Vector2 position, bool dragging = true) =>
			Send<IPointerEnterHandler>(target, Data(position, dragging), (h, d) => h.OnPointerEnter(d));
		public static bool BeginDrag(GameObject target, Vector2 position) =>
			Send<IBeginDragHandler>(target, Data(position, true), (h, d) => h.OnBeginDrag(d));
		public static bool Drag(GameObject target, Vector2 position) =>
			Send<IDragHandler>(target, Data(position, true), (h, d) => h.OnDrag(d));
		public static bool EndDrag(GameObject target, Vector2 position) =>
			Send<IEndDragHandler>(target, Data(position, true), (h, d) => h.OnEndDrag(d));

		/// <summary>A tap as a person makes it: down, up, then click on the same object. False when nothing took the click.</summary>
		public static bool Tap(GameObject target, Vector2 position)
		{
			PointerDown(target, position);
			PointerUp(target, position);
			return PointerClick(target, position);
		}

		/// <summary>A tap on an object with handlers of its own at the screen's centre; on one without, a tap at its screen point
		/// (through the camera that sees it) on what is there.</summary>
		public static bool Tap(GameObject target)
		{
			if (target == null || Handlers<IEventSystemHandler>(target).Length > 0) return Tap(target, new Vector2(Screen.width / 2f, Screen.height / 2f));
			var camera = Camera.allCameras.OrderByDescending(c => c.depth).FirstOrDefault(c => Sees(c, target));
			if (camera == null) return false;
			Vector2 point = camera.WorldToScreenPoint(target.transform.position);
			return Tap(ObjectAt(point), point);
		}

		static bool Sees(Camera camera, GameObject target)
		{
			var p = camera.WorldToViewportPoint(target.transform.position);
			return (camera.cullingMask & (1 << target.layer)) != 0 && p.z > camera.nearClipPlane && p.x >= 0f && p.x <= 1f && p.y >= 0f && p.y <= 1f;
		}

		/// <summary>The object under a screen point: the nearest collider hit by the ray there of the first camera (highest depth) whose ray hits one.</summary>
		public static GameObject ObjectAt(Vector2 point)
		{
			foreach (var camera in Camera.allCameras.OrderByDescending(c => c.depth))
				if (Physics.Raycast(camera.ScreenPointToRay(point), out var hit, camera.farClipPlane, camera.cullingMask & Physics.DefaultRaycastLayers))
					return hit.collider.gameObject;
			return null;
		}

		static PointerEventData Data(Vector2 position, bool dragging, PointerEventData.InputButton button = PointerEventData.InputButton.Left) =>
			new PointerEventData { position = position, dragging = dragging, button = button };

		static bool Send<T>(GameObject target, PointerEventData data, Action<T, PointerEventData> call) where T : class, IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy) return false;
			var handlers = Handlers<T>(target);
			foreach (var h in handlers) Guard(() => call(h, data));
			return handlers.Length > 0;
		}

		static T[] Handlers<T>(GameObject target) where T : class, IEventSystemHandler
		{
			for (Transform t = target.transform; t != null; t = t.parent)
			{
				var handlers = t.GetComponents<Component>().OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();
				if (handlers.Length > 0) return handlers;
			}
			return new T[0];
		}
	}
}
