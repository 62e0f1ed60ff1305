using System.Collections;
using UnityEngine;
using System.Linq;

/// <summary>
/// Drives the level character's Animator parameters and plays footstep sounds from animation
/// events. Public entry points initialise lazily, so they can be called before Awake.
/// </summary>
[RequireComponent( typeof( Animator ) )]
public class InLevelCharacterAnimator : MonoBehaviour
{
	// ------------  PUBLIC MEMBER VARIABLES

	/// <summary>
	/// The base volume of the footstep sound.
	/// </summary>
	public float foot_Step_volume = 0.5f;

	public float foot_volume_variance = 0.05f;  // random change of foot volume up/down each step
	public float foot_pitch_variance = 0.1f;    // random change of pitch up/down each step

	/// <summary>
	/// The sound that plays when a character stops
	/// by way of an animation.
	/// </summary>
	public string footStepStopSound = string.Empty;

	// ------------  PROTECTED MEMBER VARIABLES
	protected const string EatFoodTrigger = "EatFood";
	protected const string CelebrateTrigger = "Celebrate";
	protected const string FailTrigger = "Fail";
	protected const string IdleBreakoutTrigger = "IdleBreakout";
	protected const string ActivateAbilityTrigger = "ActivateAbility";
	protected const string RunningBool = "Running";
	protected const string MovesRemainingTrigger = "MovesRemaining";
	protected const string SuperfoodInFlightBool = "SuperfoodInFlight";
	protected const string TargetsReachedState = "TargetsReached";
	protected const string MaintainActivationState = "MaintainActivationState";
	protected const string TransitionToChew = "TransitionToChew";

	protected const string IdleStatesTag = "Idle";
	protected const string EatingStatesTag = "Eating";
	protected const string ChewingAnimationState = "Chew";
	protected const string CatchingAnimationState = "Catch";
	protected const string ChewToOpenAnimationState = "ChewToOpen";
	protected const string MouthOpenAnimationState = "HoldMouthOpen";
	protected const string MouthClosingAnimationState = "CloseMouth";
	protected const string RunAnimationState = "Run";

	protected int _chewingStateHash;
	protected int _catchingStateHash;
	protected int _chewToOpenStateHash;
	protected int _mouthOpenStateHash;
	protected int _mouthClosingStateHash;
	protected int _runStateHash;
	private bool initialized;

	protected Animator _animator;

	protected Coroutine _idleBreakoutCoroutine;

	// Let's have a boolean instead of using the trigger to prevent duplicate animations!
	protected bool _activateAbilityTriggerable = false;
	protected bool _activateSubAbilityTriggerable = false;

	/// <summary>
	/// Reading this property consumes the flag. It returns true once and then clears it, so only
	/// one reader sees each activation.
	/// </summary>
	public bool ActivateAbilityTriggerable
	{
		get
		{
			if ( _activateAbilityTriggerable ) { _activateAbilityTriggerable = false; return true; }

			return false;
		}
		set
		{
			_activateAbilityTriggerable = value;
		}
	}

	public void SetAbilityTriggerable()
	{
		ActivateAbilityTriggerable = true;
	}

	// the new subsignal system for level 1700 ... 
	public bool ActivateSubAbilityTriggerable
	{
		get
		{
			if ( _activateSubAbilityTriggerable ) { _activateSubAbilityTriggerable = false; return true; }

			return false;
		}
		set
		{
			_activateSubAbilityTriggerable = value;
		}
	}

	public void SetSubAbilityTriggerable()
	{
		ActivateSubAbilityTriggerable = true;
	}

	public bool GetSubAbilityTriggerable()
	{
		return ActivateSubAbilityTriggerable;
	}

	/// <summary>
	/// This is not a pure query, because a true result clears the flag.
	/// </summary>
	public bool GetActivateAbilityTriggerable()
	{
		return ActivateAbilityTriggerable;
	}


	private void Awake()
	{
		LazyInitialize();
	}

	/// <summary>
	/// The initialized guard makes Initialize run only once, however many entry points call this.
	/// </summary>
	private void LazyInitialize()
	{
		if ( !initialized )
		{
			initialized = true;
			_animator = GetComponent<Animator>();
			Initialize();
		}
	}

	protected virtual void OnEnable()
	{
		_idleBreakoutCoroutine = StartCoroutine( IdleBreakoutCoroutine() );
	}

	protected virtual void OnDisable()
	{
		if ( null != _idleBreakoutCoroutine )
		{
			StopCoroutine( _idleBreakoutCoroutine );
			_idleBreakoutCoroutine = null;
		}
	}

	protected virtual void Initialize()
	{
		_chewingStateHash = Animator.StringToHash( ChewingAnimationState );
		_runStateHash = Animator.StringToHash( RunAnimationState );

		// CORGI-382, CORGI-366 - Critical Path - Chew Eat State Animation Bug
	    _catchingStateHash = Animator.StringToHash(CatchingAnimationState);
		_chewToOpenStateHash = Animator.StringToHash(ChewToOpenAnimationState);
		_mouthOpenStateHash = Animator.StringToHash(MouthOpenAnimationState);
	    _mouthClosingStateHash = Animator.StringToHash(MouthClosingAnimationState);
	}

	public float GetRunBlendWeight()
	{
		LazyInitialize();

		// A controller with no Run state on layer 0 reports full weight (1) rather than 0.
		if ( !_animator.HasState( 0, _runStateHash ) )
			return 1;

		if (_animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _runStateHash ||
			_animator.GetNextAnimatorStateInfo(0).shortNameHash == _runStateHash)
		{
			AnimatorClipInfo[] clipInf = _animator.GetCurrentAnimatorClipInfo(0);
			// AnimatorClipInfo is a struct, so no match yields a default value with a null clip.
			// The clip-name match is a case-insensitive substring match on "run".
			AnimatorClipInfo RunClip = clipInf.FirstOrDefault(anim => anim.clip.name.ToLower().Contains("run"));

			// At least one clip contains running, and we should return that value unless they are blending with another animation.
			if ( RunClip.clip != null )
				return RunClip.weight;

			// There's no running animation in this clip
			return 0;

		}
        
        // Must not be in ANY run state
        return 0;
	}

	/// <summary>
	/// These state queries do not call LazyInitialize, so they rely on Awake having already set
	/// _animator.
	/// </summary>
	public bool GetInIdleState()
	{
		// Different animation properties require different animation behavior.
		// Internal locking used to ensure that we are not screwing up if already going into the next state.
		return _animator.GetCurrentAnimatorStateInfo( 0 ).IsTag( IdleStatesTag );
	}

	public bool GetInEatingActivationSequence()
	{
		// Different animation properties require different animation behavior.
		// Internal locking used to ensure that we are not screwing up if already going into the next state.
		return _animator.GetCurrentAnimatorStateInfo( 0 ).IsTag( EatingStatesTag );
	}

	public bool GetInChewingAnimationState()
	{
		// ... is the chewing state fired?
		return _animator.GetCurrentAnimatorStateInfo( 0 ).shortNameHash == _chewingStateHash;
	}

	/// <summary>
	/// HoldMouthOpen counts as catching only while the Animator is not already moving on to
	/// CloseMouth.
	/// </summary>
	public bool GetInCatchingOrAboutToCatchAnimationState()
	{
        // Are we in either of the mouth to catch superfood states?
        
        // CORGI-382, CORGI-366 - Critical Path - Chew Eat State Animation Bug
	    return
            _animator.GetCurrentAnimatorStateInfo( 0 ).shortNameHash == _catchingStateHash
            || _animator.GetNextAnimatorStateInfo( 0 ).shortNameHash == _catchingStateHash
			|| _animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _chewToOpenStateHash
			|| _animator.GetNextAnimatorStateInfo(0).shortNameHash == _chewToOpenStateHash
			|| _animator.GetNextAnimatorStateInfo( 0 ).shortNameHash == _mouthOpenStateHash
			|| (_animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _mouthOpenStateHash
			&& !(_animator.GetNextAnimatorStateInfo(0).shortNameHash == _mouthClosingStateHash)
		    );
    }

	/// <summary>
	/// Each pass waits 30–60 seconds. It then starts the next pass and stores its handle, so
	/// OnDisable always stops the pass that is currently live.
	/// </summary>
	protected virtual System.Collections.IEnumerator IdleBreakoutCoroutine()
	{
		// Wait some time before an iteration (breakout purpose), and check if we are idle
		// (we should stop breaking out if we were not idle).
		yield return new WaitForSeconds( Random.Range(30.0f,60.0f));
		if ( GetInIdleState() )
			InvokeIdleBreakout();

		_idleBreakoutCoroutine = StartCoroutine( IdleBreakoutCoroutine() );
	}

	public virtual void InvokeEatFood()
	{
		// A pending ability signal is discarded when food is eaten, so it cannot fire afterwards.
		ActivateAbilityTriggerable = false;

		ResetInterferingTriggers();

		// Likely this is only triggered when the element is jumping towards the character from the direction of the tile.
		// We aren't able to accurately predict when it is touching the character in order to properly play this state.
		// This animation will play after EatFood, so all we need to do is make sure we do this only if EatFood isn't
		// already triggered, and is not yet in effect.
		if (!GetInCatchingOrAboutToCatchAnimationState() && _animator )
			_animator.SetTrigger(EatFoodTrigger);
	}

	public virtual void InvokeCelebrate()
	{
		LazyInitialize();

		ResetInterferingTriggers();

		_animator.SetTrigger( CelebrateTrigger );
	}

	public virtual void InvokeFail()
	{
		LazyInitialize();

		ResetInterferingTriggers();

		_animator.SetTrigger( FailTrigger );
	}

	public virtual void InvokeTargetsReached()
	{
		LazyInitialize();

		_animator.SetBool( TargetsReachedState, true );
	}

	public void InvokeIdleBreakout()
	{
		LazyInitialize();

		_animator.SetTrigger( IdleBreakoutTrigger );
	}

	// Deprecated
	public virtual void InvokeActivateAbility()
	{
		LazyInitialize();

		_animator.SetTrigger( ActivateAbilityTrigger );
	}

	public virtual void SetRunningState( bool running )
	{
		LazyInitialize();

		//---- mute the footsteps if running = false
		if (running==false)
		{
			// The check lets running stop even when no AudioAssistant service exists.
			if (MonoService<AudioAssistant>.HasInstance ())
			{
				MonoService<AudioAssistant>.Instance.muteFootsteps(1.0f);
			}
		}

		_animator.SetBool( RunningBool, running );
	}

	public virtual void SetSuperfoodInFlightState( bool inflight )
	{
		LazyInitialize();

		_animator.SetBool( SuperfoodInFlightBool, inflight );
	}

	public virtual void SetMaintainActivationState( bool maintainActivation )
	{
		LazyInitialize();

		_animator.SetBool( MaintainActivationState, maintainActivation );
	}

	public virtual void SetMovesRemaining( int moveRemaining )
	{
		LazyInitialize();

		_animator.SetInteger( MovesRemainingTrigger, moveRemaining );
	}

	// CORGI-382, CORGI-366 - Critical Path - Chew Eat State Animation Bug
	public virtual void SetTransitionToChew(bool transitionToChew)
	{
		LazyInitialize();

		_animator.SetBool(TransitionToChew, transitionToChew);
	}

	public virtual void Reset()
	{
		LazyInitialize();

		ActivateAbilityTriggerable = false;

		// set to default state on reset
		_animator.SetInteger( MovesRemainingTrigger, 10 );

		_animator.SetBool( RunningBool, false );
		_animator.SetBool( SuperfoodInFlightBool, false );
		_animator.SetBool( MaintainActivationState, false );

		_animator.ResetTrigger( ActivateAbilityTrigger );
		_animator.ResetTrigger( IdleBreakoutTrigger );
		_animator.ResetTrigger( FailTrigger );
		_animator.ResetTrigger( CelebrateTrigger );
		_animator.ResetTrigger( EatFoodTrigger );

		_animator.SetBool( TargetsReachedState, false );
	}

	/// <summary>
	/// EatFood is reset together with Fail and Celebrate, so a queued eat cannot override a newly
	/// triggered end-of-level animation.
	/// </summary>
	protected virtual void ResetInterferingTriggers()
	{
		// I am NOT sure that EatFood should be reset here. It caused problems.
		// I think that there was a situation that not resetting it here would have caused a problem.
		LazyInitialize();

		_animator.ResetTrigger( FailTrigger );
		_animator.ResetTrigger( CelebrateTrigger );
		_animator.ResetTrigger( EatFoodTrigger );
	}

	/// <summary>
	/// (From animation event) Triggers the audio shot for the passed in string.
	/// </summary>
	/// <param name="shotName">Shot name.</param>
	public void AudioShot(string shotName)
	{
		if (!string.IsNullOrEmpty(shotName))
		{
			AudioAssistant.Shot(shotName);
		}
	}

	/// <summary>
	/// Triggers the footstep audio.
	/// This includes pitch/volume variance for more natural footsteps.
	/// </summary>
	public void AudioShotFootStep(string shotName)
	{
		// With the defaults, volume falls in 0.45–0.55 and pitch in 0.9–1.1. The clamp only takes
		// effect when the base volume sits within the variance of 0 or 1.
		float footstepVol = foot_Step_volume + Random.Range (-foot_volume_variance, foot_volume_variance);
		float footstepPitch = 1 + Random.Range (-foot_pitch_variance, foot_pitch_variance);

		// ensures volume is never set above 1 or less than 0.
		footstepVol = Mathf.Clamp01(footstepVol);

		// Muted footsteps are skipped, but the stop sound below plays whatever the mute state.
		if (!string.IsNullOrEmpty (shotName)) 
		{
			if (!MonoService<AudioAssistant>.Instance.areFootstepsMuted ())
			{
				MonoService<AudioAssistant>.Instance.ShotHandle (shotName, footstepVol, 5, footstepPitch);
			}
		} 
		else if (!string.IsNullOrEmpty (footStepStopSound)) 
		{
			MonoService<AudioAssistant>.Instance.ShotHandle (footStepStopSound, footstepVol, 5, footstepPitch);
		} 
	}

}
