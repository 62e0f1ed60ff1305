/*
 * A pooled lightning bolt stretched between a start point object and an end point object, with a
 * shock sound. Initialize places the two points and starts the big or normal sound, depending on
 * the flag. The GameObject overload also makes Update keep the start point on a moving transform.
 * SetToClear waits FirstBoltLifeSpan, or zero seconds when quickClear is set, then triggers the
 * clear animation and stops the sound. AnimationEnded recycles the object, and OnRecycle drops the
 * followed transform and stops any sound still playing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SugarShockLightning : PooledComponentInterface
{
    // animation keys
    public const string ClearLightningAnimKey = "ClearLightning";

    // references
    public GameObject StartPoint;
    public GameObject EndPoint;
    public Animator Animator;
    public float FirstBoltLifeSpan = 0.5f;

    // internal variables
    protected Transform _movingStartPoint;
    AudioSource mySfx;
    /// <summary>
    /// Selects the big bolt sound on start. Only for big bolts, stopping the sound also plays the
    /// clear sound.
    /// </summary>
    bool bigPower;

    public override void OnRecycle()
    {
        _movingStartPoint = null;
        EndSFX();
    }

    public override void OnRetrieve()
    {
    }

    public void Initialize (Vector3 startPoint, Vector3 endPoint, bool bigPow = false)
    {
        StartPoint.transform.position = startPoint;
        EndPoint.transform.position = endPoint;
        bigPower = bigPow;
        StartSFX();
    }

    public void Initialize(GameObject startPoint, Vector3 endPoint, bool bigPow = false)
    {
        // StartSFX runs twice on this path; the second call returns early because the first
        // already stored a handle.
        Initialize(startPoint.transform.position, endPoint, bigPow);
        _movingStartPoint = startPoint.transform;
        bigPower = bigPow;
        StartSFX();
    }

    void StartSFX()
    {
        // Allows one sound handle per activation: a repeated Initialize without a recycle keeps
        // the first sound, even if bigPow changed.
        if (mySfx == null)
        {
            if (bigPower == true)
            {
                mySfx = MonoService<AudioAssistant>.Instance.ShotHandle("sfx_fritz_shock_big_bolt", .75f, 3, UnityEngine.Random.Range(.9f, 1.1f), false);
            }
            else
            {
                mySfx = MonoService<AudioAssistant>.Instance.ShotHandle("sfx_fritz_shock_bolt", .6f, 3, UnityEngine.Random.Range(.9f, 1.1f), false);
            }
            
               
        }
    }

    void EndSFX()
    {
        if (mySfx != null)
        {
            mySfx.Stop();
            // Clearing the handle means that once ClearAfterDelay has ended the sound, OnRecycle
            // neither stops it again nor replays the clear sound.
            mySfx = null;
            if (bigPower == true)
            {
                AudioAssistant.Shot("sfx_fritz_shock_clear");
            }
        }
    }

    protected void Update()
    {
        if (_movingStartPoint)
        {
            // A transform that has been destroyed tests false, so the start point then stays at
            // its last position.
            StartPoint.transform.position = _movingStartPoint.position;
        }
    }
    
    void Awake()
    {
        if (!Animator)
        {
            Animator = GetComponent<Animator>();
        }
    }

    public void SetToClear(bool quickClear)
    {
        StartCoroutine(ClearAfterDelay(quickClear ? 0f : FirstBoltLifeSpan));
    }

    protected IEnumerator ClearAfterDelay (float delay)
    {
        yield return new WaitForSeconds(delay);
        Animator.SetTrigger(ClearLightningAnimKey);
        EndSFX();
    }

    public void AnimationEnded()
    {
        gameObject.Recycle();
    }
}
