/*
 * Plays the game's music and sound effects from one persistent AudioSource pair, taking named
 * entries from the serialized sounds and tracks lists. Music changes go through PlayMusic, which
 * starts a coroutine that fades the old clip out and the new one in on unscaled time, while
 * FadeMusicInOut sets shared static fields that Update uses to ramp the volume frame by frame.
 * Effects are played by name through Shot and its variants, which share the mute flags, a frame
 * countdown that silences them, and a per-sound array of the frames they last played on. The mute
 * flags are loaded from PlayerPrefs in Awake and written back by the toggle methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;

//Sets up to be a singleton
[Prefab("AudioAssistant")]
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(AudioListener))]
public class AudioAssistant : MonoService<AudioAssistant>
{
	/// <summary>
	/// A named group of interchangeable clips; one is picked at random per play, and VolMul scales
	/// the requested volume.
	/// </summary>
	[Serializable]
	public class Sound
	{
		public string name;
		public List<AudioClip> clips = new List<AudioClip>();
		public float VolMul = 1f;
	}

	/// <summary>
	/// A named music clip; a volume of 0 is treated by PlayMusic as unset and replaced with 1.
	/// </summary>
	[Serializable]
	public class MusicTrack
	{
		public string name;
		public AudioClip track;
		public float volume = 1f;
	}

	public List<Sound> sounds = new List<Sound>();
	public List<MusicTrack> tracks = new List<MusicTrack>();
	public float globalMusicVolume = 1f;

	/// <summary>
	/// Name of the track last requested with a non-empty name; it survives muting so unmuting can
	/// resume it.
	/// </summary>
	public string currentTrack;
	public bool muteMusic;
	public bool muteEffects;
	public bool quiet_mode;
	
	GameObject container;
	AudioSource music;
	AudioSource sfx;
	
	static readonly List<string> mixBuffer = new List<string>();
	static readonly float mixBufferClearDelay = 0.01f;
	
	/// <summary>
	/// Count of ShotMatchCascade calls since the board last settled; it is static, so every caller
	/// shares it.
	/// </summary>
	public static int cascadeIndex = 0;

	/// <summary>
	/// Linear search by name; returns null if no entry matches, and the first match if names
	/// repeat.
	/// </summary>
	private Sound GetSoundByName(string name)
	{
		return sounds.Find(x => x.name == name);
	}
	
	/// <summary>
	/// Returns -1 when the name is not found, so callers index playFrame with whatever this yields.
	/// </summary>
	private int GetSoundIxByName(string name)
	{
		return sounds.FindIndex(x => x.name == name);
	}
		
	protected override void Awake()
	{
		base.Awake();
		
		// Expects at least two AudioSource components: the first becomes the music source, the
		// second the effects source.
		AudioSource[] audioSources = GetComponents<AudioSource>();
		music = (AudioSource)audioSources[0];
		sfx = (AudioSource)audioSources[1];

		// A missing key reads as 0, so both mute flags default to off on first launch.
		muteMusic = PlayerPrefs.GetInt("Mute") == 1;
		muteEffects = PlayerPrefs.GetInt("MuteEffects") == 1;
		Debug.Log("Audio Awake muteMusic: "+ muteMusic + " mute effects=" + muteEffects);

		// playFrame has one slot per entry of sounds, matched by the index GetSoundIxByName
		// returns.
		if (sounds.Count > 0)
		{
			playFrame = new int[sounds.Count];

			//init the frames to be too long ago to block a sound
			for (int i = 0; i < playFrame.Length; i++)
			{
				playFrame[i] = -1;
			}
		}
	}

	/// <summary>
	/// Logs every clip as a readable line and as a CSV row; counter numbers the rows, so a sound
	/// with three clips takes three numbers.
	/// </summary>
	public void SpitAudioList()
	{
		int counter = 0;
		string output = string.Empty;
		string csv = string.Empty; // FOR CSV to be put into google docs

		foreach (var sound in sounds)
		{
			string extraSpace = string.Empty;
			if (sound != null)
			{
				if (sound.clips == null)
				{
					string lineOut = extraSpace + "Sound:" + counter + " key:" + sound.name + "   file= NONE";
					output += lineOut + System.Environment.NewLine;

					lineOut = string.Empty + counter + "," + sound.name + ",NONE";
					csv += lineOut + System.Environment.NewLine;
					counter++;
				}
				else
				{
					foreach (var s in sound.clips)
					{
						if (s != null)
						{

							string lineOut = extraSpace + "Sound:" + counter + " key:" + sound.name + "   file=" + s.name + ".ogg";
							output += lineOut + System.Environment.NewLine;

							lineOut = string.Empty + counter + "," + sound.name + "," + s.name + ".ogg";
							csv += lineOut + System.Environment.NewLine;
							counter++;
						}
						// After a sound's first clip, its following lines are indented so they
						// read as belonging to the same key.
						extraSpace = "                  ";
					}
				}
			}
		}

		Debug.Log("SpitAudioList =");
		Debug.Log(output);
		Debug.Log("SpitAudioList CSV");
		Debug.Log(csv);
	}

	/// <summary>
	/// Each time the board settles the cascade count drops back to 0, so the next cascade starts
	/// without the extra layered sound.
	/// </summary>
	protected virtual void OnEnable()
	{
		SharedCore.Messenger.AddListener<Board>(Board.OnBoardSettle, OnBoardSettled);
	}

	protected virtual void OnDisable()
	{
		SharedCore.Messenger.RemoveListener<Board>(Board.OnBoardSettle, OnBoardSettled);
	}

	void OnBoardSettled(Board board)
	{
		ResetMatchCascade();
	}

	IEnumerator MixBufferRoutine()
	{
		float time = 0f;
		while (true)
		{
			time += Time.unscaledDeltaTime;
			yield return 0;
			
			if (time >= mixBufferClearDelay)
			{
				mixBuffer.Clear();
				time = 0f;
			}
		}
	}

	/// <summary>
	/// An empty trackName plays nothing but keeps currentTrack, which is how muting stops the music
	/// while remembering what to resume.
	/// </summary>
	public void PlayMusic(string trackName, bool reWind = false)
	{
		if (trackName != string.Empty)
		{
			currentTrack = trackName;
		}

		AudioClip musClip = null;
		float playVol = 1f;

		// An unknown name leaves musClip null, and CrossFade then stops the music; if names
		// repeat, the last match wins.
		foreach (MusicTrack item in tracks)
		{
			if (item.name == trackName)
			{
				musClip = item.track;
				if (item.volume != 0f)
				{
					playVol = item.volume;
				}
			}
		}
		
		//Play it
		StartCoroutine(CrossFade(musClip, reWind, playVol));
	}
	
	/// <summary>
	/// Runs on unscaled time, so fades still finish while Time.timeScale is 0.
	/// </summary>
	IEnumerator CrossFade(AudioClip to, bool rewind, float playVol = 1f)
	{
		// Both fades last 0.3 seconds; for example, with startVol 0.8 and 0.15 seconds left, the
		// volume is 0.4.
		float delayMax = 0.3f;
		float delay = delayMax;
		
		//Fade out existing music
		if (music.clip != null)
		{
			float startVol = music.volume;
			while (delay > 0f)
			{
				music.volume = (delay / delayMax) * startVol;
				delay -= Time.unscaledDeltaTime;
				yield return 0;
			}
			
			// Pins the volume to exactly 0, since the last loop step can stop just above it.
			music.volume = 0f;
		}
		
		//Change track
		music.clip = to;
			
		//Play new track array
		if (to == null || muteMusic)
		{
			// When muted or given no clip the source is stopped and no fade-in runs, so the volume
			// stays at 0.
			music.Stop();
			yield break;
		}
		else
		{
			if (rewind)
			{
				//StartNew
				music.time = 0f;
			}

			if (!music.isPlaying)
			{
				music.Play();
			}
		}
		
		//Fade In
		delay = 0f;
		// The fade-in target combines the track's own volume with the global music volume; 0.5 and
		// 0.8 give 0.4.
		float targetVol = playVol * globalMusicVolume; 

		while (delay < delayMax)
		{
			music.volume = (delay / delayMax) * targetVol;
			delay += Time.unscaledDeltaTime;
			yield return 0;
		}

		music.volume = targetVol;
	}
				   
	//Shot a random sound from the group
	public static  void PlayShotRandomId(string shot, int firstId, int lastId, int interval = 0)
	{
		// The throttle uses the base name's slot, so all numbered variants share one interval.
		if (interval > 0)
		{
			var ix = MonoService<AudioAssistant>.Instance.GetSoundIxByName(shot);
			if (Time.frameCount < MonoService<AudioAssistant>.Instance.playFrame[ix] + interval)
			{
				return;
			}
			
			MonoService<AudioAssistant>.Instance.playFrame[ix] = Time.frameCount;
		}

		// The upper bound is exclusive: firstId 1 and lastId 4 give "shot1", "shot2" or "shot3".
		int randomId = UnityEngine.Random.Range(firstId, lastId);
		var newClip = shot + randomId;

		Shot(newClip, 1f);
	}		

	/// <summary>
	/// Always plays the first clip of "sfx_cascade_pop"; from the third call since the last reset
	/// it also layers a clip of clip2, at 65% of the volume.
	/// </summary>
	public static void ShotMatchCascade(string clip2, float volume = 1f, int interval = 0)
	{
		if (MonoService<AudioAssistant>.Instance.muteEffects || volume == 0f|| MonoService<AudioAssistant>.Instance.shotOffCounter > 0)
		{
			return;
		}
		
		Sound default1Sound = null;
		Sound extraSound = null;

		int cascadeBoundary = 2; // cascades before we play additional sound

		string default1 = "sfx_cascade_pop";

		default1Sound = MonoService<AudioAssistant>.Instance.GetSoundByName(default1);

        if (cascadeIndex >= cascadeBoundary)
		{
			extraSound = MonoService<AudioAssistant>.Instance.GetSoundByName(clip2);
		}

		if (default1Sound != null)
		{
			// Here interval only records the current frame; it does not suppress this play.
			if (interval > 0)
			{							
				int ix = MonoService<AudioAssistant>.Instance.GetSoundIxByName(default1);			
				MonoService<AudioAssistant>.Instance.playFrame[ix] = Time.frameCount;
			}
		}

		if (extraSound != null)
		{
			if (interval > 0)
			{							
				int ix = MonoService<AudioAssistant>.Instance.GetSoundIxByName(clip2);			
				MonoService<AudioAssistant>.Instance.playFrame[ix] = Time.frameCount;
			}
		}

		volume *= default1Sound.VolMul;

		MonoService<AudioAssistant>.Instance.sfx.PlayOneShot(default1Sound.clips[0], volume);

        //Play an extra for a late cascade
		int extraId = cascadeIndex - cascadeBoundary;
        // The later the cascade, the later the clip: with cascadeIndex 4 the index is 2, clamped
        // to 1 if clip2 has two clips.
        if (extraId >= 0 && extraSound != null)
        {
            extraId = Mathf.Clamp(extraId, 0, extraSound.clips.Count - 1);
			MonoService<AudioAssistant>.Instance.sfx.PlayOneShot(extraSound.clips[extraId], volume * 0.65f);
		}

		cascadeIndex++;

	}

	public static void ResetMatchCascade()
	{
		cascadeIndex = 0;
	}

	/// <summary>
	/// Silences Shot, ShotHandle and ShotMatchCascade for the given number of frames, since Update
	/// takes one off per frame.
	/// </summary>
	public void ShotsOffTemp(int frames)
	{
		shotOffCounter = frames;
	}

	/// <summary>
	/// The footstep timer and the music fade run on scaled time, unlike CrossFade.
	/// </summary>
	void Update()
	{
		if (footStepMuteTimer > 0f)
		{
			footStepMuteTimer -= Time.deltaTime;
		}
		
		if(shotOffCounter > 0)
		{
			shotOffCounter--;
		}

		// musicFadeTime above 0 marks a fade in progress; it is set to -1 when done, which
		// FadeMusicInOut checks.
		if (musicFadeTime > 0f)
		{
			musicFadeCurrTime += Time.deltaTime;
			if (musicFadeCurrTime >= musicFadeTime)
			{
				music.volume = musicVolTarg;
				musicFadeTime = -1f;

				// A fade to silence that asked for a restart rewinds the track once it reaches 0,
				// so it resumes from the start.
				if (musicVolTarg == 0f && musicRestart)
				{
					music.time = 0f;
					musicRestart = false;
				}
			}
			else
			{
				// Linear interpolation: from 1 to 0.2 over 2 seconds, after 0.5 seconds pct is
				// 0.25 and the volume is 0.8.
				float pct = musicFadeCurrTime / musicFadeTime;
				pct = Mathf.Clamp01(pct);

				music.volume = musicVolStart + ((musicVolTarg - musicVolStart) * pct);
			}
		}
	}

	/// <summary>
	/// Shared fade state read by Update; a new FadeMusicInOut call replaces any fade in progress,
	/// starting from the current volume.
	/// </summary>
	static float musicFadeTime = 0f;
	static float musicFadeCurrTime = 0f;
	static float musicVolStart = 0f;
	static float musicVolTarg = 0f;
	static bool musicRestart = false;

	/// <summary>
	/// Does nothing while music is muted.
	/// </summary>
	public static void FadeMusicInOut(float targetVol, float fadeTime = 2f, bool reStart = false)
	{
		//no fading either way if we are muted, its all over
		if (MonoService<AudioAssistant>.Instance.muteMusic)
		{
			return;
		}

		//if we were for start fading out, but we were at 0 before
		if (reStart && MonoService<AudioAssistant>.Instance.music.volume == 0f)
		{
			//Start Over
			MonoService<AudioAssistant>.Instance.music.time = 0f;
			// If the music is already silent the rewind happens now and no later restart is left
			// pending.
			musicRestart = reStart = false;
		}

		// Warns and returns only when no fade is running and the volume already equals the target.
		if (MonoService<AudioAssistant>.Instance.music.volume == targetVol && musicFadeTime < 0f)
		{
			Log.Warning("Warning!, trying to fade music volume to a target level we are already at!");
			return;
		}

		musicVolStart = MonoService<AudioAssistant>.Instance.music.volume;
		musicVolTarg = targetVol;
		musicFadeTime = fadeTime;
		musicRestart = reStart;
		musicFadeCurrTime = 0f;
	}

	/// <summary>
	/// Counts down in Update; footsteps count as muted while it is above 0.
	/// </summary>
	float footStepMuteTimer = 0f;
	public bool areFootstepsMuted()
	{
		return footStepMuteTimer > 0f;
	}

	public void muteFootsteps(float timeMute)
	{
		footStepMuteTimer = timeMute;
	}		

	/// <summary>
	/// Frames left during which effects are silenced; set by ShotsOffTemp.
	/// </summary>
	int shotOffCounter = 0;

    /// <summary>
    /// Frame on which each sound last played, indexed like sounds; -1 from Awake lets a first play
    /// go through.
    /// </summary>
    public int[] playFrame;

	//Allows playing after a delay
	public void ShotDelay(string clipName, float wait, float vol = 1f, int interval = 1)
	{
		// Null or empty names are ignored.
		if (!string.IsNullOrEmpty(clipName))
		{
			// The default interval of 1 blocks a second play of the same sound within one frame,
			// since the frame must reach the last frame plus 1.
			if (wait == 0f)
			{
				Shot(clipName, vol, interval);
			}
			else
			{
				StartCoroutine(ShotDelayed(clipName, wait, vol, interval));
			}
		}
	}
	
	/// <summary>
	/// WaitForSeconds follows scaled time, so a paused game holds the delayed sound back.
	/// </summary>
	IEnumerator ShotDelayed(string audioClip, float delay, float vol, int interval = 1)
	{
		yield return new WaitForSeconds(delay);
		Shot(audioClip, vol, interval);
	}
	
	public static void StopShotSounds()
	{
		if(MonoService<AudioAssistant>.Instance.sfx != null)
			MonoService<AudioAssistant>.Instance.sfx.Stop();
	}
		
	//Allows playing sounds: http://docs.unity3d.com/ScriptReference/AudioSource.PlayOneShot.html
	public static void Shot(string clip, float volume = 1f, int interval = 0)
	{
		// Muted effects, a volume of 0 or an active ShotsOffTemp countdown make the call do
		// nothing.
		if (MonoService<AudioAssistant>.Instance.muteEffects || volume == 0f || MonoService<AudioAssistant>.Instance.shotOffCounter > 0)
		{
			return;
		}

		// These two keys always use a 30-frame interval and stay silent during the first app flow
		// or while the title screen is shown.
		if (clip == "level_unlocked" || clip == "level_perfected")
		{
			interval = 30;

			// dont play it if it is hidden
			if (GamePreloadScene.isFirstAppFlow || (TitleScreen.Instance != null && TitleScreen.Instance.gameObject.activeInHierarchy))
			{
				return;
			}
		}

		Sound so = MonoService<AudioAssistant>.Instance.GetSoundByName(clip);
		if (so != null)
		{
			if (so.clips.Count == 0)
			{
				Debug.Log("no sound clips for key name : " + clip);
				return;
			}
			// With interval 30 and a last play on frame 100, calls are skipped until frame 130,
			// which plays and records 130.
			if (interval > 0)
			{
				var ix = MonoService<AudioAssistant>.Instance.GetSoundIxByName(clip);
				if (Time.frameCount < MonoService<AudioAssistant>.Instance.playFrame[ix] + interval)
				{
					return;
				}

				MonoService<AudioAssistant>.Instance.playFrame[ix] = Time.frameCount;
			}

			volume *= so.VolMul;
			// Random.Range with ints excludes the upper bound, so every clip index is reachable
			// and none overflows.
			AudioClip chosen = so.clips[UnityEngine.Random.Range(0, so.clips.Count)];
			MonoService<AudioAssistant>.Instance.sfx.PlayOneShot(chosen, volume);
		}
	}

    /// <summary>
    /// Gives the caller its own AudioSource, so it can change or stop the sound; names with no
    /// entry, or entries with no clips, return null.
    /// </summary>
    public AudioSource ShotHandle(string clip, float volume, int interval = 0, float pitch = 1f, bool loop = false)
    {
        if (MonoService<AudioAssistant>.Instance.muteEffects || volume == 0f || MonoService<AudioAssistant>.Instance.shotOffCounter > 0)
        {
            return null;
        }

        Sound so = MonoService<AudioAssistant>.Instance.GetSoundByName(clip);
		if (so != null)
		{
			if (so.clips.Count == 0)
			{
				Debug.Log("no sound clips for key name : " + clip);
				return null;
			}
			if (interval > 0)
			{
				var ix = MonoService<AudioAssistant>.Instance.GetSoundIxByName(clip);
				if (Time.frameCount < MonoService<AudioAssistant>.Instance.playFrame[ix] + interval)
				{
					return null;
				}

				MonoService<AudioAssistant>.Instance.playFrame[ix] = Time.frameCount;
			}
            
            volume *= so.VolMul;

            //Create Audiosource
            GameObject go = new GameObject();
            // Each call builds a new GameObject named after the key, so concurrent handles do not
            // share settings.
            if (go != null)
            {
                go.name = "sfx_" + clip;
                AudioSource oneSource = go.AddComponent<AudioSource>();

				AudioClip chosen = so.clips[UnityEngine.Random.Range(0, so.clips.Count)];

				//Set So that the width can be used.
				oneSource.clip = chosen;
                // spatialBlend 0 makes the source fully 2D, so its position does not matter.
                oneSource.spatialBlend = 0f;
                oneSource.pitch = pitch;
                oneSource.loop = loop;
                oneSource.priority = 100;
                oneSource.volume = volume;

                // A looping source is never destroyed here; the caller owns it and must stop and
                // remove it.
                if (loop)
                {
                    oneSource.Play();
                }
                else
                {
					// volumeScale 1 leaves the scaled volume set on the source as the only gain.
					oneSource.PlayOneShot(chosen, 1f);
                }

                oneSource.loop = loop;
                float len = chosen.length;
                
                if (!loop)
                {
                    // Lifetime follows playback speed plus a second: a 2-second clip at pitch 2 is
                    // removed after 2 seconds.
                    GameObject.Destroy(go, (len / pitch) + 1);
                }

                return oneSource;
            }
        }

        return null;
    }

	/// <summary>
	/// The flag is saved under "Mute", the key Awake reads.
	/// </summary>
	public void ToggleMusicMute()
	{
		muteMusic = !muteMusic;

        PlayerPrefs.SetInt("Mute", muteMusic ? 1 : 0);
        PlayerPrefs.Save();

        // Muting passes an empty name, which fades out and stops the music; unmuting replays
        // currentTrack.
        PlayMusic(muteMusic ? string.Empty : currentTrack);
    }

    public void ToggleEffectsMute()
    {
        muteEffects = !muteEffects;

        PlayerPrefs.SetInt("MuteEffects", muteEffects ? 1 : 0);
        PlayerPrefs.Save();
    }

	public string mapTrackName = "Map";
	public string gamePlayTrackName = "GamePlay";
	/// <summary>
	/// Playback position saved by PauseMusic; -1 means nothing to resume.
	/// </summary>
	float pausedMusicTime = -1f;

	/// <summary>A theme's own music for the map or for levels, in place of the track of that name.</summary>
	public void SetMapMusicOverride(AudioClip clip) { SetTrackClip(mapTrackName, clip); }

	public void SetGamePlayMusicOverride(AudioClip clip) { SetTrackClip(gamePlayTrackName, clip); }

	/// <summary>
	/// A null clip is ignored; a missing track is added with the default volume of 1.
	/// </summary>
	void SetTrackClip(string trackName, AudioClip clip)
	{
		if (clip == null)
			return;
		MusicTrack track = tracks.Find(t => t.name == trackName);
		if (track == null)
			tracks.Add(track = new MusicTrack { name = trackName });
		track.track = clip;
		// If that track is playing and unmuted, it restarts from the beginning with the new clip.
		if (currentTrack == trackName && !muteMusic)
			PlayMusic(trackName, true);
	}

	/// <summary>
	/// Records the position only when music is actually playing, so a second pause cannot overwrite
	/// it.
	/// </summary>
	public void PauseMusic()
	{
		if (!music.isPlaying)
			return;
		pausedMusicTime = music.time;
		music.Stop();
	}

	/// <summary>
	/// Does nothing without a saved position or while muted; after resuming, the saved position is
	/// cleared.
	/// </summary>
	public void UnPauseMusic()
	{
		if (pausedMusicTime < 0f || muteMusic)
			return;
		// The position is set after Play, on the now-playing source.
		music.Play();
		music.time = pausedMusicTime;
		pausedMusicTime = -1f;
	}

	/// <summary>Stops the effects and, unless exceptMusic, the music.</summary>
	public void StopAllAudio(bool exceptMusic)
	{
		sfx.Stop();
		if (!exceptMusic)
		{
			music.Stop();
			pausedMusicTime = -1f;
		}
	}
}
