/*
 * Chest node for the factory-challenge event map. It counts as complete once the challenge
 * progression reaches the region's level count, and it keeps its reward state in the profile's
 * LocalEventsRewardsInt table. It opens through a task chain that saves the postponed state, plays
 * the open animation, waits for the animation callback, runs the inherited reward flow and
 * refreshes the node. OnEnable tells lid listeners to show or hide, depending on the open flag
 * that base.OnEnable computes first.
 */
using System.Collections.Generic;
using UnityEngine;
using SharedCore;

public class ChallengeEventChest : EventChestNode
{
	/// <summary>Reward states as GetChestRewardState gives them: complete but not yet marked, and granted.</summary>
	public static class RewardState
	{
		public const int ReadyForRestore = (int)ChestState.LOCKED;
		public const int Collected = (int)ChestState.REWARD_GRANTED;
	}

	public GameObject[] DisableWhenOpen;

	public override bool IsComplete()
	{
		// Without the event service, or with a current RegionsAssistant that is not a
		// ChallengeRegionsAssistant, the chest is never complete.
		if (MonoService<LimitedTimeEventAssistant>.Instance)
		{
			var progression = MonoService<LimitedTimeEventAssistant>.Instance.GetProgressionForEvent(EventId, LimitedTimeEventAssistant.EventType.FactoryChallenge);
			var challengeRegionsAssistant = RegionsAssistant.Instance as ChallengeRegionsAssistant;

			if (challengeRegionsAssistant)
			{
				// Example: with LevelsForEventRegion 15, a max completed level of 15 or more
				// completes the chest, but 14 does not.
				return progression.MaxCompletedLevel() >= challengeRegionsAssistant.LevelsForEventRegion;
			}
		}

		return false;
	}

    public override int GetChestRewardState()
	{
		// Reads the local table rather than the base class's EventsRewardsInt. A missing event or
		// chest entry reads as 0, which is LOCKED.
		if (MonoService<BackendService>.Instance.LocalProfile.LocalEventsRewardsInt.ContainsKey(EventId)
			&& MonoService<BackendService>.Instance.LocalProfile.LocalEventsRewardsInt[EventId].ContainsKey(ChestId))
		{
			return MonoService<BackendService>.Instance.LocalProfile.LocalEventsRewardsInt[EventId][ChestId];
		}

		return 0;
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();

		// _isChestCompleteAndOpen is set by base.OnEnable from the saved state, so the base call
		// has to come first.
		if (_isChestCompleteAndOpen)
		{
			Messenger.Broadcast(ChallengeRegionsAssistantEvents.OnHideLid);
		}
		else
		{
			Messenger.Broadcast(ChallengeRegionsAssistantEvents.OnShowLid);
		}
	}

	public override void OnClick()
	{
		// Taps are ignored while map input is disabled or once the chest is open. Otherwise the
		// popup gets the current reward list.
		if (!MapAssistant.Camera.DisableAllInput && !_isChestCompleteAndOpen)
		{
			MonoService<UIAssistant>.Instance.ShowPage("FactoryChallengeRewardPopup", chestReward);
		}
	}

	public override void RecoverReward()
	{
		// Recovery runs only when this node's _level is within the levels loaded for the active
		// path. The base method then grants the state if the chest is complete but not yet
		// granted.
		var intState = _level <= RegionsAssistant.Instance.MaxLoadedLevelOfActivePath();

		if (intState)
		{
			base.RecoverReward();
		}
	}

	public override Task PlayerMovedOnThisButtonTask()
	{
		// The chest is marked REWARD_POSTPONED before any step runs, so an interrupted chain
		// leaves a state below granted that recovery can still find.
		SaveStateThatUserShouldGetTheReward();

		var task = new Task("PlayerMovedOnThisChestButton", lockInput: false, recentTask: true, autoDeactivateOnFinished: true);
		task.onStart +=
			delegate (Task t)
			{
				Animator.SetBool("IsOpen", true);
				onArriveEvent.Invoke();
				MonoService<AudioAssistant>.Instance.ShotDelay("sfx_lucky_draw_chest_open", 0.05f, 1f, 5);
			};


		// Blocks until OnAnimationChestOpenFinished sets the flag, so the reward popup shows only
		// after the open animation.
		task.then("OpenChestAndWait", new BlockWhile(delegate { return !_isChestCompleteAndOpen; }), true);
		task.then(DoRewardEarnedFlow());

		// Graphic flow will stop as it is non-blocking. HUD might stay frozen
		// Fast fix to keep HUD updated in case any graphic call hit a block forever
		task.then(RefreshAllTask());
		return task;
	}

	public override Task DoRewardEarnedFlow()
	{
		// Registers the analytics monitor before the base flow shows the rewards and saves the
		// granted state.
		RegisterEventMonitor();

		return base.DoRewardEarnedFlow();
	}

	public override EventRewardClaimedEvent.EventRewardAnalyticsData GetEventRewardObject()
	{
		// The event id comes from the active challenge progression's PathEventId, not from this
		// node's EventId.
		return new EventRewardClaimedEvent.EventRewardAnalyticsData
		{
			EventId = MonoService<ProfileAssistant>.Instance.LocalProfile.ActiveChallengeProgression.PathEventId,
			RewardData = chestReward,
			EventTypeRewarded = LimitedTimeEventAssistant.EventType.FactoryChallenge,
			RewardVariant = EventRewardClaimedEvent.EventRewardAnalyticsData.EventRewardVariant.FactoryChallenge
		};
	}

	public override void SaveStateThatUserShouldGetTheReward()
	{
		// GetOrAdd creates the per-event dictionary on first use. The postponed state is written
		// with SaveLocalProfile, while the granted state below uses SaveProfile.
		MonoService<BackendService>.Instance.LocalProfile.LocalEventsRewardsInt.GetOrAdd(EventId, new Dictionary<string, int>())[ChestId] = (int)ChestState.REWARD_POSTPONED;
		MonoService<ProfileAssistant>.Instance.SaveLocalProfile();
	}

	public override void SaveStateRewardGrantedEventToProfile()
	{
		MonoService<BackendService>.Instance.LocalProfile.LocalEventsRewardsInt.GetOrAdd(EventId, new Dictionary<string, int>())[ChestId] = (int)ChestState.REWARD_GRANTED;
		MonoService<ProfileAssistant>.Instance.SaveProfile();
	}
}
