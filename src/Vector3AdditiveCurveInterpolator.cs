using System;
using UnityEngine;

/// <summary>
/// A path from StartPoint to EndPoint: the straight line between them plus, on each axis, the
/// offset its curve gives at the same fraction (for example a Y curve rising and falling back
/// to 0 makes a jump). A curve left empty adds nothing.
/// </summary>
[Serializable]
public class Vector3AdditiveCurveInterpolator
{
	public AnimationCurve XCurve = new AnimationCurve();
	public AnimationCurve YCurve = new AnimationCurve();
	public AnimationCurve ZCurve = new AnimationCurve();

	[NonSerialized]
	public Vector3 StartPoint;
	[NonSerialized]
	public Vector3 EndPoint;

	public Vector3 Interpolate(float t)
	{
		return Vector3.Lerp(StartPoint, EndPoint, t) + new Vector3(Offset(XCurve, t), Offset(YCurve, t), Offset(ZCurve, t));
	}

	static float Offset(AnimationCurve curve, float t)
	{
		return curve == null ? 0f : curve.Evaluate(t);
	}
}
