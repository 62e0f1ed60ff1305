// Stand-in for UnityEngine (engine core): Time (one fixed step a frame), Random (seeded) and Mathf.
using System;

namespace UnityEngine
{
	public static partial class Time
	{
		public static float timeScale { get; set; } = 1f;
		static double scaled, unscaled;
		public static float time => (float)scaled;
		/// <summary>
		/// This advances only by whole frame steps in Advance, not with the wall clock as in Unity.
		/// </summary>
		public static float realtimeSinceStartup => (float)unscaled;
		public static float deltaTime => Engine.FrameStep * timeScale;
		/// <summary>
		/// There is no smoothing here: the value always equals deltaTime, unlike Unity's averaged
		/// value.
		/// </summary>
		public static float smoothDeltaTime => deltaTime;
		public static float unscaledDeltaTime => Engine.FrameStep;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get; private set; }

		internal static void Advance(float frameStep)
		{
			scaled += (double)frameStep * timeScale;
			unscaled += frameStep;
			frameCount++;
		}
		internal static void Reset()
		{
			scaled = unscaled = 0;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}

	public static partial class Random
	{
		/// <summary>
		/// The generator is seeded with 0, so every run gives the same sequence, unlike Unity,
		/// which seeds differently at each start.
		/// </summary>
		static System.Random rng = new System.Random(0);

		internal static void Seed(int seed) => rng = new System.Random(seed);
		public static float value => (float)rng.NextDouble();
		// Floats: both ends included; ints: the upper end excluded (and min when max <= min).
		public static float Range(float min, float max) => min + (max - min) * (float)(rng.Next(0x1000001) / (double)0x1000000);
		public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
	}

	public static partial class Mathf
	{
		public const float Deg2Rad = MathF.PI / 180f;
		public const float Infinity = float.PositiveInfinity;

		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int i) => Math.Abs(i);
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0f, 1f);
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		public static float Sqrt(float f) => MathF.Sqrt(f);
		public static float Pow(float f, float p) => MathF.Pow(f, p);
		public static float Sin(float f) => MathF.Sin(f);
		public static float Cos(float f) => MathF.Cos(f);
		public static float Tan(float f) => MathF.Tan(f);
		public static float Floor(float f) => MathF.Floor(f);
		public static float Round(float f) => MathF.Round(f, MidpointRounding.ToEven);
		public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
		public static int CeilToInt(float f) => (int)MathF.Ceiling(f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float Repeat(float t, float length) => Clamp(t - MathF.Floor(t / length) * length, 0f, length);
		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}
	}
}
