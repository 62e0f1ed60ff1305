using System.Collections.Generic;
using UnityEngine;

namespace SharedCore
{
	/// <summary>
	/// Blends between two numbers with an easing shape, and small plane-geometry helpers. The
	/// fraction is taken in 0..1; strength is the power of the curve (1 gives a straight Mix and
	/// quadratic eased forms).
	/// </summary>
	public static class MathExtensions
	{
		/// <summary>from at 0, to at 1, along percent raised to strength.</summary>
		public static float Mix(this float from, float to, float percent, float strength = 1)
		{
			return from + (to - from) * Mathf.Pow(Mathf.Clamp01(percent), strength);
		}

		/// <summary>Starts slowly and speeds up towards to.</summary>
		public static float MixIn(this float from, float to, float percent, float strength = 1)
		{
			return from + (to - from) * Mathf.Pow(Mathf.Clamp01(percent), 1 + strength);
		}

		/// <summary>Starts fast and slows down towards to.</summary>
		public static float MixOut(this float from, float to, float percent, float strength = 1)
		{
			return from + (to - from) * (1 - Mathf.Pow(1 - Mathf.Clamp01(percent), 1 + strength));
		}

		/// <summary>Eases in over the first half and out over the second; halfway is the midpoint.</summary>
		public static float MixInOut(this float from, float to, float percent, float strength = 1)
		{
			float t = Mathf.Clamp01(percent);
			float eased = t < 0.5f ? 0.5f * Mathf.Pow(2 * t, 1 + strength) : 1 - 0.5f * Mathf.Pow(2 - 2 * t, 1 + strength);
			return from + (to - from) * eased;
		}

		/// <summary>The average of the points; the origin when there are none.</summary>
		public static Vector2 CenterOfCoordinates(List<Vector2> points)
		{
			Vector2 sum = Vector2.zero;
			foreach (var point in points)
			{
				sum += point;
			}
			return points.Count == 0 ? sum : sum / points.Count;
		}

		/// <summary>
		/// Where a ray from the rect's centre at angle degrees (0 to the right, counter-clockwise)
		/// leaves the rect.
		/// </summary>
		public static Vector2 EdgeAtAngle(Rect rect, float angle)
		{
			float radians = angle * Mathf.Deg2Rad;
			Vector2 direction = new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
			float toSide = Mathf.Abs(direction.x) > 1e-6f ? rect.width * 0.5f / Mathf.Abs(direction.x) : float.MaxValue;
			float toTopOrBottom = Mathf.Abs(direction.y) > 1e-6f ? rect.height * 0.5f / Mathf.Abs(direction.y) : float.MaxValue;
			return rect.center + direction * Mathf.Min(toSide, toTopOrBottom);
		}
	}
}
