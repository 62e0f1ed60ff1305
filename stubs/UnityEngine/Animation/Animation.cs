// Stand-in for UnityEngine (animation): the legacy Animation component. Clips play by time (Time.deltaTime times the state's
// speed); a clip that does not loop stops at its end, so code waiting on isPlaying goes on.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class AnimationState
	{
		internal AnimationState(AnimationClip clip) { this.clip = clip; }
		public AnimationClip clip { get; }
		public string name => clip.name;
		public float length => clip.length;
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		internal bool playing, fresh;
	}

	public class Animation : Behaviour
	{
		readonly List<AnimationState> states = new List<AnimationState>();
		AnimationClip clip0;

		public Animation() { ModuleTicker.Add(this); }

		/// <summary>The default clip; setting it also adds it to the component's clips.</summary>
		public AnimationClip clip { get => clip0; set { clip0 = value; if (value != null && this[value.name] == null) AddClip(value, value.name); } }

		public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);

		public bool isPlaying => states.Any(s => s.playing);

		/// <summary>Host entry: adds a clip under the given name.</summary>
		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			if (clip.name != newName) { var c = Instantiate(clip); c.name = newName; clip = c; }
			states.Add(new AnimationState(clip));
		}

		// For Instantiate: the clone has the original's clips (the component's clip list is no serialized field here).
		internal void CopyClips(Animation from) { foreach (var s in from.states) AddClip(s.clip, s.name); }

		public int GetClipCount() => states.Count;
		public AnimationClip GetClip(string name) => this[name]?.clip;

		public bool Play() => clip0 != null && Play(clip0.name);

		public bool Play(string animation)
		{
			var s = this[animation];
			if (s == null || !isActiveAndEnabled) return false;
			foreach (var other in states) other.playing = false;
			s.playing = true;
			s.time = 0f;
			s.fresh = true;
			return true;
		}

		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		public void Stop() { foreach (var s in states) { s.playing = false; s.time = 0f; } }

		// Samples the current pose; no pose is kept here.
		public void Sample() { }

		internal void Tick(float deltaTime)
		{
			if (!isActiveAndEnabled) return;
			var s = states.FirstOrDefault(x => x.playing);
			if (s == null) return;
			float before = s.fresh ? -1f : s.time;
			s.fresh = false;
			s.time += deltaTime * s.speed;
			s.clip.Fire(gameObject, before, Mathf.Min(s.time, s.length));
			if (s.time < s.length) return;
			if (s.length > 0f && (s.clip.wrapMode == WrapMode.Loop || s.clip.wrapMode == WrapMode.PingPong))
			{
				s.time %= s.length;
				s.clip.Fire(gameObject, -1f, s.time);
			}
			else if (s.clip.wrapMode != WrapMode.ClampForever) { s.playing = false; s.time = 0f; }
		}
	}
}
