// Stand-in for UnityEngine (animation): clips run by time only. A clip has a name, a length (0.5 s unless the host sets
// another), a frame rate, a wrap mode and events; an event fires, through SendMessage on the playing object, when play passes its time.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
		public int intParameter;
		public string stringParameter;
	}

	public class AnimationClip : Object
	{
		List<AnimationEvent> added = new List<AnimationEvent>();

		public AnimationClip() { }
		/// <summary>Host entry: a clip of the given name and length in seconds.</summary>
		public AnimationClip(string name, float length = 0.5f, WrapMode wrapMode = WrapMode.Once) { this.name = name; this.length = length; this.wrapMode = wrapMode; }

		public float length { get; set; } = 0.5f;
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }

		public AnimationEvent[] events { get => added.ToArray(); set => added = new List<AnimationEvent>(value); }

		public void AddEvent(AnimationEvent evt) { added.Add(evt); }

		// Sends the events whose time lies in (from, to], as seconds into the clip; from is below 0 on the first step of a play.
		internal void Fire(GameObject target, float from, float to)
		{
			foreach (var e in events)
				if (e.time > from && e.time <= to)
					target.SendMessage(e.functionName, e, SendMessageOptions.DontRequireReceiver);
		}
	}
}
