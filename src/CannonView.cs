/*
 * Shows a cannon by activating the view child whose SidesCount matches the number of active sides
 * and hiding the others. It then sets that child's rotation marker, charge counter and turret
 * angle. All other methods act on the child chosen by the latest Initialize. The trigger methods
 * fire Animator triggers for priming, firing and destruction, and run an optional callback when
 * the child's AnimationEvents component reports the matching event name. RotateTurret turns the
 * rotatable children with an eased interpolation over a given duration and then snaps them to the
 * final angle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SharedCore;
using TMPro;
using UnityEngine;

public class CannonView : MonoBehaviour
{
    [Serializable]
    public class CannonViewAttributes
    {
        public string Name;
        public GameObject ViewChildGameObject;
        public Animator Animator;
        public SpriteRenderer RotationSprite;
        public TextMeshPro ChargeCounter;
        public Transform[] RotatableChildren; //Used if the cannon is symmetrical and therefore rotates the whole body with the piece
        /// <summary>
        /// Number of active sides this view represents, matched against the count Initialize
        /// receives.
        /// </summary>
        public int SidesCount;
    }

    public CannonViewAttributes[] ViewChildren;

    //This is here so that we can predict which sprite will be used
    //Only used in the editor
    [NonSerialized]
    public bool Rotates;

    /// <summary>
    /// Stays -1 until Initialize finds a match; if several children match, the last one wins.
    /// </summary>
    private int _currentViewChildIndex = -1;

    private CannonViewAttributes CurrentViewChild => ViewChildren[_currentViewChildIndex];

    /// <summary>
    /// Activates the matching child and hides every other one, counting matches so that zero or
    /// more than one can be reported.
    /// </summary>
    public void Initialize(IEnumerable<Side> activeSides, int rotateAmount, int charges)
    {
        _currentViewChildIndex = -1;

        if (ViewChildren != null)
        {
            var subTypeCount = 0;
            for (var i = 0; i < ViewChildren.Length; i++)
            {
                if (ViewChildren[i].SidesCount == activeSides.Count())
                {
                    subTypeCount++;
                    ViewChildren[i].ViewChildGameObject.SetActive(true);
                    _currentViewChildIndex = i;

                    //Set the charges
                    UpdateCharges(charges);

                    //This one allows us to draw rotation sprites that go either CCW or CW,
                    //But have a standardized representation that can be turned in the editor
                    ViewChildren[i].RotationSprite.flipX = rotateAmount < 0;
                    // The marker shows only for rotating cannons, and negative amounts flip it
                    // horizontally.
                    ViewChildren[i].RotationSprite.enabled = rotateAmount != 0;

                    //Rotate as appropriate
                    switch (ViewChildren[i].SidesCount)
                    {
                        // Two-sided views turn -90 degrees only when Left is active; otherwise
                        // they keep their current angle.
                        case 2:
                            if (activeSides.Contains(Side.Left))
                            {
                                SetTurretRotation(-90.0f);
                            }
                            break;

                        // One-sided views turn to face their side: Left -90, Right 90, Top 180.
                        // Bottom keeps the current angle.
                        case 1:
                            if (activeSides.Contains(Side.Left))
                            {
                                SetTurretRotation(-90.0f);
                            }
                            else if (activeSides.Contains(Side.Right))
                            {
                                SetTurretRotation(90.0f);
                            }
                            else if (activeSides.Contains(Side.Top))
                            {
                                SetTurretRotation(180.0f);
                            }
                            break;

                        default:
                            break;
                    }
                    //End Rotation
                }
                else
                {
                    ViewChildren[i].ViewChildGameObject.SetActive(false);
                }
            }

            // A wrong match count is reported only during a live, non-editor session.
            if (subTypeCount != 1 && 
                MonoService<SessionAssistant>.HasInstance() && 
                MonoService<SessionAssistant>.Instance.CurrentSession && 
                MonoService<SessionAssistant>.Instance.CurrentSession.Board && 
                !MonoService<SessionAssistant>.Instance.CurrentSession.Board.EditorMode)
            {
                Log.ErrorThreadSafe(
                    $"Cannon had wrong number ({subTypeCount}) of ViewChildren with the correct number ({activeSides.Count()}) of sides.");
            }
        }
        else
        {
            Log.ErrorThreadSafe("No view children to activate on CannonView.");
        }
    }

    private const string _primeCannonAnimTrigger = "PrimeCannon";
    /// <summary>
    /// The local handler removes itself when "PrimeIntroFinished" arrives, so the callback runs
    /// once per priming.
    /// </summary>
    public void TriggerPrimingAnimation(Action callback = null)
    {
        CurrentViewChild.Animator.SetTrigger(_primeCannonAnimTrigger);

        if (callback != null)
        {
            var eventHandler = CurrentViewChild.ViewChildGameObject.GetComponent<AnimationEvents>();
            void OnPrimeTrigger(string t)
            {
                if (t == "PrimeIntroFinished")
                {
                    eventHandler.onTrigger -= OnPrimeTrigger;
                    callback();
                }
            }
            eventHandler.onTrigger += OnPrimeTrigger;
        }
    }

    private const string _fireCannonAnimTrigger = "FireCannon";
    /// <summary>
    /// Like priming, the handler unsubscribes on "FiringTrigger" and calls back once.
    /// </summary>
    public void TriggerFiringAnimation(Action callback = null)
    {
        CurrentViewChild.Animator.SetTrigger(_fireCannonAnimTrigger);

        if (callback != null)
        {
            var eventHandler = CurrentViewChild.ViewChildGameObject.GetComponent<AnimationEvents>();
            void OnFireTrigger(string t)
            {
                if (t == "FiringTrigger")
                {
                    eventHandler.onTrigger -= OnFireTrigger;
                    callback();
                }
            }
            eventHandler.onTrigger += OnFireTrigger;
        }
    }

    private const string _destroyCannonAnimTrigger = "DestroyCannon";
    /// <summary>
    /// The handler calls the callback each time "DestructionFinished" is reported.
    /// </summary>
    public void TriggerDestructionAnimation(Action callback = null)
    {
        CurrentViewChild.Animator.SetTrigger(_destroyCannonAnimTrigger);

        if (callback != null)
        {
            var eventHandler = CurrentViewChild.ViewChildGameObject.GetComponent<AnimationEvents>();
            eventHandler.onTrigger += t =>
            {
                if (t == "DestructionFinished")
                {
                    callback();
                }
            };
        }
    }

    /// <summary>
    /// Negative counts hide the counter, while 0 and above show it; the text is updated either way.
    /// </summary>
    public void UpdateCharges(int count)
    {
        if (CurrentViewChild.ChargeCounter)
        {
            CurrentViewChild.ChargeCounter.gameObject.SetActive(count > -1);
            CurrentViewChild.ChargeCounter.text = count.ToString();
        }
    }

    /// <summary>
    /// Takes its start angle from the first rotatable child, so for example a start of 0 and amount
    /// -90 end at -90. Time is clamped to the duration so the loop condition can become equal and
    /// exit. A duration of 0 skips the loop and snaps straight to the end angle.
    /// </summary>
    public IEnumerator RotateTurret(float amount, float rotationDuration, float rotateEasingStrength)
    {
        AudioAssistant.Shot("sfx_jam_cannon_rotate", 1f, 2);
        var starting = CurrentViewChild.RotatableChildren[0].localEulerAngles.z;
        var ending = starting + amount;

        var accumulatedTime = 0.0f;
        var rotation = 0.0f;
        while (accumulatedTime != rotationDuration)
        {
            rotation = starting.MixInOut(ending, accumulatedTime / rotationDuration, rotateEasingStrength);
            for (int i = 0; i < CurrentViewChild.RotatableChildren.Length; i++)
            {
                CurrentViewChild.RotatableChildren[i].localEulerAngles = new Vector3(0, 0, rotation);
            }
            yield return null;

            accumulatedTime += Time.smoothDeltaTime;
            if (accumulatedTime > rotationDuration)
            {
                accumulatedTime = rotationDuration;
            }
        }
    
        SetTurretRotation(ending);
        yield return null;
    }

    /// <summary>
    /// Sets an absolute z angle on every rotatable child.
    /// </summary>
    private void SetTurretRotation(float rotation)
    {
        for (int i = 0; i < CurrentViewChild.RotatableChildren.Length; i++)
        {
            CurrentViewChild.RotatableChildren[i].localEulerAngles = new Vector3(0, 0, rotation);
        }
    }
}
