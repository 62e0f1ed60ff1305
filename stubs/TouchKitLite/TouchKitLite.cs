// Stand-in for Prime31 TouchKitLite: the live touches of this frame (from Input) and a swipe detector that reports a
// finger travelling past a minimum distance, by its main direction.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	[Flags]
	public enum SwipeDirection { Left = 1, Right = 2, Up = 4, Down = 8, All = Left | Right | Up | Down }

	public class TouchKitLite : MonoBehaviour
	{
		public static TouchKitLite instance { get; private set; }

		// The touches down during this frame.
		public List<Touch> liveTouches
		{
			get
			{
				var list = new List<Touch>();
				for (int i = 0; i < Input.touchCount; i++) list.Add(Input.GetTouch(i));
				return list;
			}
		}

		void Awake() => instance = this;
	}

	public class TKLSwipeDetector : MonoBehaviour
	{
		const float MinimumDistanceCm = 0.5f;

		public SwipeDirection _swipesToDetect = SwipeDirection.All;
		public event Action<SwipeDirection> onSwipeDeteced;

		// Where each finger came down; dropped once its swipe is reported.
		readonly Dictionary<int, Vector2> starts = new Dictionary<int, Vector2>();

		void Update()
		{
			float minimum = MinimumDistanceCm * Screen.dpi / 2.54f;
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				if (touch.phase == TouchPhase.Began) starts[touch.fingerId] = touch.position;
				else if (starts.TryGetValue(touch.fingerId, out var start))
				{
					Vector2 d = touch.position - start;
					if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled) starts.Remove(touch.fingerId);
					if (d.magnitude < minimum) continue;
					starts.Remove(touch.fingerId);
					var direction = Mathf.Abs(d.x) >= Mathf.Abs(d.y) ? (d.x > 0 ? SwipeDirection.Right : SwipeDirection.Left) : (d.y > 0 ? SwipeDirection.Up : SwipeDirection.Down);
					if ((_swipesToDetect & direction) != 0) onSwipeDeteced?.Invoke(direction);
				}
			}
		}
	}
}
