using UnityEngine;
using System.Linq;
using System.Collections;
using System;
using SharedCore;

/// <summary>
/// Hooks into a number of Board events and initiates the appropriate
/// messaging around the cascade emaphatic targeting at a move-by-move
/// level.
/// </summary>
public class CascadeEmphaticManager : MonoService<CascadeEmphaticManager>, IBoardSettleBlocker
{
    public static class Events
	{
		public const string InitiatingCascadeEmphatic = "InitiatingCascadeEmphatic";
	}

	[System.Serializable]
	public class ThresholdGameObjectAssociation
	{
		public int Threshold;
		public GameObject EffectObject;
		public string SoundEffectName;
	}

	/// <summary>
	/// Start sorts these by Threshold, highest first. The scan in PerformPreSettleOperation and the
	/// gate in ReactToBoardAboutToSettle both rely on that order.
	/// </summary>
	public ThresholdGameObjectAssociation[] CascadeCountThresholdEffects;

	protected bool _emphaticPlayedOnThisMove;
	protected Board _focalBoard;

	public int BlockingResolutionPriority { get { return 300; } }

	/// <summary>
	/// Register for event broadcasts
	/// </summary>
	protected void OnEnable()
	{
		Messenger.AddListener<Board>(Board.OnBoardAboutToSettle, ReactToBoardAboutToSettle);
		Messenger.AddListener(SessionAssistant.Events.OnSwapEvent, ReactToMoveMade);
	}

	/// <summary>
	/// Unregister for event broadcasts
	/// </summary>
	protected void OnDisable()
	{
		Messenger.RemoveListener<Board>(Board.OnBoardAboutToSettle, ReactToBoardAboutToSettle);
		Messenger.RemoveListener(SessionAssistant.Events.OnSwapEvent, ReactToMoveMade);
	}

	protected void Start()
	{
		// Save off the thresholds in descending order
		if(CascadeCountThresholdEffects != null && CascadeCountThresholdEffects.Length > 0)
		CascadeCountThresholdEffects = CascadeCountThresholdEffects.OrderByDescending(effect => effect.Threshold).ToArray();
	}

	/// <summary>
	/// Evaluates the conditions for a cascade emaphatic, highlighting a character if
	/// met
	/// </summary>
	public IEnumerator PerformPreSettleOperation()
	{
		// Evaluate threshold
		int effectIdx = -1;
		// With the descending order, the first threshold met is the largest one. For example, with
		// thresholds 10, 6 and 3 and a cascade count of 7, the effect for 6 plays.
		for(int i=0; i < CascadeCountThresholdEffects.Length; ++i)
		{
			if(_focalBoard.CascadeMatchCountOnCurrentMove >= CascadeCountThresholdEffects[i].Threshold)
			{
				effectIdx = i;
				break;
			}
		}

		// Emphatic time!!!
		if(effectIdx > -1)
		{
			Messenger.Broadcast(Events.InitiatingCascadeEmphatic);

			AudioAssistant.Shot(CascadeCountThresholdEffects[effectIdx].SoundEffectName);
			CascadeCountThresholdEffects[effectIdx].EffectObject.SetActive(true);

			Animation anim = CascadeCountThresholdEffects[effectIdx].EffectObject.GetComponent<Animation>();
			// The do-while always yields at least one frame before reading isPlaying, so the
			// animation can start first. The effect is hidden once it stops.
			do
			{
				yield return null;
			}
			while(anim.isPlaying);

			CascadeCountThresholdEffects[effectIdx].EffectObject.SetActive(false);
		}
	}

	protected void ReactToMoveMade()
	{
		// Cleared on every swap so the emphatic can play again, but at most once per move.
		_emphaticPlayedOnThisMove = false;
	}

	protected void ReactToBoardAboutToSettle(Board board)
	{
		// Kept for PerformPreSettleOperation, which runs later and reads the cascade count from
		// this board.
		_focalBoard = board;

		// If we got here on the initial load, bail
		if(_focalBoard.TargetsReached)
		return;

		// If we got here without a move, bail
		if(MonoService<SessionAssistant>.Instance.CurrentSession.MovesCount <= 0 && !_focalBoard.TargetsReached)
		return;

		// Do we need to do/have already done something here?
		if(_emphaticPlayedOnThisMove || CascadeCountThresholdEffects == null || CascadeCountThresholdEffects.Length == 0 || _focalBoard.CascadeMatchCountOnCurrentMove < CascadeCountThresholdEffects[CascadeCountThresholdEffects.Length - 1].Threshold)
		return;

		// The flag is set before registering, so further settle events in the same move don't
		// register again. The last element is the lowest threshold, so registration only happens
		// when some effect will fire.
		_emphaticPlayedOnThisMove = true;

		// Register with the board
		_focalBoard.RegisterSettleBlocker(this);
	}
}
