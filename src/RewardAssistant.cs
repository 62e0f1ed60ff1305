/*
 * Grants reward lists to the local profile, shows them through a popup, and keeps a saved queue of
 * pending rewards keyed by string. Rewards queued with SceduleRewardsRestore are saved in the
 * profile. Unless they are removed through an Unscedule call, RestoreRewards grants them on the
 * next Start and sends any stored analytics record. Awake also subscribes to a level-complete
 * message, which is forwarded to RegionsAssistant when one exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SyleRex.TG.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using Boosts;
using SharedCore;

public class RewardAssistant : MonoService<RewardAssistant>
{
  /// <summary>
  /// Passed through unchanged to GenericRewardPopup.Show; nothing in this class reads it.
  /// </summary>
  public enum RewardMoment
  {
    RewardOnScreenShow,
    RewardOnButtonClick,
    DontReward
  }
  
  protected override void Awake()
  {
    base.Awake();
    AddLevelCompleteListeners();
  }
  
  protected void Start()
  {
    // Runs after Awake, so rewards left queued in the profile by an earlier run are granted when
    // this service starts.
    RestoreRewards();
  }

  #region Show Screen

  public void ShowRewardScreen(List<RewardData> rewards, RewardMoment RewardMoment = RewardMoment.DontReward, bool isShowBlackFade = true, bool isShowParticles = true, Action onClosed = null)
  {
    GenericRewardPopup.Show(rewards, RewardMoment, isShowBlackFade, isShowParticles, onClosed);
  }

  /// <summary>
  /// Shorthand that always shows the black fade and the particles.
  /// </summary>
  public void ShowRewardScreen(List<RewardData> rewards, RewardMoment RewardMoment, Action onClosed)
  {
    GenericRewardPopup.Show(rewards, RewardMoment, true, true, onClosed);
  }
  #endregion

  #region Grant and sync profile
  /// <summary>
  /// Applies each entry to the local profile by its type; types without a case are skipped
  /// silently. Saving happens once, after the loop: nothing when isSaveToProfile is false, a full
  /// SaveProfile when isServerSync is true, otherwise a local save only.
  /// </summary>
  public void GrantReward(List<RewardData> rewards, bool isSaveToProfile = true, bool isServerSync = false)
  {
    if (rewards == null)
    {
      UnityEngine.Debug.LogError("GrantReward rewards parameter is null. Exit.");
      return;
    }

    foreach (RewardData rewardData in rewards)
    {
      switch (rewardData.Type)
      {
        case RewardType.HardCurrency:
          MonoService<ProfileAssistant>.Instance.LocalProfile.HardCurrencyAmount += rewardData.Amount;
          break;
        case RewardType.Lifes:
          // Lives are clamped to 0..lifes_limit: with a limit of 5, 4 lives plus an amount of 3
          // stores 5, and a negative amount cannot go below 0.
          int livesCount = MonoService<ProfileAssistant>.Instance.LocalProfile.LivesCount + rewardData.Amount;
          livesCount = Mathf.Clamp(livesCount, 0, MonoService<ProjectParameters>.Instance.lifes_limit);
          MonoService<ProfileAssistant>.Instance.LocalProfile.LivesCount = livesCount;
          break;
        case RewardType.Boost:
          GrantBoostReward(rewardData);
          break;
        case RewardType.UnlimitedLives:
          MonoService<ProfileAssistant>.Instance.LocalProfile.AddUnlimitedLivesTime(rewardData.Amount);
          break;
      }
    }

    if (isSaveToProfile)
    {
      if (isServerSync)
      {
        MonoService<ProfileAssistant>.Instance.SaveProfile();
      }
      else
      {
        MonoService<ProfileAssistant>.Instance.SaveLocalProfile();
      }
    }
  }

  private void GrantBoostReward(RewardData reward)
  {
    if (reward.Type == RewardType.Boost)
    {
      Boost boostType = reward.BoostType;
      TBCharacter.ECharacter boostCharacter = reward.BoostCharacter;
      BoostsAssistant.AdjustBoostVaultAmount(boostType, boostCharacter, reward.Amount);
    }
  }

  #endregion

  #region Schedule rewards and restore

  public void SceduleRewardRestoreForEvent(List<RewardData> reward, string eventId, string rewardId, EventRewardClaimedEvent.EventRewardAnalyticsData analyticsEvent = null)
  {
    if (reward == null || string.IsNullOrEmpty(eventId) || string.IsNullOrEmpty(rewardId))
    {
      return;
    }

    // The key is a plain concatenation, so eventId "a" with rewardId "b" gives "ab";
    // UnsceduleRewardRestoreForEvent builds the same key to find the entry.
    string key = eventId + rewardId;

    SceduleRewardsRestore(reward, key, analyticsEvent);
  }

  public void SceduleRewardsRestore(List<RewardData> reward, string key, EventRewardClaimedEvent.EventRewardAnalyticsData analyticsEvent = null)
  {
    if (reward == null || string.IsNullOrEmpty(key))
    {
      return;
    }

    // The indexer replaces any list already queued under the same key rather than adding to it.
    // The profile is then saved locally at once, so the queue survives a restart.
    MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewards[key] = reward;

    if (analyticsEvent != null)
    {
      MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewardsAnalyticEvent[key] = analyticsEvent;
    }

    MonoService<ProfileAssistant>.Instance.SaveLocalProfile();

    UnityEngine.Debug.LogFormat("<color=blue> Event restore sceduled</color>");
  }

  public void UnsceduleRewardRestoreForEvent(string eventId, string rewardId)
  {
    UnityEngine.Debug.LogFormat("<color=green> Unscedule </color>");
    UnsceduleRewardRestore(eventId + rewardId);
  }

  public void UnsceduleRewardRestore(string key)
  {
    // Analytics data is removed first and on its own, so it is dropped even when no reward is
    // queued under the key.
    UnsceduleAnalyticsEvent(key);

    if (MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewards.ContainsKey(key))
    {
      MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewards.Remove(key);
      MonoService<ProfileAssistant>.Instance.SaveLocalProfile();
    }
  }

  public void UnsceduleAnalyticsEvent(string key)
  {
    if (MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewardsAnalyticEvent.ContainsKey(key))
    {
      MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewardsAnalyticEvent.Remove(key);
      MonoService<ProfileAssistant>.Instance.SaveLocalProfile();
    }
  }

  public void RestoreRewards()
  {
    if (!MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewards.Any())
    {
      return;
    }

    // Iterates a copy because entries are removed from the profile's collection inside the loop.
    IDictionary<string, List<RewardData>> restoreDictionary =
      MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewards.Clone();

    foreach (var rewardRestore in restoreDictionary)
    {
      // Grants without saving; a single local save follows the loop.
      MonoService<RewardAssistant>.Instance.GrantReward(rewardRestore.Value, false);

      if (MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewardsAnalyticEvent.ContainsKey(rewardRestore.Key))
      {
        EventRewardClaimedEvent.EventRewardAnalyticsData eventrAnalyticData = MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewardsAnalyticEvent[rewardRestore.Key];

        // The stored analytics record is sent once and then deleted, so a later restore cannot
        // send it again.
        MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<EventRewardClaimedEvent>(eventrAnalyticData);

        MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewardsAnalyticEvent.Remove(rewardRestore.Key);
      }

      // Remove restored
      MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewards.Remove(rewardRestore.Key);

      UnityEngine.Debug.LogFormat($"<color=blue> Reward restored. Rewards: {rewardRestore.Value} Key: {rewardRestore.Key} </color>");
    }

    // Clears any remaining entries, then saves once, so the granted rewards and the emptied queue
    // are written together.
    MonoService<ProfileAssistant>.Instance.LocalProfile.SceduledRewards.Clear();

    MonoService<ProfileAssistant>.Instance.SaveLocalProfile();
  }
  #endregion

  #region EventListeners
  public void AddLevelCompleteListeners()
  {
    Messenger.AddListener("PlayerProfile.LevelCounts.OnLevelComplete", OnLevelComplete);
  }

  public void OnLevelComplete()
  {
    // Unity's bool conversion on the instance skips the call when the region service is missing or
    // destroyed.
    if (RegionsAssistant.Instance)
    {
      RegionsAssistant.Instance.OnLevelComplete();
    }
  }
  #endregion
}
