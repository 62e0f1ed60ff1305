// Stand-in for UnityEngine (input): keys, mouse buttons and touches as the host feeds them. What the host feeds before a
// frame is what that frame's code sees; a pressed key or button is down (and held) for that one frame, a touch lasts that frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Escape = 27, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54,
		B = 98, U = 117, X = 120, Z = 122
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), pendingKeys = new HashSet<KeyCode>();
		internal static readonly HashSet<int> buttons = new HashSet<int>(), pendingButtons = new HashSet<int>();
		internal static readonly List<Touch> touches = new List<Touch>(), pendingTouches = new List<Touch>();

		static Input()
		{
			Engine.FrameStarted += () =>
			{
				Move(pendingKeys, keys);
				Move(pendingButtons, buttons);
				touches.Clear(); touches.AddRange(pendingTouches); pendingTouches.Clear();
			};
			Engine.Resetting += () =>
			{
				keys.Clear(); pendingKeys.Clear(); buttons.Clear(); pendingButtons.Clear(); touches.Clear(); pendingTouches.Clear();
			};
		}

		static void Move<T>(HashSet<T> from, HashSet<T> to) { to.Clear(); to.UnionWith(from); from.Clear(); }

		public static bool multiTouchEnabled { get; set; } = true;
		public static bool GetKey(KeyCode key) => keys.Contains(key);
		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
		public static bool GetMouseButtonDown(int button) => buttons.Contains(button);
		public static int touchCount => touches.Count;
		public static Touch GetTouch(int index) => touches[index];
	}

	public static partial class Engine
	{
		/// <summary>Host feed: the key goes down during the next frame.</summary>
		public static void PressKey(KeyCode key) { HookInput(); Input.pendingKeys.Add(key); }
		/// <summary>Host feed: the mouse button (0 left) goes down during the next frame.</summary>
		public static void PressMouseButton(int button) { HookInput(); Input.pendingButtons.Add(button); }
		/// <summary>Host feed: a finger at a screen position in the given phase during the next frame.</summary>
		public static void Touch(Vector2 position, TouchPhase phase)
		{
			HookInput();
			Input.pendingTouches.Add(new UnityEngine.Touch { fingerId = Input.pendingTouches.Count, position = position, phase = phase });
		}

		// Makes sure Input is hooked to the frames before anything is fed.
		static void HookInput() { _ = Input.touchCount; }
	}
}
