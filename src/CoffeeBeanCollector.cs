using System.Collections;
using SharedCore;
using UnityEngine;

/// <summary>
/// Collection bits unique to the coffee bean chips
/// </summary>
public class CoffeeBeanCollector : ChipCollector 
{
	// Target information
	protected TargetData _targetData;
	/// <summary>
	/// Kept so OnRecycle can stop a lookup that is still waiting for the board.
	/// </summary>
	protected Coroutine _targetSeekingCoroutine;

	public int MinimumCollectionScore = 200;

	protected void OnEnable()
	{
		// Runs on every enable. The lookup is deferred until the chip and its board exist.
		_targetSeekingCoroutine = StartCoroutine(GetTargetData());
	}

	public override void OnRecycle()
	{
		// Stopping the lookup means a recycled chip cannot later receive a target from its
		// previous life.
		if(_targetSeekingCoroutine != null)
		{
			StopCoroutine(_targetSeekingCoroutine);
			_targetSeekingCoroutine = null;
		}

		_targetData = null;
	}

	/// <summary>
	/// The Coffee Bean collector does not count if it's the target
	/// </summary>
	public override bool CountInScore()
	{
		// This coffee bean is the target, don't count it
		if(_targetData != null && self.Board.GetRemaining(_targetData) > 0)
		return false;
		else
		return base.CountInScore();
	}

	/// <summary>
	/// Retrieves the target that this chip is contributing to
	/// </summary>
	protected IEnumerator GetTargetData()
	{
		// Wait for the board to become prepared
		while(!self || !self.Board)
		yield return 0;

		// The target looked up is brown, power 0, with an empty string key.
		_targetData = self.Board.GetTargetFor(ChipColor.Brown, 0, string.Empty);

		// Cleared so OnRecycle knows there is nothing left to stop.
		_targetSeekingCoroutine = null;
	}

	/// <summary>
	/// Sets the chip's score to at least a minimum value then proceeds with flying towards the 
	/// target collector.
	/// </summary>
	protected override IEnumerator FlyToTargetCollectorAndDestroy(GameObject go, int index, bool isSetPose = false, CharacterAccessory accessory = null)
	{
		EffectMessageData effectData= new EffectMessageData { EffectChip = self, Position = new Vector2(self.X, self.Y) };

		// The score is raised, never lowered. For example, 150 becomes 200, while 350 stays 350.
		self.baseScore = Mathf.Max(self.baseScore, MinimumCollectionScore);

		effectData.RegisterAffectedChip(self);
		// The summary is sent before the flight, with this chip as the only affected chip.
		Messenger.Broadcast<Board, EffectMessageData>(global::Board.OnEffectSummary, self.Board, effectData);

		yield return base.FlyToTargetCollectorAndDestroy(go, index, isSetPose, accessory);
	}
}
