/*
 * Sets up touch input and holds the handler that the board calls to swap two chips. Awake keeps
 * the screen from sleeping and adds swipe detection, which is rebroadcast as "OnSwipeGesture" for
 * all directions. Start points SwapHandler at AnimationAssistant.SwapTwoItem. LockSwappingRequest
 * counts nested locks and replaces the handler with a no-op while any lock is held.
 */
using System;
using JetBrains.Annotations;
using Prime31;
using SharedCore;
using UnityEngine;

/// <summary>
/// The goal of this class is to process input, interpret it in the context of the game board, and send it back
/// to the game board to initiate a move. This is where adding new input paradigms will have to happen.
/// </summary>
public class ControlAssistant : MonoService<ControlAssistant>
{
	#region Public Fields.

	/// <summary>
	/// Starts as a no-op, so swaps requested before Start do nothing and the field is never null.
	/// </summary>
	[NotNull]
	public static Action<Chip, Chip> SwapHandler = (_, __) => { };

	/// <summary>
	/// Camera used for input.
	/// </summary>
	public static Camera controlCamera;

	#endregion

	#region Private Fields

	private static Action<Chip, Chip> _currentSwapHandler;

	private static int _lockRequests = 0;

	private TKLSwipeDetector _swipeDetector;


	#endregion

	#region Overrides.

	protected override void Awake()
	{
		base.Awake();
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		gameObject.AddComponent<TouchKitLite>();
		_swipeDetector = gameObject.AddComponent<TKLSwipeDetector>();
		_swipeDetector._swipesToDetect = SwipeDirection.All;
		_swipeDetector.onSwipeDeteced += OnSwipeDetected;
		// AnimationAssistant is forced to exist here because Start reads its instance for the swap
		// handler.
		MonoService<AnimationAssistant>.ForceInitialize();
	}

	private void Start()
	{
		Input.multiTouchEnabled = true;
		SwapHandler = MonoService<AnimationAssistant>.Instance.SwapTwoItem;
		_currentSwapHandler = SwapHandler;
	}
	
	private void Update()
	{
        if (controlCamera == null)
		{
            // Falls back to Camera.current whenever no control camera has been assigned.
            controlCamera = Camera.current;
		}
		UpdateInput();
	}

	#endregion

	private void UpdateInput()
	{
	}

	#region Public Methods.

	public static bool IsTouched()
	{
		return Slot.Selected != null;
	}

	/// <summary>
	/// Zeroes the count, so the unlock that follows drives it to -1, restores the saved handler and
	/// clamps the count back to 0.
	/// </summary>
	public static void ResetSwapLock()
	{
		_lockRequests = 0;
		LockSwappingRequest(false);
	}

	/// <summary>
	/// The real handler is saved only on the 0 to 1 transition, so nested locks do not overwrite it
	/// with the no-op. Example: lock, lock, unlock leaves the count at 1 and swapping still
	/// blocked; the second unlock restores the handler. Extra unlocks clamp the count at 0.
	/// </summary>
	public static void LockSwappingRequest(bool set)
	{
		if (set)
		{
			_lockRequests++;
			if (_lockRequests == 1) {
				_currentSwapHandler = SwapHandler;
				SwapHandler = (_o, _d) => { };
			}
		}
		else
		{
			_lockRequests--;
			if (_lockRequests <= 0)
			{
				SwapHandler = _currentSwapHandler;
				_lockRequests = 0;
			}
		}
	}

	#endregion

	#region Event Handlers

	private void OnSwipeDetected(SwipeDirection direction)
    {
        Messenger.Broadcast<SwipeDirection>("OnSwipeGesture", direction);
    }

	#endregion
}
