/*
 * Tracks progress for the level-up and star challenge events scheduled by
 * LimitedTimeEventAssistant, reading each challenge's enable flag and three interval lengths from
 * TGConfig on demand and again when the title play button is clicked. Messenger broadcasts for a
 * completed level or gained stars add to the event's real collected count and mark its screen as
 * scheduled. When the map page is shown, a task chained after the map's root task grants the
 * reward of any threshold crossed and raises the shown count to the real one. Each event keeps
 * both counts in the local profile under its Id, and thresholds are running sums of the intervals.
 * The schedule is cleared at every session start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NCalc;
using SyleRex.TG;
using SyleRex.TG.Config.Models.GameEvents;
using SharedCore;
using TMPro;
using UnityEngine;

public class ChallengeEventAssistant : MonoService<ChallengeEventAssistant>
{
    /// <summary>
    /// Set true only when every config read in ParseExperiments succeeds; while false, the enable
    /// properties and GetIntervals parse again on their next access.
    /// </summary>
    public bool IsExperimentsParsed;
    [SerializeField]
    public EventTypeToInt[] EventUnlockLevels;

    /// <summary>
    /// IsUnlocked compares the player's highest completed level with this value, 14 by default.
    /// </summary>
    public int ChallengeEventUnlockLevel = 14;

    /// <summary>
    /// A type maps to true once progress was added since the last map display; OnShowPage resets it
    /// to false and UnscheduleAllScreens empties the map at session start.
    /// </summary>
    public Dictionary<LimitedTimeEventAssistant.EventType, bool> ScheduledScreens = new Dictionary<LimitedTimeEventAssistant.EventType, bool>();

    /// <summary>
    /// Three interval lengths in config order, each counted from the end of the previous one;
    /// GetIntervalThresholds turns them into running totals. They stay null until a parse reaches
    /// their assignment.
    /// </summary>
    public int[] StarChallengeIntervals { get; private set; }
    public int[] LevelUpChallengeIntervals { get; private set; }

    /// <summary>
    /// Reading this before Start still parses the config first; if that parse fails, the last
    /// stored value is returned, false until a parse succeeds.
    /// </summary>
    public bool IsLevelUpChallengeEnabled
    {
        get
        {
            if (!IsExperimentsParsed)
                ParseExperiments();

            return _isLevelUpChallengeEnabled;
        }
    }

    public bool IsStarChallengeEnabled
    {
        get
        {
            if (!IsExperimentsParsed)
                ParseExperiments();

            return _isStarChallengeEnabled;
        }
    }

    bool _isLevelUpChallengeEnabled;
    bool _isStarChallengeEnabled;

    #region Events' external interface

    /// <summary>
    /// Both overloads treat a null event as inactive.
    /// </summary>
    public bool IsEventActive(LimitedTimeEventAssistant.Event currentEvent)
    {
        return currentEvent != null && currentEvent.IsActive;
    }

    public bool IsEventActive(LimitedTimeEventAssistant.EventType eventType)
    {
        var currentEvent = GetEvent(eventType);
        return currentEvent != null && currentEvent.IsActive;
    }

    public bool IsEventActiveAndUnlocked(LimitedTimeEventAssistant.EventType eventType)
    {
        return IsEventActive(eventType) && IsUnlocked(eventType);
    }

    public bool IsEventActiveUnlockedAndNotComplete(LimitedTimeEventAssistant.EventType eventType)
    {
        // The as cast gives null for an event of another class, which the overload below treats as
        // not active.
        var resultEvent = GetEvent(eventType) as ChallengeEvent;
        return IsEventActiveUnlockedAndNotComplete(eventType, resultEvent);
    }

    public bool IsEventActiveUnlockedAndNotComplete(LimitedTimeEventAssistant.EventType eventType, ChallengeEvent challengeEvent)
    {
        // Completion is judged on the shown count, so an event whose real count already reached
        // the total still counts as not complete until the map catch-up raises the shown count.
        return challengeEvent != null && challengeEvent.IsActive && IsUnlocked(eventType) && !challengeEvent.IsEventCompleted();
    }

    public LimitedTimeEventAssistant.Event GetEvent(LimitedTimeEventAssistant.EventType eventType)
    {
        // Returns null instead of throwing when the LimitedTimeEventAssistant service has no live
        // instance, so every caller treats a missing service as no event.
        if (MonoService<LimitedTimeEventAssistant>.HasInstance() && MonoService<LimitedTimeEventAssistant>.Instance)
        {
            return MonoService<LimitedTimeEventAssistant>.Instance.GetFirstActiveEvent(eventType);
        }

        return null;
    }

    #endregion

    protected override void Awake()
    {
        base.Awake();
        // Level completions and star gains feed the counters, session start clears scheduled
        // screens, and the title play click re-reads the config so changed values apply without a
        // restart.
        Messenger.AddListener("PlayerProfile.LevelCounts.OnNewLevelComplete", OnNewLevelComplete);
        Messenger.AddListener<int>("PlayerProfile.LevelCounts.OnNewStarGained", OnNewStarGained);
        Messenger.AddListener(SessionAssistant.Events.OnStartSession, UnscheduleAllScreens);
        Messenger.AddListener("TitlePlayButtonClickedEvent", ParseExperiments);
        // UIAssistant.onShowPage is static, so the handler is removed in OnDestroy to stop it from
        // running on a destroyed instance.
        UIAssistant.onShowPage += OnShowPage;
    }

    private void OnDestroy()
    {
        UIAssistant.onShowPage -= OnShowPage;
    }

    protected virtual void Start()
    {
        // Parsing comes first so the intervals and flags exist before RestoreRewards checks
        // whether events are active.
        ParseExperiments();
        RestoreRewards();
    }

    private void ParseExperiments()
    {
        try
        {
            // Config floats are truncated by the int cast, so a length of 7.9 becomes 7.
            StarChallengeIntervals = new int[]
            {
                (int)TGConfig.GetFloat("features.star_challenge.intervals.0.length"),
                (int)TGConfig.GetFloat("features.star_challenge.intervals.1.length"),
                (int)TGConfig.GetFloat("features.star_challenge.intervals.2.length")
            };

            LevelUpChallengeIntervals = new int[]
            {
                (int)TGConfig.GetFloat("features.level_up_challenge.intervals.0.length"),
                (int)TGConfig.GetFloat("features.level_up_challenge.intervals.1.length"),
                (int)TGConfig.GetFloat("features.level_up_challenge.intervals.2.length")
            };

            _isLevelUpChallengeEnabled = TGConfig.GetBool("features.level_up_challenge.enabled");
            _isStarChallengeEnabled = TGConfig.GetBool("features.star_challenge.enabled");

            IsExperimentsParsed = true;
        }
        catch (Exception warning)
        {
            IsExperimentsParsed = false;
            Debug.LogException(warning);
        }
    }

    /// <summary>
    /// At startup, sets the shown count of both challenges straight to the real count, applying
    /// progress a previous session left undisplayed without granting any reward.
    /// </summary>
    void RestoreRewards()
    {
        RestoreEventTargetCounters(LimitedTimeEventAssistant.EventType.LevelUpChallenge);
        RestoreEventTargetCounters(LimitedTimeEventAssistant.EventType.StarChallenge);
    }

    private void RestoreEventTargetCounters(LimitedTimeEventAssistant.EventType eventType)
    {
        if (IsEventActiveAndUnlocked(eventType))
        {
            var resultEvent = GetEvent(eventType) as ChallengeEvent;
            // Writes only on a difference, because SetCollectedVisual saves the profile and may
            // broadcast the finished message.
            if (resultEvent != null && resultEvent.GetCollected() != resultEvent.GetCollectedVisual())
            {
                resultEvent.SetCollectedVisual(resultEvent.GetCollected());
            }
        }
    }

    public void OnNewLevelComplete()
    {
        // Only main-path levels count toward the challenge.
        if (IsOnTheMainPath())
        {
            if (IsEventActiveUnlockedAndNotComplete(LimitedTimeEventAssistant.EventType.LevelUpChallenge))
            {
                var levelUpChallengeEvent = GetEvent(LimitedTimeEventAssistant.EventType.LevelUpChallenge) as ChallengeEvent;
                if (levelUpChallengeEvent != null)
                {
                    // The real count must rise before SceduleRewardRestore, which compares it to
                    // the shown count. With intervals 5, 10, 15, shown 4 and real now 5, threshold
                    // 5 lies in (4, 5], so the reward of interval 0 is registered.
                    levelUpChallengeEvent.CollectTarget(1);
                    ScheduledScreens[LimitedTimeEventAssistant.EventType.LevelUpChallenge] = true;
                    levelUpChallengeEvent.SceduleRewardRestore();
                }
            }
        }
    }

    public void OnNewStarGained(int amount)
    {
        if (IsOnTheMainPath())
        {
            if (IsEventActiveUnlockedAndNotComplete(LimitedTimeEventAssistant.EventType.StarChallenge))
            {
                var starChallengeEvent = GetEvent(LimitedTimeEventAssistant.EventType.StarChallenge) as ChallengeEvent;
                if (starChallengeEvent != null)
                {
                    // One broadcast can carry several stars, so three stars move the real count by
                    // 3 and can cross a threshold in one step.
                    starChallengeEvent.CollectTarget(amount);
                    ScheduledScreens[LimitedTimeEventAssistant.EventType.StarChallenge] = true;
                    starChallengeEvent.SceduleRewardRestore();
                }
            }
        }
    }

    public void UnscheduleAllScreens()
    {
        // Recreates the map if it was set to null, so later indexer writes do not throw.
        if (ScheduledScreens == null)
            ScheduledScreens = new Dictionary<LimitedTimeEventAssistant.EventType, bool>();
        else
            ScheduledScreens.Clear();
    }

    public bool IsScreenSceduled(LimitedTimeEventAssistant.EventType eventType)
    {
        // A type with no entry counts as not scheduled.
        return ScheduledScreens.ContainsKey(eventType) && ScheduledScreens[eventType];
    }

    /// <summary>
    /// The map shown again after a level: first in what the map does, each challenge whose screen was scheduled
    /// catches up: the reward of a threshold reached is shown and granted, and its shown count follows the real one.
    /// </summary>
    void OnShowPage(string page)
    {
        if (page != UIAssistant.MapPage || !MapTiming.Instance)
            return;
        // The loop writes into ScheduledScreens, so it walks a copied list of the types currently
        // scheduled.
        foreach (var eventType in ScheduledScreens.Keys.Where(IsScreenSceduled).ToList())
        {
            // Cleared at once, so showing the map again before this task runs does not queue the
            // same catch-up twice.
            ScheduledScreens[eventType] = false;
            var challenge = GetEvent(eventType) as ChallengeEvent;
            if (challenge == null)
                continue;
            bool done = false;
            // The update predicate returns done, so the task stays running until catchUp sets it,
            // which after a grant happens only when the reward screen's callback runs.
            var task = new Task("ChallengeProgress[" + eventType + "]", (t, dt) => done, true, true);
            task.onStart += t =>
            {
                // The reward index comes from the shown count, which still lies in the interval
                // whose threshold was just crossed.
                var reward = challenge.GetCurrentRewardPair();
                Action catchUp = () => { challenge.SetCollectedVisual(challenge.GetCollected()); done = true; };
                // With thresholds 5, 15, 30, shown 4 and real 6, interval 0's reward is shown and
                // granted before the catch-up; without a new threshold, a reward entry or with the
                // reward already granted, the shown count is raised at once.
                if (challenge.IsNewThresholdReached() && reward.Value != null && !challenge.IsRewardGranted(reward.Key))
                    challenge.TryGrantReward(reward.Key, reward.Value, catchUp);
                else
                    catchUp();
            };
            // Chained after the map's root task, so the catch-up runs after the map's earlier
            // steps.
            MapTiming.Instance.root.task.then(task);
        }
    }

    #region Profile's helpers

    public bool IsOnTheMainPath()
    {
        // False when the profile service is missing or destroyed or has no local profile.
        return MonoService<ProfileAssistant>.HasInstance() &&
               MonoService<ProfileAssistant>.Instance &&
               MonoService<ProfileAssistant>.Instance.LocalProfile != null && 
               MonoService<ProfileAssistant>.Instance.LocalProfile.SelectedLevelType == LevelPathType.MainPath;
    }

    [System.Serializable]
    public struct EventTypeToInt
    {
        public LimitedTimeEventAssistant.EventType EventType;
        public int UnlockLevel;
    }

    public bool IsUnlocked(LimitedTimeEventAssistant.EventType EventType)
    {
        // With the default of 14, a highest completed level of 14 unlocks and 13 does not.
        return TitleScreen.MaxCompletedLevelOnPlay >= ChallengeEventUnlockLevel;
    }

    #endregion

    #region Event classess

    /// <summary>
    /// Event whose progress is stored in the local profile under its Id as a real count and a shown
    /// count, with one reward per interval index tracked in ChallengeEventRewards.
    /// </summary>
    public class ChallengeEvent : LimitedTimeEventAssistant.Event
    {
        public ChallengeEvent(GameEvent gameEvent) 
            : base (gameEvent) 
        {
        }

        public override bool IsStarted
        {
            get
            {
                // Without the assistant no event has started; a type other than the two challenges
                // keeps isEnabled false and so never starts.
                if (!MonoService<ChallengeEventAssistant>.HasInstance())
                    return false;

                var eventType = GetEventType();

                var isEnabled = false;

                if (eventType == LimitedTimeEventAssistant.EventType.LevelUpChallenge)
                {
                    isEnabled = MonoService<ChallengeEventAssistant>.Instance.IsLevelUpChallengeEnabled;
                }
                else if (eventType == LimitedTimeEventAssistant.EventType.StarChallenge)
                {
                    isEnabled = MonoService<ChallengeEventAssistant>.Instance.IsStarChallengeEnabled;
                }

                return isEnabled && 
                       base.IsStarted && TargetsAvailable() &&
                       MonoService<ChallengeEventAssistant>.Instance.IsUnlocked(eventType);
            }
        }
            
        public override LimitedTimeEventAssistant.EventType GetEventType()
        {
            // The type string is parsed once per instance; a string that is not a defined name of
            // the enum maps to OTHER.
            if (_cachedType == null)
                _cachedType = (Enum.IsDefined(typeof(LimitedTimeEventAssistant.EventType), Type)) ? (LimitedTimeEventAssistant.EventType)Enum.Parse(typeof(LimitedTimeEventAssistant.EventType), Type) : LimitedTimeEventAssistant.EventType.OTHER;

            return (LimitedTimeEventAssistant.EventType)_cachedType;
        }

        /// <summary>
        /// Requires the levels or stars left across all regions to be at least the targets still
        /// to collect. For example, intervals 5, 10, 15 with 12 collected need 18 or more left.
        /// Other types pass with 0, and with no regions instance this returns false.
        /// </summary>
        public virtual bool TargetsAvailable()
        {
            if (RegionsAssistant.HasInstance)
            {
                var targetsLeft = 0;
                switch (GetEventType())
                {
                    case LimitedTimeEventAssistant.EventType.LevelUpChallenge:
                        targetsLeft = MainRegionsAssistant.LevelsLeftOnAllRegions() - GetTargetsLeft();
                        break;
                    case LimitedTimeEventAssistant.EventType.StarChallenge:
                        targetsLeft = MainRegionsAssistant.StarsLeftOnAllRegions() - GetTargetsLeft();
                        break;
                    default:
                        break;
                }
                return targetsLeft >= 0;
            }
            return false;
        }

        /// <summary>
        /// Returns a clone so GetIntervalThresholds can add in place without changing the stored
        /// config arrays; any other type gets an empty array, making every sum 0.
        /// </summary>
        public int[] GetIntervals()
        {
            if (!MonoService<ChallengeEventAssistant>.Instance.IsExperimentsParsed)
            {
                MonoService<ChallengeEventAssistant>.Instance.ParseExperiments();
            }

            int[] intervals;
            if (GetEventType() == LimitedTimeEventAssistant.EventType.LevelUpChallenge)
            {
                intervals = (int[])MonoService<ChallengeEventAssistant>.Instance.LevelUpChallengeIntervals.Clone();
            }
            else if (GetEventType() == LimitedTimeEventAssistant.EventType.StarChallenge)
            {
                intervals = (int[])MonoService<ChallengeEventAssistant>.Instance.StarChallengeIntervals.Clone();
            }
            else
            {
                return new int[0];
            }

            return intervals;
        }


        public bool IsEventCompleted()
        {
            // With intervals 5, 10, 15 the total is 30, so a shown count of 30 or more is
            // complete.
            return GetCollectedVisual() >= GetSumOfAllTargets() ? true : false;
        }

        public override string ToString()
        {
            StringBuilder intervalsString = new StringBuilder();
            foreach (var interval in GetIntervals())
            {
                intervalsString.Append(string.Format(" Interval: {0}" + Environment.NewLine, interval));
            }

            return base.ToString() + intervalsString.ToString();
        }

        /// <summary>
        /// With intervals 5, 10, 15 and a shown count of 12, the totals are 5 then 15, and 15 &gt;
        /// 12 gives index 1; at 30 or more no total exceeds the count and 0 is returned.
        /// </summary>
        public int GetCurrentIntervalID()
        {
            var collectedCoint = GetCollectedVisual();
            float totalValue = 0;

            var intervals = GetIntervals();

            for (int i = 0; i < intervals.Length; i++)
            {
                totalValue += intervals[i];

                if (totalValue > collectedCoint)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// Shown count 12 with intervals 5, 10, 15 gives 15 - 12 = 3; once the count reaches 30 the
        /// result is 0.
        /// </summary>
        public int GetTargetsLeftToNextInterval()
        {
            var collected = GetCollectedVisual();
            
            var intervals = GetIntervals();

            var value = 0;
            var totalValue = 0;

            for (int i = 0; i < intervals.Length; i++)
            {
                totalValue += intervals[i];

                value = totalValue - collected;

                if (value > 0)
                    return value;
            }
            return 0;
        }

        #region Event interface
        #region Rewards

        /// <summary>
        /// Shown count 12 gives 15; at 30 or more the loop ends and the full total 30 is returned,
        /// and with no intervals 0.
        /// </summary>
        public int GetNextIntervalThreshold()
        {
            var collected = GetCollectedVisual();

            var intervals = GetIntervals();

            var value = 0;
            var totalValue = 0;

            for (int i = 0; i < intervals.Length; i++)
            {
                totalValue += intervals[i];

                value = totalValue - collected;

                if (value > 0)
                    return totalValue;
            }
            return totalValue;
        }

        /// <summary>
        /// Status 2 marks the reward as granted; the inner dictionary is created for a new event Id
        /// before the write, and the profile is saved.
        /// </summary>
        public void SaveRewardGrantedStatusToProfile(int rewardId)
        {
            if (!MonoService<BackendService>.Instance.LocalProfile.ChallengeEventRewards.ContainsKey(Id))
                MonoService<BackendService>.Instance.LocalProfile.ChallengeEventRewards[Id] = new Dictionary<string, int>();

            MonoService<BackendService>.Instance.LocalProfile.ChallengeEventRewards[Id][rewardId.ToString()] =
                2;
            MonoService<ProfileAssistant>.Instance.SaveLocalProfile();
        }

        /// <summary>
        /// Rewards are keyed by interval index as a string; an index without an entry gives null.
        /// </summary>
        public List<RewardData> GetReward(int id)
        {
            if (Rewards.ContainsKey(id.ToString()))
            {
                return Rewards[id.ToString()];
            }
            else
            {
                return null;
            }
        }

        public List<RewardData> GetCurrentReward()
        {
            var rewardId = GetCurrentIntervalID();
            return GetReward(rewardId);
        }

        public KeyValuePair<int, List<RewardData>> GetCurrentRewardPair()
        {
            var rewardId = GetCurrentIntervalID();

            var reward = GetReward(rewardId);

            return new KeyValuePair<int, List<RewardData>>(rewardId, reward);
        }

        /// <summary>
        /// Shows the reward screen and, on its button callback, runs OnFinished, then stores status
        /// 2, removes the restore entry registered by SceduleRewardRestore and saves. Until the
        /// player clicks, IsRewardGranted still reports false.
        /// </summary>
        public void TryGrantReward(int rewardId, List<RewardData> reward, Action OnFinished)
        {
            // IsRewardGranted also creates the event's inner dictionary when absent, which the
            // callback's direct indexing below relies on.
            if (!IsRewardGranted(rewardId))
            {
                int eventId = -1;
                int.TryParse(Id, out eventId);
                MonoService<AnalyticsAssistant>.Instance.RegisterEventMonitor<EventRewardClaimedEvent>(new EventRewardClaimedEvent.EventRewardAnalyticsData(){
                    EventId = eventId,
                    RewardData = reward,
                    EventTypeRewarded = GetEventType(),
                    RewardVariant = EventRewardClaimedEvent.EventRewardAnalyticsData.GetChallengeRewardVariantFromRewardId(rewardId)
                });
                MonoService<RewardAssistant>.Instance.ShowRewardScreen(reward,
                    RewardAssistant.RewardMoment.RewardOnButtonClick,
                    () =>
                    {
                        if (OnFinished != null)
                            OnFinished();

                        MonoService<BackendService>.Instance.LocalProfile.ChallengeEventRewards[Id][rewardId.ToString()] =
                            2;

                        MonoService<RewardAssistant>.Instance.UnsceduleRewardRestoreForEvent(Id, rewardId.ToString());

                        MonoService<ProfileAssistant>.Instance.SaveLocalProfile();
                    });
            }
            else
            {
                MonoService<BackendService>.Instance.LocalProfile.ChallengeEventRewards[Id][rewardId.ToString()] =
                    1;
            }
        }

        /// <summary>
        /// Registers the reward of the interval the shown count is in with RewardAssistant under
        /// the event Id and reward index; TryGrantReward's callback removes that registration.
        /// </summary>
        public void SceduleRewardRestore()
        {
            if (IsNewThresholdReached())
            {
                var rewardPair = GetCurrentRewardPair();
                if (rewardPair.Value != null)
                {
                    MonoService<RewardAssistant>.Instance.SceduleRewardRestoreForEvent(rewardPair.Value, Id, rewardPair.Key.ToString());
                }
            }
        }
            
        public void UnsceduleRewardRestore(string eventId, string rewardId)
        {
        }

        #endregion

        #region Saving

        /// <summary>
        /// Any stored value above 0 counts as granted. When the event Id has no entry yet, an empty
        /// dictionary is created as a side effect and false is returned.
        /// </summary>
        public bool IsRewardGranted(int rewardId)
        {
            var rewardIdString = rewardId.ToString();
            if (MonoService<BackendService>.Instance.LocalProfile.ChallengeEventRewards.ContainsKey(Id))
            {
                if (MonoService<BackendService>.Instance.LocalProfile.ChallengeEventRewards[Id].ContainsKey(rewardIdString))
                    return MonoService<BackendService>.Instance.LocalProfile.ChallengeEventRewards[Id][rewardIdString] > 0;
            }
            else
            {
                MonoService<BackendService>.Instance.LocalProfile.ChallengeEventRewards[Id] = new Dictionary<string, int>();
            }
            return false;
        }


        public bool IsNewThresholdReached()
        {
            // Thresholds 5, 15, 30 with shown 4 and real 6: 5 lies in (4, 6], so true; with shown
            // 5 and real 6, none does.
            return GetIntervalThresholds().Any(interval => interval > GetCollectedVisual() && interval <= GetCollected());
        }


        /// <summary>
        /// Returns an array of sums of all intervals up to a certain index
        /// </summary>
        public int[] GetIntervalThresholds()
        {
            // Intervals 5, 10, 15 become 5, 15, 30, summed in place on the clone.
            var result = GetIntervals();
            for (int i = 1; i < result.Length; i++)
            {
                result[i] += result[i - 1];
            }
            return result;
        }

        public int GetSumOfAllTargets()
        {
            return GetIntervals().Sum();
        }

        public int GetCollected()
        {
            return GetEventProgress().TargetCollected;
        }

        public void SetCollected(int amount)
        {
            var progressData = GetEventProgress();

            if (progressData != null)
                progressData.TargetCollected = amount;
        }

        public int GetCollectedVisual()
        {
            var progressData = GetEventProgress();
            return progressData != null ? progressData.TargetCollectedVisual : 0;
        }

        public int GetTargetsLeft()
        {
            // Based on the real count rather than the shown one.
            return GetSumOfAllTargets() - GetCollected();
        }

        public void CollectTarget(int amount)
        {
            // Adds without a cap, so the real count can exceed the sum of all targets.
            GetEventProgress().TargetCollected += amount;
        }

        public void SetCollectedVisual(int amount)
        {
            // Completion is compared before and after the write, so the finished message fires
            // only when the shown count first reaches the total: 28 to 30 broadcasts, 30 to 31
            // does not.
            var wasEventCompleted = IsEventCompleted();
            GetEventProgress().TargetCollectedVisual = amount;
            MonoService<ProfileAssistant>.Instance.SaveLocalProfile();
            if (!wasEventCompleted && IsEventCompleted())
            {
                var eventType = GetEventType();
                switch (eventType)
                {
                    case LimitedTimeEventAssistant.EventType.StarChallenge:
                        Messenger.Broadcast(LimitedTimeEventAssistant.OnStarChallengeFinished);
                        break;
                    case LimitedTimeEventAssistant.EventType.LevelUpChallenge:
                        Messenger.Broadcast(LimitedTimeEventAssistant.OnLevelUpChallengeFinished);
                        break;
                }
            }
        }

        /// <summary>
        /// An empty Id logs an error and returns null. A missing or null entry is replaced by a new
        /// progress record stored in the profile, so repeated calls return the same object; the
        /// profile is not saved here.
        /// </summary>
        public PlayerProfile.ChallengeEventProgressData GetEventProgress()
        {
            if (string.IsNullOrEmpty(Id))
            {
                Debug.LogError("The Id for event doesn't exist");
                return null;
            }

            if (MonoService<ProfileAssistant>.Instance.LocalProfile.ChallengeEventProgress.ContainsKey(Id) == false ||
                MonoService<ProfileAssistant>.Instance.LocalProfile.ChallengeEventProgress[Id] == null)
            {
                MonoService<ProfileAssistant>.Instance.LocalProfile.ChallengeEventProgress[Id] =
                    new PlayerProfile.ChallengeEventProgressData();
            }

            return MonoService<ProfileAssistant>.Instance.LocalProfile.ChallengeEventProgress[Id];
        }
        #endregion
        #endregion
    }
    #endregion
}
