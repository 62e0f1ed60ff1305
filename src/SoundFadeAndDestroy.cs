using UnityEngine;

/// <summary>
/// This script destroy the gameObject when the sound has ended.
/// Also, handles an EaseOut-type Fade-Out right before destroying the object.
/// </summary>
public class SoundFadeAndDestroy : MonoBehaviour
{
    private AudioSource mySound;

    /// <summary>
    /// Duration of the fade out. Set it to 0 to instaneously destroy at the end of the sound, or a value superior to 0 to set an early total fade out. 
    /// </summary>
    private float totalTime = 1f;
    
    /// <summary>
    /// Remaining time before the gameobject is destroyed. In fade out mode (if totalTime is set superior to 0), fading out is started before this timer
    /// </summary>
    private float timer = -1f;            
    
    /// <summary>
    /// Volume of the music being faded out, or the amount of fade out if sound's volume not set at 1 by default. When the FadeAndDestroy script is added by code, directly set the volume of the sound at the desired volume level then call the init() function with the duration of the fade out or 0 to destroy at the end of the sound.
    /// </summary>
    private float fadeFromVolume = 1f;
        
    void Start()
    {
        //Check that the gameObject has an AudioSource, if not destroy this component
        mySound = GetComponent<AudioSource>();
        if(mySound == null)
            Destroy(this);
    }

    /// <summary>
    /// Initialize the fade out of the sound. If initiated in code, don't forget to set the sound volume of the sound at the desired level its fade out will starts from
    /// </summary>
    /// <param name="fadeOutTime">Fade out time.</param>
    public void init(float fadeOutTime)
    {
        // init can run before Start when this is added by code, so the AudioSource is fetched here
        // too.
        if(mySound == null)
            mySound = GetComponent<AudioSource>();
        
        // Fading starts fadeOutTime before the sound ends. Volume then falls linearly from its
        // current level to zero, e.g. 0.8 with a 2 s fade gives 0.4 after 1 s.
        totalTime = timer = fadeOutTime;
        if(mySound != null)
        {
            fadeFromVolume = mySound.volume;
            if(mySound.clip != null)
                timer = mySound.clip.length - mySound.time;
        }
    }

    void Update()
    {
        // A negative timer means init was never called, so the first Update starts a fade using
        // the default 1 s.
        if(timer < 0f)
        {
            init(totalTime);
        }
        else
        {
            float normalTime = timer/(totalTime);
            normalTime = Mathf.Clamp01 (normalTime);
            
            mySound.volume = fadeFromVolume * normalTime;
            
            timer -= Time.deltaTime;
            // A fade time of 0 ends when the sound ends. The whole GameObject is destroyed, not
            // just this component.
            if(timer <= 0f || normalTime <= 0f)
            {
                mySound.Stop();
				Destroy(gameObject);
            }
        }
    }
}
