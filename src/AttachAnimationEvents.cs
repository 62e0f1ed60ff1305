/*
 * Adds AnimationEvents to the named clip, one per entry in callbacks and placed at that entry's
 * frame. The clip comes from the Animator's controller, or else from a legacy Animation on this
 * object or its children. Each event carries this component's instance id and the entry's index.
 * ExecuteCallback ignores events carrying another id, because clips are shared assets that other
 * instances may also have tagged. OnDestroy strips this instance's events from the clips again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class AttachAnimationEvents : MonoBehaviour
{
    [System.Serializable]
    public class FrameCallback
    {
        public int frame;
        public UnityEvent callback;
    }

    [SerializeField] string clipName;
    [SerializeField] List<FrameCallback> callbacks;
    [SerializeField] bool useAnimator = true;

    private readonly List<AnimationClip> attachedClips = new List<AnimationClip>();

    private void OnDestroy()
    {
        string id = GetInstanceID().ToString();
        foreach (var clip in attachedClips)
        {
            if (clip != null)
                clip.events = clip.events.Where(e => e.stringParameter != id).ToArray();
        }
        attachedClips.Clear();
    }

    /// <summary>
    /// The id check keeps this instance from firing callbacks for events that another instance
    /// added to the same shared clip; intParameter indexes callbacks.
    /// </summary>
    private void ExecuteCallback(AnimationEvent animationEvent)
    {
        if (GetInstanceID().ToString() == animationEvent.stringParameter)
            callbacks[animationEvent.intParameter].callback.Invoke();
    }

    private void Start()
    {

        if (string.IsNullOrEmpty(clipName))
            return;

        Animator anim = gameObject.GetComponentInChildren<Animator>();
        AnimationClip[] clips = null;

        // The legacy Animation path is used when useAnimator is false or no Animator exists. A
        // controller may hold several clips with the same name, and each of them gets the events.
        if (anim != null && useAnimator)
        {
            clips = anim.runtimeAnimatorController.animationClips.Where(clip => clip.name == clipName).ToArray();
        }
        else
        {
            Animation legacyAnim = gameObject.GetComponentInChildren<Animation>();

            if (legacyAnim != null && legacyAnim.GetClipCount() > 0)
            {
                AnimationClip clip = legacyAnim.GetClip(clipName);
                if (clip != null)
                {
                    clips = new[] { clip };
                }
                else
                {
                    clips = null;
                }
            }
        }

        if (clips == null || clips.Length == 0)
        {
            Log.Warning("could not find animation clip " + clipName + " on model " + gameObject.name + " for adding animation events.");
            return;
        }

        foreach (var clip in clips)
        {

            AnimationEvent _callback;
            attachedClips.Add(clip);
            // At 30 fps, frame 15 lands at 0.5 s.
            float secondsPerFrame = 1f / clip.frameRate;

            for (int i = 0; i < callbacks.Count; ++i)
            {
                _callback = new AnimationEvent();
                // Negative frames count back from the end. At 30 fps on a 2 s clip, frame -1 gives
                // 2 s and frame -3 gives 2 - 2/30 ≈ 1.933 s. Results past either end are clamped
                // to the range 0 to length.
                float timestamp = callbacks[i].frame >= 0 ? secondsPerFrame * callbacks[i].frame : clip.length + secondsPerFrame * (callbacks[i].frame + 1);

                if (timestamp >= clip.length)
                    timestamp = clip.length;
                else if (timestamp < 0f)
                    timestamp = 0f;

                _callback.time = timestamp;
                _callback.functionName = "ExecuteCallback";
                _callback.intParameter = i;
                _callback.stringParameter = GetInstanceID().ToString();

                clip.AddEvent(_callback);
            }
        }

    }
}
