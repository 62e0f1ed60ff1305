/*
 * Holds one timed impulse whose strength rises from zero to impulse over the first half of
 * duration and falls back over the second.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class ImpulseDetails
{
		public float time = 0f;
		public float duration;
		public Vector3 impulse;

		public ImpulseDetails () {}
		public bool Active ()
		{
				return time >= 0 && time <= duration;
		}	
		public bool Expired ()
		{
				return time > duration;
		}
		public float InBoundsTime
		{
				get {
						return time < 0 ? 0 : Mathf.Min(time, duration);
				}
		}
		public float PercentComplete ()
		{
				return InBoundsTime / duration;
		}
		/// <summary>
		/// Example: at 25% complete MixIn gets weight 0.5, and at 75% MixOut gets weight 0.5.
		/// </summary>
		public Vector3 GetCurrentImpulse (float impulseMixStrength)
		{
				var pct = PercentComplete ();
				if (pct < .5f) {
						return Vector3.zero.MixIn (impulse, pct * 2f, impulseMixStrength);
				} else {
						return impulse.MixOut (Vector3.zero, ((pct - .5f) * 2f), impulseMixStrength);
				}
		}
}
