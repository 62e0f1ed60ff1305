/*
 * Drives the in-level character's animator and sounds from game events. OnEnable subscribes the
 * handlers to Messenger events and OnDisable removes the same set. Superfood feedback is timed by
 * two coroutines. ETA announcements widen an arrival window, and the first coroutine triggers the
 * eat animation shortly before the soonest arrival. The second clears the in-flight state at the
 * latest arrival and starts a looping chew sound, which later eat, ability or reset events stop.
 * Board resets stop both coroutines and reset the animator.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static TBSessionAssistant;
using SharedCore;

public class TBCharacter : Character 
{

	public GameObject VisualFxAnchorPoint;
	public ChipColor FavoriteColor;
	private float _soonestFoodArrivalTime;
	private float _latestFoodArrivalTime;
	private Coroutine _waitingForFoodCoroutine;
	private Coroutine _waitingForFoodToStopCoroutine;
	private AudioSource myChewSound;
	public float sfx_superfood_chew_pitch = 1f;

	/// <summary>
	/// Numeric values are explicit, and CharacterColorMap gives each of them a chip color, with
	/// None mapped to Random.
	/// </summary>
	public enum ECharacter
	{
		None = 0,
		Brecky = 1,
		Dozer = 2,
		Frank = 3,
		Fritz = 4,
		Grrreg = 5,
		Rudy = 6
	}

	public static Dictionary<ECharacter, ChipColor> CharacterColorMap = new Dictionary<ECharacter, ChipColor>()
    {
      { ECharacter.None, ChipColor.Random },
      { ECharacter.Brecky, ChipColor.Purple },
      { ECharacter.Dozer, ChipColor.Orange },
      { ECharacter.Frank, ChipColor.Blue },
      { ECharacter.Fritz, ChipColor.Red },
      { ECharacter.Grrreg, ChipColor.Yellow },
      { ECharacter.Rudy, ChipColor.Green }
    };

	/// <summary>
	/// WaitForSuperfoodArrival calls OnEatSuperFood this many seconds before the soonest announced
	/// arrival.
	/// </summary>
	private float _catchAnimationMouthReadyTime = 1.2f;

	public static float SuperfoodArrivalDuration = 0.77f;

    protected override void Awake()
    {
        StopAllCoroutines();

        base.Awake();
		Messenger.AddListener<Chip, Chip>(Board.OnSwap, (first, second) => this.CheckCharacterBecameNervous());

	    // The animator is looked up in children first and only added to this object when none is
	    // found.
	    if (CharacterAnimator == null)
	    {
		    CharacterAnimator = GetComponentInChildren<InLevelCharacterAnimator>();
	    }

		if ( CharacterAnimator == null )
		{
			CharacterAnimator = this.gameObject.AddComponent<InLevelCharacterAnimator>();
		}
    }

    protected override void OnEnable()
    {	
    	base.OnEnable();

    	Messenger.AddListener( TBEvents.CharacterAbilityActivated, OnAbilityActivate );
		Messenger.AddListener<bool>( TBEvents.SetMaintainActivationAnimation, ReactToSetMaintainActivationAnimation );
		Messenger.AddListener<int>( SessionAssistant.Events.OnMoveCountSet, OnMoveCountSet );
		Messenger.AddListener<Board>(SessionAssistant.Events.OnBoardFailed, OnBoardFailed);
		Messenger.AddListener(SessionAssistant.Events.OnExtraMovesAdded, OnExtraMovesAdded);
		Messenger.AddListener<LevelData, bool>(SessionAssistant.Events.OnLevelCompleted, OnLevelCompleted);
		Messenger.AddListener(Board.OnFinalBoardCompleted, OnFinalBoardCompleted);
		Messenger.AddListener<Board>(Board.OnBoardReset, ResetAnimator);
		Messenger.AddListener<float>( SuperfoodCollector.Events.EtaAnnouncement, OnSuperfoodEtaAnnouncement );
		Messenger.AddListener( TBEvents.CharacterAbilityActivationConfirmed, OnAbilityActivationConfirmed );
		// Each enable clears the pending-activation flag and stops any chew sound left from
		// before.
		Reset();
    }
    
    protected override void OnDisable()
    {
    	base.OnDisable();

    	Messenger.RemoveListener( TBEvents.CharacterAbilityActivated, OnAbilityActivate );
		Messenger.RemoveListener<bool>( TBEvents.SetMaintainActivationAnimation, ReactToSetMaintainActivationAnimation );
		Messenger.RemoveListener<int>( SessionAssistant.Events.OnMoveCountSet, OnMoveCountSet );
		Messenger.RemoveListener<Board>(SessionAssistant.Events.OnBoardFailed, OnBoardFailed);
		Messenger.RemoveListener(SessionAssistant.Events.OnExtraMovesAdded, OnExtraMovesAdded);
		Messenger.RemoveListener<LevelData, bool>(SessionAssistant.Events.OnLevelCompleted, OnLevelCompleted);
		Messenger.RemoveListener(Board.OnFinalBoardCompleted, OnFinalBoardCompleted);
		Messenger.RemoveListener<Board>(Board.OnBoardReset, ResetAnimator);
		Messenger.RemoveListener<float>( SuperfoodCollector.Events.EtaAnnouncement, OnSuperfoodEtaAnnouncement );
		Messenger.RemoveListener( TBEvents.CharacterAbilityActivationConfirmed, OnAbilityActivationConfirmed );
		killChewSound();
		// Deactivation stops running coroutines, so their handles are cleared to let new waits start.
		_waitingForFoodCoroutine = null;
		_waitingForFoodToStopCoroutine = null;
    }
    
    public override void Reset()
    {
    	base.Reset();

		IsPendingActivation = false;
		killChewSound();
    }

    #region Animation Triggers
	public void OnAbilityActivationConfirmed() 
    {
		if (CharacterAnimator != null)
		{
			CharacterAnimator.SetTransitionToChew(false);
		}
	}
	
	public void OnEatSuperFood() 
    {
		if (CharacterAnimator != null)
		{
			CharacterAnimator.InvokeEatFood();
		}
		killChewSound();
	}
	
	public void OnAbilityActivate() 
    {
		if (CharacterAnimator != null)
		{
			CharacterAnimator.InvokeActivateAbility();
		}
		killChewSound();
	}

	public void OnMoveCountSet(int moveCount) 
    {
		if (CharacterAnimator != null)
		{
			CharacterAnimator.SetMovesRemaining(moveCount);
		}
	}

	public void OnBoardFailed(Board board)
	{
		if (CharacterAnimator != null)
		{
			CharacterAnimator.InvokeFail();
		}
	}

	public void OnFinalBoardCompleted() 
    {
		if (CharacterAnimator != null)
		{
			CharacterAnimator.InvokeTargetsReached();
		}
		if( Game.Instance.doFinalBoardSting )
		{
			AudioAssistant.FadeMusicInOut(0f,Game.Instance.stingFadeMusicOutTime,false);
			AudioAssistant.Instance.ShotDelay("sfx_sting_end_game",Game.Instance.stingDelayStart,Game.Instance.stingVolume,1 );
		}
	}
	
	public void OnExtraMovesAdded() 
    {
		if (CharacterAnimator != null)
		{
			CharacterAnimator.InvokeCelebrate();
		}
	}

	public void OnCascadeEmphatic()
	{
		if (CharacterAnimator != null)
		{
			CharacterAnimator.InvokeCelebrate();
			// The chew transition is requested only during an eating activation sequence;
			// OnAbilityActivationConfirmed sets it back to false.
			if (CharacterAnimator.GetInEatingActivationSequence()) {
				CharacterAnimator.SetTransitionToChew(true);
			}
		}
	}
	
	public void OnLevelCompleted(LevelData levelData, bool passedLevel) 
    {
		if (CharacterAnimator != null)
		{
			if (passedLevel)
			{
				CharacterAnimator.InvokeCelebrate();
			}
		}
	}
	#endregion
	#region Character Feedback
	public void CheckCharacterBecameNervous()
	{
		// Nervousness applies only to score-limited levels that have a character, and only on a
		// swap made while the session's MovesCount is exactly 3.
		if( Board.Active.Level.Limitation != Limitation.Score )
		{
			return;
		}
		if( Board.Active.Level.Character != TBCharacter.ECharacter.None && 
			SessionAssistant.Instance.CurrentSession.MovesCount == 3 )
		{
			CutSceneManager.Instance.ShowCharacterWithEmotion(Board.Active.Level.Character,"NervousIdle");
		}
	}

	public void ReactToSetMaintainActivationAnimation( bool maintainState )
	{
		this.CharacterAnimator.SetMaintainActivationState(maintainState);
	}
	
	public void OnSuperfoodEtaAnnouncement( float eta )
	{
		// The late end of the window only grows, while the soonest time resets to the new ETA once
		// the stored one has passed. For example, with soonest 10 and latest 12 at time 11, an ETA
		// of 14 gives soonest 14 and latest 14; at time 9, an ETA of 8 gives soonest 8 and latest
		// 12.
		_latestFoodArrivalTime = System.Math.Max( eta, _latestFoodArrivalTime );
		_soonestFoodArrivalTime = _soonestFoodArrivalTime < Time.time ?
			eta : Mathf.Min( _soonestFoodArrivalTime, eta );

		// Only one wait runs at a time; later announcements change the shared fields it polls
		// instead of starting another wait.
		if( _waitingForFoodCoroutine == null )
		{
			_waitingForFoodCoroutine = StartCoroutine( WaitForSuperfoodArrival() );
		}

		this.CharacterAnimator.SetSuperfoodInFlightState(true);
	}
	
	private IEnumerator WaitForSuperfoodArrival()
	{
		// Polls once per frame. With the soonest arrival at 5.0 and the 1.2 lead, the eat
		// animation fires at time 3.8.
		while( Time.time < _soonestFoodArrivalTime - _catchAnimationMouthReadyTime )
		{
			yield return 0;
		}

		// The handle is cleared before eating, so an announcement after this point starts a fresh
		// wait.
		_waitingForFoodCoroutine = null;

		if( _waitingForFoodToStopCoroutine == null )
		{
			_waitingForFoodToStopCoroutine = StartCoroutine( WaitForSuperfoodToFinishArriving() );
		}

		this.OnEatSuperFood();
	}
	
	private IEnumerator WaitForSuperfoodToFinishArriving()
	{
		// The in-flight state stays set until the latest announced arrival; the returned sound
		// handle is kept so killChewSound can stop it.
		while( Time.time < _latestFoodArrivalTime )
		{
			yield return 0;
		}
		this.CharacterAnimator.SetSuperfoodInFlightState(false);
		_waitingForFoodToStopCoroutine = null;
		myChewSound = AudioAssistant.Instance.ShotHandle("sfx_superfood_chew",1f,99,sfx_superfood_chew_pitch,true);
	}

	private void killChewSound()
	{
		// Stops the sound and destroys its object, then clears the handle, so repeated calls do
		// nothing.
		if (myChewSound != null) 
		{
			myChewSound.Stop ();
			Destroy(myChewSound.gameObject);
			myChewSound = null;
		}
	}
	#endregion
	#region Private Methods
	private void ResetAnimator( Board board )
	{
		// Both waits are stopped and their handles cleared, so the next ETA after a board reset
		// starts a fresh wait.
		if( _waitingForFoodCoroutine != null )
		{
			StopCoroutine( _waitingForFoodCoroutine );
			_waitingForFoodCoroutine = null;
		}
		if( _waitingForFoodToStopCoroutine != null )
		{
			StopCoroutine( _waitingForFoodToStopCoroutine );
			_waitingForFoodToStopCoroutine = null;
		}
		CharacterAnimator.Reset();
	}
	#endregion

	public void AudioShotSFX(string shotName)
	{
		// Null or empty shot names are ignored.
		if(!string.IsNullOrEmpty(shotName))
		{
			AudioAssistant.Shot(shotName);	
		}
	}
}
