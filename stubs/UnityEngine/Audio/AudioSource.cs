// Stand-in for UnityEngine (audio): sources keep their settings and play state and advance their time with the frames;
// no sound is made. A clip that does not loop stops at its end; one-shots are counted while they last.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public AudioClip() { }
		/// <summary>Host entry: a silent clip of the given length in seconds.</summary>
		public AudioClip(string name, float length = 1f) { this.name = name; this.length = length; }
		public float length { get; set; } = 1f;
	}

	public class AudioListener : Behaviour { }

	public class AudioSource : Behaviour
	{
		bool playing;
		float oneShotLeft;

		public AudioSource() { ModuleTicker.Add(this); }

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public int priority { get; set; } = 128;
		public float spatialBlend { get; set; }
		public float time { get; set; }
		public bool isPlaying => playing || oneShotLeft > 0f;

		public void Play()
		{
			if (clip == null || !isActiveAndEnabled) return;
			playing = true;
			time = 0f;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			if (clip != null && isActiveAndEnabled) oneShotLeft = Mathf.Max(oneShotLeft, clip.length);
		}

		public void Stop() { playing = false; oneShotLeft = 0f; time = 0f; }

		internal void Tick(float deltaTime)
		{
			if (!isActiveAndEnabled) return;
			float step = deltaTime * Mathf.Abs(pitch);
			oneShotLeft = Mathf.Max(0f, oneShotLeft - step);
			if (!playing) return;
			time += step;
			if (time < clip.length) return;
			if (loop && clip.length > 0f) time %= clip.length;
			else { playing = false; time = 0f; }
		}
	}
}
