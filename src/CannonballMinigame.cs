/*
 * Runs one cannonball turn as a chain of coroutines. It waits for the board to settle, pauses the
 * session, picks a target slot, flies the character to it along curve-driven paths and crushes a
 * rectangle of slots around it, then flies the character back and lands it. The target comes from
 * a shared "PriorityTargets" queue when one is queued, otherwise from a ranked random choice. The
 * rectangle's size comes from the CannonballAreas entry matching the eaten superfood count, and
 * the session's count is reset to zero. Crushing and camera shake run alongside the return flight,
 * and the run ends once the explosion reports done and pooled effects under effectHolder are gone
 * or two seconds pass.
 */
using System.Linq;
using SharedCore;
using UnityEngine;

/// <summary>
/// story progression component:
/// This is a regular chip minigame.
/// Launches the character at a single target slot and crushes an area around it.
/// </summary>
public class CannonballMinigame : IMinigame
{
    /// <summary>
    /// Looked up by exact SuperfoodEaten after the count is clamped to the last entry's
    /// SuperfoodEaten, so that entry sets the cap; a count with no exact match yields a default
    /// area of zero width and height.
    /// </summary>
    public CannonballArea[] CannonballAreas = new CannonballArea[5];

    #region Animation curves

    [Header("Animation curves")]
    [Space(10)]
    public Vector3AdditiveCurveInterpolator TakeOffCurve;
    
    /// <summary>
    /// Interpolates from wherever take-off left the character to the explosion centre reported by
    /// CanonballExplosion.
    /// </summary>
    public Vector3AdditiveCurveInterpolator FlyForwardCurve;  
    /// <summary>
    /// Runs after the 180-degree flip and returns the character to the take-off point, not the
    /// start position.
    /// </summary>
    public Vector3AdditiveCurveInterpolator FlyBackCurve;
    
    public Vector3AdditiveCurveInterpolator LandingCurve;

    #endregion

    #region Preferences

    /// <summary>
    /// Multiplied by the character's bounds height in CalculateCharacterHeight, so 1 with a
    /// character 2 units tall lifts it 2 units.
    /// </summary>
    [Header("Preferences")]
    public float TakeOffHeightInCharacters = 1f;

    #endregion

    #region Durations

    [Header("Durations")]
    [Space(10)]
    public float TakeOffDuration = 0.5f;

    public float FlyToTargetDuration = 0.5f;
    public float FlyBackFromTargetDuration = 0.5f;
    
    public float LandingDuration = 1f;
    
    /// <summary>
    /// Used only when no candidate slot exists: the flip message stays on for this long before the
    /// landing message turns it off.
    /// </summary>
    public float NoTargetsFlipAnimationDuration = .3f;

    #endregion

    #region Pauses

    /// <summary>
    /// Each pause is a WaitForSeconds at the start of its phase; PauseBeforeCameraShake counts from
    /// impact and runs alongside the fly-back.
    /// </summary>
    [Header("Pauses")]
    [Space(10)]
    [Header("Timing")]
    public float PauseBeforeDoTakeOff;
    public float PauseBeforeFlyForward;
    public float PauseBeforeFlyBack;
    public float PauseBeforeLanding;
    public float PauseBeforeCameraShake;

    #endregion

    #region Slot crushing

    /// <summary>
    /// Passed to CanonballExplosion as the wait between crushing one ring of slots and the next.
    /// </summary>
    [Header("Slot crushing")]
    [Space(10)]
    public float DelayBetweenCrushing = 0.15f;

    #endregion

    #region Effects

    /// <summary>
    /// Parent of the pooled impact effects; KeepAliveUntilEffectsDie keeps the minigame alive while
    /// it has children.
    /// </summary>
    [Header("Effects")]
    [Space(10)]
    public Transform effectHolder;

    #endregion

    /// <summary>
    /// Recorded at take-off and used as the landing destination.
    /// </summary>
    private Vector3 _characterStartPosition;
    /// <summary>
    /// Start position raised by the converted take-off height; the fly-back destination and the
    /// landing's starting point.
    /// </summary>
    private Vector3 _characterTakeOffPoint;
    /// <summary>
    /// True from the fly-back's 180-degree rotation until landing undoes it, so OnDestroy can undo
    /// the turn if the object goes away mid-flight.
    /// </summary>
    private bool _isCharacterRotated;
    private float _heightInCharactersConverted;

    protected override void Awake()
    {
        base.Awake();
    }

    void OnDestroy()
    {
        if (_isCharacterRotated)
        {
            _tbchar.transform.Rotate(0, 0, 180);
        }
    }
    /// <summary>
    /// The eaten count is read here because StartMinigame zeroes it in the session. Waiting for a
    /// settled board before pausing means no cascade is still moving; waiting again after unpausing
    /// lets the crushed slots' consequences resolve before returning.
    /// </summary>
    public override System.Collections.IEnumerator Activate()
    {
        _eaten = ((TBSession)TBSessionAssistant.Instance.CurrentSession).eatenFood;
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled));
        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = true;
        yield return StartCoroutine(StartMinigame(_eaten));
        MonoService<SessionAssistant>.Instance.CurrentSession.IsPaused = false;
        yield return StartCoroutine(Utils.WaitFor(MonoService<SessionAssistant>.Instance.CurrentSession.Board.GetIsSettled));
        yield return null;
    }

    /// <summary>
    /// Pops the first queued coordinate so each activation uses one priority target. A missing key,
    /// a value of another type or an empty list returns false with position left at (0,0).
    /// </summary>
    bool GetPriorityPosition(out int2 position)
    {
        position = new int2();

        object position2;
        if (MonoService<CutSceneManager>.Instance.persistentData.TryGetValue("PriorityTargets", out position2))
        {
            var asset = position2 as System.Collections.Generic.List<int2>;
            if (asset != null && asset.Count > 0)
            {
                position = asset[0];
                asset.RemoveAt(0);
                return true;
            }
        }
        return false;
    }

    Slot GetCandidate()
    {
        Slot candidate;
        int2 targetPosition;
        if (GetPriorityPosition(out targetPosition))
        {
            // Priority coordinates are used as given, without the ranking applied to the random
            // choice.
            candidate = Board.Active[targetPosition.x, targetPosition.y];
        }
        else
        {
            candidate = GetRandomBestCandidate();
        }
        return candidate;
    }

    Slot GetRandomBestCandidate()
    {
        // Slots from the first query are ranked by highest Under.Level, with ties broken by a
        // random key from the board's generator. If that query finds nothing, the second query is
        // ordered by StandardOrderForMinigameChip and then randomly. The result is null when both
        // are empty.
        System.Collections.Generic.IEnumerable<Slot> possibleSlots = Board.Active.GetSlots(false, false, true, true, false);
        if (possibleSlots.Any())
            possibleSlots = possibleSlots.OrderByDescending(slot => slot.Under.Level).ThenBy(randSlot => Board.Active.Generator.Range(0, 1000));
        else
            possibleSlots = Board.Active.GetSlots(true, false, false, true, false).OrderBy(s => IMinigame.StandardOrderForMinigameChip(s)).ThenBy(randSlot => Board.Active.Generator.Range(0, 1000));

        return possibleSlots.FirstOrDefault();
    }

    #region Cannonball data struct

    /// <summary>
    /// SuperfoodEaten is the lookup key; Width and height are board cells passed to
    /// CanonballExplosion.
    /// </summary>
    [System.Serializable]
    public struct CannonballArea
    {
        public int SuperfoodEaten;
        public int Width;
        public int height;
    }

    /// <summary>
    /// Searches for the precise area in CannonballAreas
    /// </summary>
    CannonballArea GetCannonballData(int superFoodEaten)
    {
        // With a last entry of 4, an eaten count of 7 becomes 4 and -1 becomes 0, and the entry
        // with that exact key is returned.
        superFoodEaten = Mathf.Clamp(superFoodEaten,0,CannonballAreas.Last().SuperfoodEaten);
        return CannonballAreas.FirstOrDefault(ca=>ca.SuperfoodEaten==superFoodEaten);
    }

    #endregion

    #region Animation runner

    /// <summary>
    /// The start position is captured after the pause, so it reflects where the character stands at
    /// launch.
    /// </summary>
    private System.Collections.IEnumerator DoCharacterTakeOff()
    {
        yield return new WaitForSeconds(PauseBeforeDoTakeOff);

        _characterStartPosition = _tbchar.transform.position;
        
        _characterTakeOffPoint = _characterStartPosition + new Vector3 (0f, CalculateCharacterHeight() ,0f);

        // Take-off skips the final snap, so the character stays at the last curve point reached
        // rather than exactly at the take-off point.
        yield return DoTakeOff(_characterStartPosition, _characterTakeOffPoint, TakeOffDuration);
    }
    
    private System.Collections.IEnumerator DoCharacterFlyForward(Vector3 characterDestination)
    {
        yield return new WaitForSeconds(PauseBeforeFlyForward);

        yield return StartCoroutine(DoAnimateCharacter(_tbchar.transform.position, characterDestination, FlyToTargetDuration, FlyForwardCurve));
    } 
    
    /// <summary>
    /// The flag is set before rotating so a destroy between the two lines still undoes the turn.
    /// </summary>
    private System.Collections.IEnumerator DoCharacterFlyBack()
    {
        yield return new WaitForSeconds(PauseBeforeFlyBack);
        
        _isCharacterRotated = true;
        _tbchar.transform.Rotate(0, 0, 180);

        yield return StartCoroutine(DoAnimateCharacter(_tbchar.transform.position, _characterTakeOffPoint, FlyBackFromTargetDuration, FlyBackCurve));
    }

    /// <summary>
    /// The landing message goes out before the descent; the rotation is undone only if fly-back set
    /// the flag, which is then cleared.
    /// </summary>
    private System.Collections.IEnumerator DoCharacterLanding()
    {
        yield return new WaitForSeconds(PauseBeforeLanding);
        LandingAnimation();

        if (_isCharacterRotated)
        {
            _tbchar.transform.Rotate(0, 0, 180);
        }

        _isCharacterRotated = false;

        yield return DoLanding(_tbchar.transform.position, _characterStartPosition, LandingDuration);
    }
    /// <summary>
    /// Turns the maintained activation animation on after take-off, or on for the no-target wait;
    /// LandingAnimation turns it off again.
    /// </summary>
    public void FlipAnimation()
    {
        Messenger.Broadcast(TBSessionAssistant.TBEvents.SetMaintainActivationAnimation, true);
    }
    public void LandingAnimation()
    {
        Messenger.Broadcast(TBSessionAssistant.TBEvents.SetMaintainActivationAnimation, false);
    }
    private System.Collections.IEnumerator DoLanding(Vector3 startPosition, Vector3 endPosition, float duration)
    {
        yield return StartCoroutine(DoAnimateCharacter(startPosition, endPosition, duration, LandingCurve));
    }

    private System.Collections.IEnumerator DoTakeOff(Vector3 startPosition, Vector3 endPosition, float duration)
    {
        yield return StartCoroutine(DoAnimateCharacter(startPosition, endPosition, duration, TakeOffCurve, false));
        
    }

    /// <summary>
    /// Animate character using curve. Current default curve - jump up
    /// </summary>
    /// <param name="startPosition">Animation start position</param>
    /// <param name="endPosition">Animation end position</param>
    /// <param name="duration">Animation duration</param>
    /// <param name="curve">Easing curve</param>
    /// <param name="IsClampToEndPoint">Should value be forsefully equal to endPosition at the end</param>
    private System.Collections.IEnumerator DoAnimateCharacter(Vector3 startPosition, Vector3 endPosition, float duration,
        Vector3AdditiveCurveInterpolator curve, bool IsClampToEndPoint = true)
    {
        // The curve object holds its own endpoints, so they are reassigned before each animation
        // that uses it.
        curve.StartPoint = startPosition;
        curve.EndPoint = endPosition;

        float time = 0;
        
        // Stops early if the character has been destroyed. Time advances by smoothDeltaTime and is
        // capped at duration, so the last Interpolate call uses a fraction below 1; with duration
        // 0.5 at about 60 fps that is roughly 30 frames.
        while (_tbchar && time < duration)
        {
            _tbchar.transform.position = curve.Interpolate(time / duration);
            time += Time.smoothDeltaTime;
            if (time > duration)
            {
                time = duration;
            }
            yield return 0;
        }

        // Snaps to the exact end position that the loop never quite reaches.
        if (IsClampToEndPoint)
        {
            _tbchar.transform.position = endPosition;
        }
        
        yield return 0;
    }

    #endregion

    /// <summary>
    /// Calculate character height by TakeOffHeightInCharacters
    /// </summary>
    public float CalculateCharacterHeight()
    {
        // Also cached in _heightInCharactersConverted; with no character the raw multiplier is
        // returned as world units.
        _heightInCharactersConverted = TakeOffHeightInCharacters;
        
        //Converting in character height units
        if (_tbchar)
        {
            _heightInCharactersConverted *= _tbchar.bounds.bounds.size.y;
        }

        return _heightInCharactersConverted;
    }

    /// <summary>
    /// Main runner
    /// </summary>
    /// <param name="eatenFood"> amount of chips eaten </param>
    private System.Collections.IEnumerator StartMinigame(int eatenFood)
    {
        // The session count is zeroed while the parameter keeps the value for area lookup and
        // shake size.
        ResetSlotDamageRules();
        ((TBSession)TBSessionAssistant.Instance.CurrentSession).eatenFood = 0;
        Slot Candidate = GetCandidate();
        // A null candidate takes the no-target branch, which only flips and lands the animation.
        if (Candidate)
        {
            CannonballArea Cannonball = GetCannonballData(eatenFood);

            // The constructor already picks the rectangle placement and centre cells, so the
            // centre is ready as the flight target.
            CanonballExplosion explosion = new CanonballExplosion(Candidate.X, Candidate.Y, Cannonball.Width,
                Cannonball.height,
                DelayBetweenCrushing, effectHolder);

            // Set by the explosion's completion callback and awaited after landing.
            bool HaveExplosionFinihed = false;
            
            
            // Launch waits until the character animator reports the sub-ability can trigger.
            yield return new WaitUntil(_tbchar.CharacterAnimator.GetSubAbilityTriggerable);
            AudioAssistant.Shot("cannonball_launch");

            yield return StartCoroutine(DoCharacterTakeOff());

            FlipAnimation();
            
            yield return StartCoroutine(DoCharacterFlyForward(explosion.GetCenterOfExplosion()));

            string soundName = "cannonball_impact";
            
            // A 5x5 area with SuperfoodEaten 0 keeps the normal sound; any superfood or a side
            // over 5 switches to the large one.
            if(Cannonball.SuperfoodEaten>0||Cannonball.Width > 5||Cannonball.height>5)
                soundName = "cannonball_impact_large";
            
            AudioAssistant.Shot(soundName);

            // Started without yield so crushing and shake overlap the fly-back and landing.
            StartCoroutine(explosion.ActivateBomb(()=>HaveExplosionFinihed=true));

            StartCoroutine(DoCameraShake(eatenFood));

            yield return StartCoroutine(DoCharacterFlyBack());

            yield return StartCoroutine(DoCharacterLanding());

            yield return new WaitWhile(()=>HaveExplosionFinihed == false);
        }
        else
        {
            FlipAnimation();
            yield return new WaitForSeconds(NoTargetsFlipAnimationDuration);
            LandingAnimation();
        }
        
        // Both branches wait for effects before the minigame returns.
        yield return StartCoroutine(KeepAliveUntilEffectsDie());
    }

    /// <summary>
    /// Plays a clip after a delay without blocking its caller.
    /// </summary>
    private System.Collections.IEnumerator ShotDelay(string audioClip,float delay)
    {
        yield return new WaitForSeconds(delay);
        AudioAssistant.Shot(audioClip);
    }

    /// <summary>
    /// Shake camera delayed
    /// </summary>
    /// <param name="superfoodActivations"> Amount of superfood chips has eaten</param>
    public System.Collections.IEnumerator DoCameraShake(int superfoodActivations)
    {
        // Do initial camera shake delay
        yield return new WaitForSeconds(PauseBeforeCameraShake);

        // Shake size by eaten count: 0–2 is Small, 3–5 is Medium, 6–8 is Large and 9 or more is
        // Norvedex. The event key looks like "Medium_" followed by SpecialActivationEffectName.
        CameraPresets magnitude = CameraPresets.Small;

        //Pick up magnitude
        if(superfoodActivations<=2)
            magnitude = CameraPresets.Small;
        else if(superfoodActivations>=3&&superfoodActivations<=5)
            magnitude = CameraPresets.Medium;
        else if(superfoodActivations>=6&&superfoodActivations<=8)
            magnitude = CameraPresets.Large;
        else magnitude = CameraPresets.Norvedex;

        Messenger.Broadcast(CameraHelper.OnCameraShake, magnitude + "_" + SpecialActivationEffectName);
    }

    /// <summary>
    /// Polls effectHolder's child count each frame for at most 2 seconds of smoothDeltaTime, and
    /// logs an error only when that time ran out first.
    /// </summary>
    private System.Collections.IEnumerator KeepAliveUntilEffectsDie()
    {
        float maxTimeAlive = 2f;
        while (effectHolder.childCount > 0 && maxTimeAlive>0f)
        {
            maxTimeAlive -= Time.smoothDeltaTime;
            yield return null;
        }

        // If maxTime is 0 
        if(maxTimeAlive<=0f)
            Log.Error("There were lingering effects in CannonballMinigame, make sure they all destroy themselves via animation events.");
    }
}
