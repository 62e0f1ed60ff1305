using System;
using System.Collections;
using System.Collections.Generic;
using SharedCore;
using UnityEngine;

/// <summary>
/// Board directions (x grows to the right, y grows down, so Bottom is y + 1), picking at random
/// and coroutine waits.
/// </summary>
public static class Utils
{
	public static readonly Side[] FourSides = { Side.Bottom, Side.Left, Side.Top, Side.Right };
	public static readonly Side[] slantedSides = { Side.TopRight, Side.TopLeft, Side.BottomRight, Side.BottomLeft };
	public static readonly Side[] allSides = { Side.Bottom, Side.Left, Side.Top, Side.Right, Side.TopRight, Side.TopLeft, Side.BottomRight, Side.BottomLeft };

	// Indexed by the Side value.
	private static readonly int[] offsetX = { 0, -1, 0, 1, 1, -1, 1, -1 };
	private static readonly int[] offsetY = { 1, 0, -1, 0, -1, -1, 1, 1 };

	// The eight sides clockwise as seen on screen, one step a 45 degree turn.
	private static readonly Side[] clockwise = { Side.Top, Side.TopRight, Side.Right, Side.BottomRight, Side.Bottom, Side.BottomLeft, Side.Left, Side.TopLeft };

	public static int SideOffsetX(this Side side)
	{
		return offsetX[(int)side];
	}

	public static int SideOffsetY(this Side side)
	{
		return offsetY[(int)side];
	}

	public static int2 SideOffset(Side side)
	{
		return new int2(offsetX[(int)side], offsetY[(int)side]);
	}

	/// <summary>
	/// Turns by steps of 45 degrees, clockwise for positive steps: Bottom turned +1 is BottomLeft.
	/// </summary>
	public static Side RotateSide(this Side side, int steps)
	{
		return clockwise[(((Array.IndexOf(clockwise, side) + steps) % 8) + 8) % 8];
	}

	public static Side MirrorSide(this Side side)
	{
		return side.RotateSide(4);
	}

	/// <summary>
	/// The left or right part of a side: TopRight gives Right.
	/// </summary>
	public static Side SideHorizontal(this Side side)
	{
		return side.SideOffsetX() < 0 ? Side.Left : Side.Right;
	}

	/// <summary>
	/// The top or bottom part of a side: TopRight gives Top.
	/// </summary>
	public static Side SideVertical(this Side side)
	{
		return side.SideOffsetY() < 0 ? Side.Top : Side.Bottom;
	}

	/// <summary>
	/// The rotation that turns a downward-pointing arrow to point to the side: Bottom 0, Right 90,
	/// Top 180, Left 270 degrees about z.
	/// </summary>
	public static Vector3 GetDirectionRotation(this Side side)
	{
		return new Vector3(0f, 0f, (4 - Array.IndexOf(clockwise, side) + 8) % 8 * 45f);
	}

	public static int GetTaxicabDistance(int x1, int y1, int x2, int y2)
	{
		return Math.Abs(x1 - x2) + Math.Abs(y1 - y2);
	}

	/// <summary>
	/// An item drawn from the given generator, or from the engine's random without one.
	/// </summary>
	public static T GetRandom<T>(this IList<T> list, RandomGenerator generator = null)
	{
		return list[generator != null ? generator.Range(0, list.Count) : UnityEngine.Random.Range(0, list.Count)];
	}

	/// <summary>
	/// Waits until the condition has held for delay seconds in a row; a frame where it fails
	/// starts the count again. With no delay it ends on the first frame the condition holds.
	/// </summary>
	public static IEnumerator WaitFor(Func<bool> condition, float delay = 0f)
	{
		var held = 0f;
		while (true)
		{
			if (!condition())
			{
				held = 0f;
			}
			else if (held >= delay)
			{
				yield break;
			}
			else
			{
				held += Time.deltaTime;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Waits the given real seconds, whatever the time scale.
	/// </summary>
	public static IEnumerator WaitForRealSeconds(float seconds)
	{
		var end = Time.realtimeSinceStartup + seconds;
		while (Time.realtimeSinceStartup < end)
		{
			yield return null;
		}
	}
}
