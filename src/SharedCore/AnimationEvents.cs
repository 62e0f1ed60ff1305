/*
 * Holds methods that animation events or UI events can call on a pooled object: camera shake, UI
 * page navigation, audio shots, playing a legacy animation, and hiding or recycling the object.
 * Named triggers are forwarded both to a code delegate and to inspector-set callbacks. On recycle,
 * the component drops its code subscribers and resets the Animator to recycleAnimation, either at
 * once or on the next enable, depending on recycleAnimationOnEnable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace SharedCore
{
    public class AnimationEvents : PooledComponentInterface
    {
        public bool recycleAnimationOnEnable;
        public string recycleAnimation = string.Empty;

        public float shakeDuration = 1.25f;
        public float shakePower = 0.125f;

        public Action<string> onTrigger;
        public Action onDestroy;

        [Serializable]
        public class TriggerCallback
        {
            public string trigger;
            public UnityEvent callback;
        }

        public List<TriggerCallback> onTriggerEvents;

        public void ShakeMapCamera()
        {
            TouchCamera.main.MapCameraShake(shakeDuration, shakePower * Vector3.one, new Vector3(4.1434f, 5.234f, 2.653f));
        }
        
        public void ShowUIPage(string name)
        {
            MonoService<UIAssistant>.Instance.ShowPage(name);
        }

        public void HideUIPage()
        {
            MonoService<UIAssistant>.Instance.HideCurrentPage();
        }

        public void ShowPreviousPage()
        {
            MonoService<UIAssistant>.Instance.ShowPreviousPage();
        }

        /// <summary>
        /// The delegate runs first. After it, every inspector entry whose trigger equals the value
        /// fires, so duplicate entries all run.
        /// </summary>
        public void NotifyTrigger(string value)
        {
            if (onTrigger != null)
            {
                onTrigger(value);
            }

            if (onTriggerEvents != null)
            {
                var triggers = onTriggerEvents.Where(trigger => trigger.trigger == value);

                foreach (var trigger in triggers)
                {
                    trigger.callback.Invoke();
                }
            }
        }

        public void AudioShot(string AudioTriggerName)
        {
            if(!string.IsNullOrEmpty(AudioTriggerName))
                AudioAssistant.Shot(AudioTriggerName);
        }

        /// <summary>
        /// Plays only when the legacy Animation has a state with that name; any other name is
        /// ignored.
        /// </summary>
        public void PlayAnimation(string name)
        {
            Animation currentAnim = GetComponent<Animation>();
            AnimationState state = currentAnim[name];

            if(state != null)
            {
                currentAnim.Play(name);
            }
        }

        /// <summary>
        /// onDestroy runs before the object is handed to Recycle.
        /// </summary>
        public void DestroySelf()
        {
            if(onDestroy != null)
            {
                onDestroy();
            }
            
            gameObject.Recycle();
        }

        public void DisableSelf()
        {
            gameObject.SetActive(false);
        }

        public void NullEvent()
        {
        }

        public void ToggleActive()
        {
            gameObject.SetActive(!gameObject.activeSelf);
        }

        public override void OnRetrieve()
        {
        }

        /// <summary>
        /// Clears the delegates so that the next user of this pooled object does not call back into
        /// the previous owner.
        /// </summary>
        public override void OnRecycle()
        {
            onDestroy = null;
            onTrigger = null;

            if (!recycleAnimationOnEnable)
            {
                RecycleAnimation();
            }
        }

        public void OnEnable()
        {
            if (recycleAnimationOnEnable)
            {
                RecycleAnimation();
            }
        }

        public void RecycleAnimation()
        {
            if (!string.IsNullOrEmpty(recycleAnimation))
            {
                Animator anim = GetComponent<Animator>();

                // Jumps layer 0 to the start of the state. The two near-zero updates then make the
                // Animator evaluate that pose immediately instead of on the next frame.
                anim.Play(recycleAnimation, 0, 0f);

                anim.Update(float.Epsilon);
                anim.Update(float.Epsilon);
            }
        }
    }
}
