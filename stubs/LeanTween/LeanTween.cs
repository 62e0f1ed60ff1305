// Stand-in for LeanTween: tweens run over the engine's frames by Time.deltaTime, eased, move or turn their
// object each frame and call their completion callback when done.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeInCubic, easeOutCubic, easeInOutCubic, easeInOutQuint }

public static class LeanTween
{
	static readonly List<LTDescr> running = new List<LTDescr>();

	static LeanTween()
	{
		Engine.FrameStarted += () =>
		{
			foreach (var d in running.ToArray()) d.Advance(Time.deltaTime);
			running.RemoveAll(d => d.done);
		};
		Engine.Resetting += running.Clear;
	}

	// Room for this many tweens at once.
	public static void init(int maxSimultaneousTweens)
	{
		if (running.Capacity < maxSimultaneousTweens) running.Capacity = maxSimultaneousTweens;
	}

	// Stops the object's tweens where they are, with no completion callback.
	public static void cancel(GameObject gameObject)
	{
		running.RemoveAll(d => d.target == gameObject);
	}

	public static bool isTweening(GameObject gameObject)
	{
		return running.Exists(d => d.target == gameObject && !d.done);
	}

	// Turns the object by degrees about its own axis over time.
	public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
	{
		Transform tr = gameObject.transform;
		Vector3 n = axis.normalized;
		float turned = 0f;
		return Add(gameObject, time, e =>
		{
			float h = (add * e - turned) * Mathf.Deg2Rad * 0.5f, s = MathF.Sin(h);
			turned = add * e;
			tr.localRotation = tr.localRotation * new Quaternion(n.x * s, n.y * s, n.z * s, MathF.Cos(h));
		});
	}

	// Moves the object along a spline through the points (the first and last only shape its ends) over time.
	public static LTDescr moveSpline(GameObject gameObject, Vector3[] to, float time)
	{
		LTDescr d = null;
		d = Add(gameObject, time, e => gameObject.transform.position = d.spline.point(e));
		d.spline = new LTSpline(to);
		return d;
	}

	static LTDescr Add(GameObject target, float time, Action<float> apply)
	{
		var d = new LTDescr(target, time, apply);
		running.Add(d);
		return d;
	}
}

public class LTDescr
{
	internal readonly GameObject target;
	readonly float time;
	readonly Action<float> apply;
	float passed;
	LeanTweenType ease;
	Action onComplete;
	internal bool done;

	public LTSpline spline;

	internal LTDescr(GameObject target, float time, Action<float> apply)
	{
		this.target = target;
		this.time = time;
		this.apply = apply;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		ease = easeType;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	internal void Advance(float deltaTime)
	{
		if (!target) { done = true; return; }
		passed += deltaTime;
		float t = time <= 0f ? 1f : Mathf.Clamp01(passed / time);
		apply(Ease(t));
		if (t < 1f) return;
		done = true;
		onComplete?.Invoke();
	}

	float Ease(float t)
	{
		switch (ease)
		{
			case LeanTweenType.easeInCubic: return t * t * t;
			case LeanTweenType.easeOutCubic: return 1f - MathF.Pow(1f - t, 3f);
			case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - MathF.Pow(2f - 2f * t, 3f) / 2f;
			case LeanTweenType.easeInOutQuint: return t < 0.5f ? 16f * MathF.Pow(t, 5f) : 1f - MathF.Pow(2f - 2f * t, 5f) / 2f;
			default: return t;
		}
	}
}

// A Catmull-Rom curve through pts[1] .. pts[n-2]; pts[0] and pts[n-1] only set the slope at its ends.
public class LTSpline
{
	readonly Vector3[] pts;

	public LTSpline(params Vector3[] pts)
	{
		this.pts = (Vector3[])pts.Clone();
	}

	internal Vector3 point(float ratio)
	{
		int segments = pts.Length - 3;
		if (segments < 1) return pts[Math.Min(1, pts.Length - 1)];
		float f = Mathf.Clamp01(ratio) * segments;
		int i = Math.Min((int)f, segments - 1);
		float t = f - i;
		Vector3 p0 = pts[i], p1 = pts[i + 1], p2 = pts[i + 2], p3 = pts[i + 3];
		return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (t * t) + (3f * p1 - p0 - 3f * p2 + p3) * (t * t * t));
	}
}
