// Stand-in for UnityEngine (animation): a curve of keyframes evaluated for real: cubic Hermite between keys using their
// tangents, clamped to the first and last key outside them, 0 with no keys.
using System;
using System.Linq;

namespace UnityEngine
{
	public struct Keyframe
	{
		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] keys0;

		/// <summary>An empty curve, as the engine gives a serialized curve the inspector left unset.</summary>
		public AnimationCurve() : this(new Keyframe[0]) { }

		/// <summary>Host entry (inspector data): the curve through the given keys.</summary>
		public AnimationCurve(params Keyframe[] keys) { keys0 = keys.OrderBy(k => k.time).ToArray(); }

		public float Evaluate(float time)
		{
			var k = keys0;
			if (k.Length == 0) return 0f;
			if (time <= k[0].time) return k[0].value;
			if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
			int i = 1;
			while (k[i].time < time) i++;
			Keyframe a = k[i - 1], b = k[i];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
				+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
	}
}
