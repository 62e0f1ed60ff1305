/*
 * Tracks the limited-time game events the player takes part in and moves the player between the
 * main map and event map scenes. On startup it waits for the backend, builds a LocalEvents set
 * from the TG config, then re-parses it once the login attempt ends. EventFactory wraps each
 * config event in an Event (or a subclass chosen by its type string), which parses its reward
 * packs and levels from the event body. Queries find the first active event of a type, caching the
 * result per type, and read progression and chest state through the profile and region assistants.
 * GoToTheEventMap runs a scene-swap coroutine whose final broadcast reaches OnMapShowed, which
 * queues announcement popups.
 */
using SyleRex.TG;
using SyleRex.TG.Config.Models.GameEvents;
using SyleRex.TG.Tools;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using SharedCore;
using Newtonsoft.Json;

using SyleRex.TG.Config;

public class LimitedTimeEventAssistant : MonoService<LimitedTimeEventAssistant>
{
    /// <summary>
    /// Holds the tracked events and is filled as soon as it is constructed, so creating one already
    /// reads TGConfig.
    /// </summary>
    public class LocalEvents
    {
        /// <summary>
        /// Keys are event ids as strings, ordered numerically, so "2" comes before "10"; each parse
        /// replaces this dictionary instead of editing it.
        /// </summary>
        public SortedDictionary<string, Event> Events =
            new SortedDictionary<string, Event>(new StringAsIntComparer());
        /// <summary>
        /// Serializes parse calls only; readers of Events do not take this lock and simply see
        /// whichever dictionary was last assigned.
        /// </summary>
        private object tgLock = new object();

        public LocalEvents()
        {
            ParseAndTrackTGEvents();
        }

        /// <summary>
        /// Pulling an up-to-date version of event data from the TG SDK. 
        /// </summary>
        public void ParseAndTrackTGEvents()
        {
            lock (tgLock)
            {
                // The previous dictionary is kept so events already tracked keep their existing
                // Event instance and parsed state instead of being rebuilt.
                var oldEvents = Events; // keeping reference

                // Called before TGConfig.GameEvents is enumerated, so the loop reads the list
                // after this check.
                TGConfig.CheckGameEventsUpdates();

                Events =
                    new SortedDictionary<string, Event>(new StringAsIntComparer());
                foreach (var gameEvent in TGConfig.GameEvents)
                {
                    // Only events with a body that the player participates in are kept; any
                    // previously tracked event that fails this test is dropped from the new set.
                    if (gameEvent.Body != null && gameEvent.Participation == SyleRex.TG.Config.Models.ParticipationEnum.PARTICIPATE)
                    {
                        string key = gameEvent.Id.ToString();
                        // A reused instance is not re-parsed, so a changed body for the same id is
                        // not picked up until a new LocalEvents is created.
                        if (oldEvents != null && oldEvents.ContainsKey(key))
                        {
                            Events[key] = oldEvents[key];
                        }
                        else Events[key] = EventFactory(gameEvent);
                    }
                }
            }
        }
    }

    // DO YOU WANT TO ADD YOUR EVENT TYPE AS A STRING, OTHER ISN'T YOUR BEST OPTION
    public enum EventType
    {
        /// <summary>
        /// GetEventType and Parse map a type string to a member only on an exact, case-sensitive
        /// name match; "ltle" or "Factory" becomes OTHER.
        /// </summary>
        LTLE,
        OTHER,
        StarChallenge,
        LevelUpChallenge,
        HappyHour,
        FactoryChallenge
    }

    /// <summary>
    /// Wraps one config GameEvent; the constructor parses rewards and levels from its body, and the
    /// properties read straight through to the GameEvent.
    /// </summary>
    public class Event
    {
        public GameEvent GameEvent;

        /// <summary>
        /// Stays -1 when the body has no "levels" section, so LevelsInActiveEvent can return -1 for
        /// an active event.
        /// </summary>
        public int LevelsInEvent = -1;
        /// <summary>
        /// Null unless the body has a "levels" section; keyed by the number taken from each
        /// "level_N" key.
        /// </summary>
        public SortedDictionary<int, Level.ManifestKey> Levels;

        //  Chest rewards for the event, by index in a Dictionary.
        public Dictionary<string, List<RewardData>> Rewards = new Dictionary<string, List<RewardData>>();

        /// <summary>
        /// Not set anywhere in this code; GetEventMapName and GetEventMblName fall back to the
        /// serialized defaults while it is empty.
        /// </summary>
        [NonSerialized]
        public string MapScene;
        [NonSerialized]
        public string MblScene;

        /// <summary>
        /// Filled on the first GetEventType call; later changes to Type are not seen.
        /// </summary>
        protected EventType? _cachedType;

        public Event(GameEvent gameEvent)
        {
            GameEvent = gameEvent;

            // we do this before parsing rewards / levels
            MainThreadDispatcher.Enqueue(() => { Messenger.Broadcast(EventIsActive, this); });

            // The body is read through a case-insensitive dictionary; when this is null, Rewards
            // stays empty and LevelsInEvent stays -1.
            NiceDictionary<string, object> d = ((object)GameEvent.Body).CreateIgnoreCaseDictionary();
            if (d != null)
            {
                // Pack-style "rewards" are tried first; the legacy "chests" format is parsed only
                // when that produced no entries, so the two never mix.
                PopulateEventRewards(d, this);
                if (Rewards.Count == 0)
                    PopulateLegacyEventRewards(d, this);
                
                NiceDictionary<string, object> levelsD = d.ContainsKey("levels") ? d["levels"].CreateIgnoreCaseDictionary() : null;
                if (levelsD != null)
                {
                    Levels = new SortedDictionary<int, Level.ManifestKey>();

                    // Counts every entry, so each entry must also parse below or the constructor
                    // throws.
                    LevelsInEvent = levelsD.Count;
                    foreach (var level in levelsD)
                    {
                        var levelD = (level.Value.CreateIgnoreCaseDictionary())["Value"].CreateIgnoreCaseDictionary();
                        // A key such as "level_12" becomes "12" and then 12; a key with anything
                        // but digits left after removing "level_" makes Convert.ToInt32 throw.
                        var levelIdx = Convert.ToInt32(level.Key.Replace("level_", string.Empty));
                        // Add throws on a repeated index, for example when both "level_1" and
                        // "level_01" give 1; each key carries the path "levels.level_N", the
                        // index, the path type and the event.
                        Levels.Add(levelIdx
                            , new Level.ManifestKey($"levels.{level.Key}", levelIdx, ProgressionPathType, gameEvent));
                    }
                }
            }
        }

        #region Properties
        /// <summary>
        /// This string form is the key the event has in LocalEvents.Events and the id passed to
        /// progression and chest lookups.
        /// </summary>
        public String Id
        {
            get { return GameEvent.Id.ToString(); }
        }

        public String Title
        {
            get { return GameEvent.Title; }
        }

        public String Type
        {
            get { return GameEvent.Type; }
        }

        public String MinVersion
        {
            get { return GameEvent.MinVersion; }
        }

        /// <summary>
        /// LTLE gives 1, FactoryChallenge 2, and every other type 0, whereas GetProgressionForEvent
        /// maps every non-FactoryChallenge type to 1.
        /// </summary>
        public int ProgressionPathType
        {
            get
            {
                var type = GetEventType();
                if (type == EventType.LTLE) return 1;
                if (type == EventType.FactoryChallenge) return 2;
                return 0;
            }
        }

        public DateTime StartDate
        {
            // Converted to the device's local time so it can be compared with DateTime.Now in
            // IsStarted and HasExpired.
            get { return GameEvent.StartDate.LocalDateTime; }
        }

        public DateTime EndDate
        {
            get { return GameEvent.EndDate.LocalDateTime; }
        }
        #endregion

        /// <summary>
        /// Virtual so subclasses can supply their own type; the base version parses Type once and
        /// caches it.
        /// </summary>
        public virtual EventType GetEventType()
        {
            if (_cachedType == null)
            {
                if (Enum.IsDefined(typeof(EventType), Type))
                    _cachedType = (EventType)Enum.Parse(typeof(EventType), Type);
                else
                    _cachedType = EventType.OTHER;
            }

            return (EventType)_cachedType;
        }

        /// <summary>
        /// Uncached form of the same mapping, used by EventFactory before any Event exists.
        /// </summary>
        public static EventType Parse(string type)
        {
            if (Enum.IsDefined(typeof(EventType), type))
                return (EventType)Enum.Parse(typeof(EventType), type);
            return EventType.OTHER;
        }

        #region Validity

        /// <summary>
        /// Both ends are inclusive: the event is active at exactly StartDate and still active at
        /// exactly EndDate, because HasExpired needs Now to be strictly later.
        /// </summary>
        public virtual bool IsActive
        {
            get { return IsStarted && !HasExpired; }
        }

        public virtual bool IsStarted
        {
            get { return DateTime.Now >= StartDate; }
        }

        public virtual bool HasExpired
        {
            get { return DateTime.Now > EndDate; }
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            return string.Format("Event type: {0} StartDate: {1} EndDate: {2}", GetEventType().ToString(),
                StartDate.ToString(), EndDate.ToString());
        }
        #endregion
    }

    /// <summary>
    /// Orders keys by their integer value; any key that is not an integer string makes Int32.Parse
    /// throw during an insert or lookup in the sorted dictionary.
    /// </summary>
    public class StringAsIntComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return Int32.Parse(x).CompareTo(Int32.Parse(y));
        }
    }

    /// <summary>
    /// Pairs an event type with prefabs so the list can be edited in the inspector.
    /// </summary>
    [Serializable]
    public class EventTypeDefaultInitializerAssociation
    {
        public EventType EventType;

        public GameObject[] DefaultInitializers;
    }

    // CALLBACK ID's FOR DIAG. 
    public static string EventIsActive = "EventIsActive";
    /// <summary>
    /// Message names for Get*NameKey: listeners receive a ReferenceValue holding the default key
    /// and may overwrite it.
    /// </summary>
    public static string LocalizingFactoryChallengeNameEvent = "LocalizingFactoryChallengeNameEvent";
    public static string LocalizingEventNameEvent = "LocalizingEventNameEvent";
    /// <summary>
    /// Stays null until LoadLocalEvents runs in Start, so until then the queries below return null,
    /// 0 or false.
    /// </summary>
    public LimitedTimeEventAssistant.LocalEvents localEvents = null;

    /// <summary>
    /// Static, so it is shared by every instance and readable without one.
    /// </summary>
    private static bool _isOnEventMap;

    private Dictionary<string, ReferenceValue<int>> pendingDownloads = new Dictionary<string, ReferenceValue<int>>();

    /// <summary>
    /// Fallback scene names used when an event has no MapScene or MblScene of its own.
    /// </summary>
    [HeaderAttribute("Scene Names")]
    [SpaceAttribute(10)]
    [SerializeField]
    private string DefaultEventMapName = "EventRegion_Default";

    [SerializeField]
    private string DefaultChallengeMapName = "EventRegion_FactoryChallenge";

    [SerializeField]
    private string DefaultEventMblName = "MBL_Scene_SE_TreasureIsle";

    [SerializeField]
    private string DefaultChallengeMblName = "MBL_Scene_FactoryChallenge";

    private string loadSceneName = string.Empty;
    private string unloadSceneName = string.Empty;

    public bool IsLoadSceneFromBundle;
    
    public string DefaultFactoryChallengeNameLocalizationKey = "FactoryChallenge_Announcement_Title";
    public string DefaultEventNameLocalizationKey = "LTLE_Announcement_Title";
    /// <summary>
    /// TitleScreen.MaxCompletedLevelOnPlay must be at least this value before
    /// IsAnyEventOfTypeActiveAndUnlocked reports any event.
    /// </summary>
    public int UnlockLevel = 14;
    public Dictionary<string, List<AssetBundle>> EventAssetBundles = new Dictionary<string, List<AssetBundle>>();
    
    /// <summary>
    /// Remembers the last result of GetFirstActiveEvent per type, including null results.
    /// </summary>
    private Dictionary<EventType, Event> _cacheofEvents = new Dictionary<EventType, Event>();
    [ArrayElementTitleAttribute("EventType")]
    public EventTypeDefaultInitializerAssociation[] DefaultInitializers;

    public static readonly string OnLimitedTimeEventFinished   = "LimitedTimeEventAssistant.OnLimitedTimeEventFinished";
    public static readonly string OnLevelUpChallengeFinished   = "LimitedTimeEventAssistant.OnLevelUpChallengeFinished";
    public static readonly string OnStarChallengeFinished      = "LimitedTimeEventAssistant.OnStarChallengeFinished";

    #region Events
    /// <summary>
    /// HappyHour gets a HappyHourEvent, StarChallenge and LevelUpChallenge get a ChallengeEvent,
    /// and LTLE, FactoryChallenge and OTHER get a plain Event.
    /// </summary>
    public static Event EventFactory(GameEvent gameEvent)
    {
        var newType = Event.Parse(gameEvent.Type);
        switch (newType)
        {
            case EventType.HappyHour:
                {
                    return new HappyHourEventAssistant.HappyHourEvent(gameEvent);
                }

            case EventType.StarChallenge:
            case EventType.LevelUpChallenge:
                {
                    return new ChallengeEventAssistant.ChallengeEvent(gameEvent);
                }

            default:
                {
                    return new Event(gameEvent);
                }
        }
    }

    /// <summary>
    /// Builds a fresh set, so every Event is constructed again; _cacheofEvents is not cleared, so
    /// cached instances from the previous set are returned while they are still active.
    /// </summary>
    public void LoadLocalEvents()
    {
        localEvents = new LocalEvents();
    }
    #endregion

    #region Event reward parsing
    /// <summary>
    /// Unpacks lists of rewards and creates a list in the order encountered in the package.
    /// </summary>
    /// <param name="packData"></param>
    /// <returns></returns>
    public static List<RewardData> UnpackRewardList(object packData)
    {
        // Reads entries under the keys "0", "1", "2" and so on in order; with keys "0", "1" and
        // "3" only two rewards are returned, because the missing "2" ends the loop.
        var d = packData.CreateIgnoreCaseDictionary();

        var listToReturn = new List<RewardData>();
        int rewardIndex = 0;
        while (true)
        {
            object packEntry;
            if (d.TryGetValue(rewardIndex.ToString(), out packEntry))
            {
                try
                {
                    // An entry that fails to convert ends the list silently, keeping the rewards
                    // read before it.
                    listToReturn.Add(RewardData.RewardFromJsonObject(packEntry));
                }
                catch
                {
                    // End Of Pack.
                    break;
                }
            }
            else break;

            ++rewardIndex;
        }

        return listToReturn;
    }

    /// <summary>
    /// Unpacks Reward ball rewards and adds them in order.
    /// </summary>
    /// <param name="body">TG.Config.BallsConfig dictionary from the config payload in a game event.</param>
    /// <param name="newEvent">Event to apply dictionary to.</param>
    /// <param name="key">Expected Key where the dictionary of rewards will be (Defaults to "rewards").</param>
    public static void PopulateEventRewards(NiceDictionary<string, object> body, Event newEvent, string key = "rewards")
    {
        // Packs are read as "pack_0", "pack_1" and so on until one is missing, empty or fails to
        // parse; rewards from earlier packs are kept in every case.
        NiceDictionary<string, object> rewardsByPackIndexDict = body.ContainsKey("rewards")
            ? body[key].CreateIgnoreCaseDictionary()
            : null;

        if (rewardsByPackIndexDict != null)
        {
            int rewardGroupIndex = 0;
            while (true)
            {
                var packIndexKey = "pack_" + rewardGroupIndex;
                object rewardGroupDict = null;
                if (rewardsByPackIndexDict.TryGetValue(packIndexKey, out rewardGroupDict))
                {
                    try
                    {
                        var list = UnpackRewardList(rewardGroupDict);
                        if (list.Count > 0)
                        {
                            // Stored under the bare index, so "pack_2" becomes Rewards["2"],
                            // matching the index strings the chest checks pass.
                            newEvent.Rewards[rewardGroupIndex.ToString()] = list;
                        }
                        else break;
                    }
                    catch
                    {
                        Debug.LogError($"Failed to parse reward in event: {newEvent.Id}");
                        break;
                    }
                }
                else return;

                ++rewardGroupIndex;
            }
        }
    }

    /// <summary>
    /// Legacy layout: each chest key is used as-is as the Rewards key, and each reward inside it is
    /// keyed by a RewardType name with its amount under "value".
    /// </summary>
    public static void PopulateLegacyEventRewards(NiceDictionary<string, object> body, Event newEvent, string key = "chests")
    {
        NiceDictionary<string, object> chestsD = body.ContainsKey("chests") ? body[key].CreateIgnoreCaseDictionary() : null;

        if (chestsD != null)
        {
            foreach (var chest in chestsD)
            {
                var chestD = chest.Value.CreateIgnoreCaseDictionary();
                if (chestD != null)
                {
                    var chestIdx = chest.Key;
                    newEvent.Rewards[chestIdx] = new List<RewardData>();
                    foreach (var rewardKV in chestD)
                    {
                        var rewardD = rewardKV.Value.CreateIgnoreCaseDictionary();
                        // Enum.Parse is case-sensitive and throws on an unknown reward name;
                        // nothing here catches it, so the exception leaves the Event constructor.
                        RewardData reward = new RewardData()
                        {
                            Type = (RewardType)Enum.Parse(typeof(RewardType), rewardKV.Key),
                            Amount = int.Parse(rewardD["value"].ToString())
                        };

                        newEvent.Rewards[chestIdx].Add(reward);
                    }
                }
            }
        }
    }
    #endregion

    #region Helpers
    public void CheckForMissingDownloads()
    {
    }
    #endregion


    /// <summary>
    /// Gets called once by AssistantInitializer after TitleScene's Enable
    /// so our TG SDK services get enabled already and Roster instance is set
    /// </summary>
    public static void OnPlayEnabled()
    {
        // Re-parses the existing set rather than building a new one; the error is logged both when
        // there is no instance and when localEvents has not been created yet.
        if (HasInstance() && Instance.localEvents != null)
        {
            Instance.localEvents.ParseAndTrackTGEvents();
        }
        else Log.Error("LimitedTimeEventAssistant.OnPlayEnabled failed because there is no .Instance!");

    }

    #region Public Methods
    /// <summary>
    /// Uses GetCurrentEvent, so the first event of the type counts even if it has not started or
    /// has expired; every type other than LTLE falls back to the challenge map, so HappyHour gives
    /// "EventRegion_FactoryChallenge".
    /// </summary>
    public string GetEventMapName(EventType type = EventType.LTLE)
    {
        var event_ = GetCurrentEvent(type);
        if (event_ != null && !string.IsNullOrEmpty(event_.MapScene)) {

            return event_.MapScene;
        }

        return (type == EventType.LTLE) ? DefaultEventMapName : DefaultChallengeMapName;
    }

    public string GetEventMblName(EventType type = EventType.LTLE)
    {
        // Unlike GetEventMapName, only an active event's scene is used here.
        var evt = GetFirstActiveEvent(type);
        var mblName = evt?.MblScene;
        return !string.IsNullOrEmpty(mblName) ? mblName : ((type == EventType.LTLE) ? DefaultEventMblName : DefaultChallengeMblName);
    }

    public static bool IsOnEventMap
    {

        get
        {
            return _isOnEventMap;
        }
        set
        {
            _isOnEventMap = value;
        }
    }

    /// <summary>
    /// Set by GoToTheEventMap and read by GoToTheRegionMap and ShowExpiredPopupForActiveEventType;
    /// it starts as LTLE, the enum's first member.
    /// </summary>
    public static EventType CurrentEventType { get; private set; }

    public void GoToTheEventMap(EventType type = EventType.LTLE)
    {
        // Both announcement popups are marked as shown before the active check, so they are marked
        // even when no event is active and nothing loads.
        FactoryChallengeAnnouncementPopup.MarkAsShown();
        LTEAnnouncementPopup.MarkAsShown();
        Event activeEvent = GetFirstActiveEvent(type);
        if (activeEvent == null) return;

        CheckForMissingDownloads();
        IsOnEventMap = true;
        CurrentEventType = type;

        // Cancels the map's queued task chain so announcements queued in OnMapShowed do not run
        // during the scene swap.
        if (MapTiming.Instance) MapTiming.Instance.root.task.cancel();

        // The scene names are passed as functions, so they are worked out only when the coroutine
        // reaches the unload and load steps.
        StartCoroutine(DoScenesLoading(
            () => { return GetEventMapName(type); },
            () => { return Game.GetMapSceneName; },
            type, true));
    }

    public void GoToTheRegionMap()
    {
        IsOnEventMap = false;
        // Hands the event scene name for CurrentEventType to the region loader after the flag is
        // cleared.
        MainRegionsAssistant.LoadToAvatarRegion(GetEventMapName(CurrentEventType));
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Waits until the loading screen exists and allows asset loading, then spaces each step a
    /// frame apart: recycle particles, unload the last loaded scene and the main map scene, then
    /// load the event scene.
    /// </summary>
    private IEnumerator DoScenesLoading(Func<string> getLoadSceneNameFunc, Func<string> getUnloadSceneNameFunc, EventType type = EventType.LTLE, bool loadBundles = false)
    {
        LoadingLimitedTimeEventsScreen.Show();
        yield return new WaitWhile(
            () => LoadingLimitedTimeEventsScreen.Instance == null || !LoadingLimitedTimeEventsScreen.Instance.CanStartAssetLoading
        );

        yield return null;

        Messenger.Broadcast("RecycleParticles");

        yield return null;

        SceneLoader.UnloadLastLoadedScene(priority: true);

        MonoService<AsyncSceneLoadAssistant>.Instance[getUnloadSceneNameFunc()].Unload();

        System.Func<string> sceneNameToLoad = getLoadSceneNameFunc;

        // getLoadSceneNameFunc is called again when loading completes, and that later name is the
        // one passed to OnSceneLoadingFinished.
        MonoService<AsyncSceneLoadAssistant>.Instance[getLoadSceneNameFunc()].Load(
            () => OnSceneLoadingFinished(sceneNameToLoad()));
    }

    public void OnSceneLoadingFinished(string LoadedScene)
    {
        StartCoroutine(SceneLoadFinishedCoroutine(LoadedScene));
    }

    /// <summary>
    /// Hides the loading pages and the map a frame or two apart, makes the loaded scene active,
    /// waits 0.25 seconds, then broadcasts zoom-in and OnMapShowed, which reaches this class's own
    /// OnMapShowed.
    /// </summary>
    IEnumerator SceneLoadFinishedCoroutine(string LoadedScene)
    {
        yield return null;
        yield return null;
        MonoService<UIAssistant>.Instance.HidePage("LTELoadingLimitedTimeEvent");
        yield return null;
        MonoService<UIAssistant>.Instance.HidePage("MapScreenWorldViewProgress");

        yield return null;

        MonoService<UIAssistant>.Instance.ShowMap(false);

        yield return null;
        yield return null;
        SceneLoader.SetSceneActiveSave(LoadedScene);
        
        float delayToShowUI = 0.25f;
        yield return new WaitForSeconds(delayToShowUI);
        Messenger.Broadcast(MapEvents.OnCameraZoomIn);

        yield return null;
        Messenger.Broadcast(Map3DUIAssistant.OnMapShowed);
    }

    /// <summary>
    /// All three must hold; for example, with UnlockLevel 14 a player whose highest completed level
    /// is 13 gets false even when an event is running.
    /// </summary>
    public bool IsAnyEventOfTypeActiveAndUnlocked(EventType EventType)
    {
        return MonoService<ProfileAssistant>.Instance &&
               TitleScreen.MaxCompletedLevelOnPlay >= UnlockLevel &&
               GetFirstActiveEvent(EventType) != null;
    }

    /// <summary>
    /// Returns null without touching the cache when no events are tracked.
    /// </summary>
    public Event GetFirstActiveEvent(EventType type)
    {
        if (localEvents == null || localEvents.Events == null || !localEvents.Events.Any())
            return null;

        if (_cacheofEvents.TryGetValue(type, out Event evt))
        {
            // A cached hit is re-checked, so an expired cached event or a cached null causes a
            // fresh search and overwrites the entry.
            if (evt == null || !evt.IsActive)
            {
                evt = GetFirstActive(type);
                _cacheofEvents[type] = evt;
            }
        }
        else
        {
            evt = GetFirstActive(type);
            _cacheofEvents[type] = evt;
        }

        return evt;
    }

    /// <summary>
    /// Events are ordered by numeric id, so the lowest-id active match wins; with no match
    /// FirstOrDefault yields a default pair whose Value is null.
    /// </summary>
    private Event GetFirstActive(EventType type)
    {
        return localEvents.Events
            .FirstOrDefault(e => e.Value.IsActive && e.Value.GetEventType() == type)
            .Value;
    }

    /// <summary>
    /// Ignores dates and returns the lowest-id event of the type, which may have expired or not yet
    /// started.
    /// </summary>
    public Event GetCurrentEvent(EventType type)
    {
        if (localEvents == null)
        {
            return null;
        }

        if (localEvents.Events == null || localEvents.Events.Count < 1)
        {
            return null;
        }
        
        return localEvents.Events
            .FirstOrDefault(e => e.Value.GetEventType() == type)
            .Value;
    }

    /// <summary>
    /// Returns false when there is no instance or no event of that type, so missing data reads as
    /// not expired.
    /// </summary>
    public static bool IsCurrentEventExpired(EventType type)
    {
        if (Instance)
        {
            var currEvent = Instance.GetCurrentEvent(type);
            if (currEvent != null)
            {
                return currEvent.HasExpired;
            }
        }

        return false;
    }

    public static void ShowExpiredPopupForActiveEventType()
    {
        // Every type other than LTLE shows the factory challenge popup.
        if (CurrentEventType == EventType.LTLE)
        {
            MonoService<UIAssistant>.Instance.ShowPage("LTEExpiredPopup");
        }
        else
        {
            MonoService<UIAssistant>.Instance.ShowPage("FactoryChallengeExpiredPopup");
        }
    }

    /// <summary>
    /// Returns 0 when no event is active, and -1 when the active event has no levels section.
    /// </summary>
    public int LevelsInActiveEvent(EventType type)
    {
        var activeEvent = GetFirstActiveEvent(type);

        if (activeEvent != null)
        {
            return activeEvent.LevelsInEvent;
        }

        return 0;
    }

    public PlayerProfile.LevelCountsCollection GetActiveEventProgression(EventType type)
    {
        var activeEvent = GetFirstActiveEvent(type);

        if (activeEvent == null)
        {
            UnityEngine.Debug.LogError("activeEvent == null");
            return null;
        }

        // FactoryChallenge maps to path 2 and every other type to path 1.
        return GetProgressionForEvent(activeEvent.Id, type == EventType.FactoryChallenge ? 2 : 1);
    }

    public PlayerProfile.LevelCountsCollection GetProgressionForEvent(string eventId, int pathType = 1)
    {
        // Path 2 reads challenge progression and every other value reads event progression; the
        // path value is forwarded to both.
        return pathType == 2
        ? MonoService<ProfileAssistant>.Instance.LocalProfile.ChallengeProgression(eventId, pathType)
        : MonoService<ProfileAssistant>.Instance.LocalProfile.EventProgression(eventId, pathType);
    }

    public PlayerProfile.LevelCountsCollection GetProgressionForEvent(string eventId, EventType type)
    {
        return GetProgressionForEvent(eventId, type == EventType.FactoryChallenge ? 2 : 1);
    }

    public int GetActiveEventProgress(EventType type)
    {
        var activeEvent = GetFirstActiveEvent(type);
        if (activeEvent == null) return 0;
        var eventProg = GetProgressionForEvent(activeEvent.Id, type == EventType.FactoryChallenge ? 2 : 1);
        // Counts stars collected from region 0 up to the event's level count.
        return PlayerProfile.StarsCollectedOnProgressionRegion(eventProg, 0, activeEvent.LevelsInEvent);
    }

    public bool IsChestCompleted(EventType type, int index)
    {
        var activeEvent = GetFirstActiveEvent(type);
        if (activeEvent != null)
        {
            return IsChestCompleted(activeEvent, index);
        }

        return false;
    }

    public bool IsChestCompleted(Event eventToCheck, int index)
    {
        if (eventToCheck != null)
        {
            // FactoryChallenge chests are looked up through the challenge regions and every other
            // type through the event regions, with the index as a string like the Rewards keys.
            return eventToCheck.GetEventType() == EventType.FactoryChallenge
                ? ChallengeRegionsAssistant.IsRewardTakenForChest(eventToCheck.Id, index.ToString())
                : EventRegionsAssistant.IsRewardTakenForChest(eventToCheck.Id, index.ToString());
        }

        return false;
    }

    public bool IsChestCollected(Event eventToCheck, int index)
    {
        if (eventToCheck != null)
        {
            return eventToCheck.GetEventType() == EventType.FactoryChallenge
                ? ChallengeRegionsAssistant.IsChestCollected(eventToCheck.Id, index.ToString())
                : EventRegionsAssistant.IsChestCollected(eventToCheck.Id, index.ToString());
        }

        return false;
    }

    public bool IsLTLEComplete(Event LTLEEvent)
    {
        // In FC, the reward chest at index 0 is the final & only reward so we need to check that.
        return IsChestCompleted(LTLEEvent, 0)
               && (LTLEEvent.GetEventType() == EventType.FactoryChallenge || IsChestCompleted(LTLEEvent, 1));
    }

    public string GetEventNameKey()
    {
        // Listeners on the broadcast may replace the value; with no listeners the default key is
        // returned.
        var loc = new ReferenceValue<string>(DefaultEventNameLocalizationKey);
        Messenger.Broadcast(LocalizingEventNameEvent, loc);
        return loc.Value;
    }

    public string GetFactoryEventNameKey()
    {
        var loc = new ReferenceValue<string>(DefaultFactoryChallengeNameLocalizationKey);
        Messenger.Broadcast(LocalizingFactoryChallengeNameEvent, loc);
        return loc.Value;
    }

    #endregion

    /// <summary>
    /// A map just shown: after what the map is doing come the announcements of the unlocked events the player may join
    /// now, the happy hour's, then the limited time event's and the factory challenge's (each once a run).
    /// </summary>
    void OnMapShowed()
    {
        // Announcements are chained onto the map's root task, so each runs after the ones queued
        // before it.
        var root = MapTiming.Instance.root.task;
        // Only happy hour is checked for unlock level and activity here; the other two rely on the
        // popups' own checks.
        if (IsAnyEventOfTypeActiveAndUnlocked(EventType.HappyHour) && HappyHourEventAssistant.HappyHourEventRewardClaimable())
            root.then(HappyHourEventAssistant.ShowActiveEventAnnouncementUntilInactiveTask());
        if (LTEAnnouncementPopup.IsNeedToShowEventAnnounce(false))
            root.then(LTEAnnouncementPopup.ShowActiveEventAnnouncementUntilInactiveTask(EventType.LTLE));
        if (FactoryChallengeAnnouncementPopup.IsNeedToShowEventAnnounce(false))
            root.then(LTEAnnouncementPopup.ShowActiveEventAnnouncementUntilInactiveTask(EventType.FactoryChallenge));
    }

    /// <summary>
    /// Removes the listener added in Start so a destroyed service is not called on later map shows.
    /// </summary>
    private void OnDestroy()
    {
        Messenger.RemoveListener(Map3DUIAssistant.OnMapShowed, OnMapShowed);
    }

    private IEnumerator Start()
    {
        // The listener is added before waiting, so map shows during backend startup are already
        // handled.
        Messenger.AddListener(Map3DUIAssistant.OnMapShowed, OnMapShowed);
        while(!BackendService.IsInit) {
            yield return null;
        }
        // Events are first built once the backend is initialized and parsed again after the login
        // attempt, which can change the config data.
        this.LoadLocalEvents();
        while(!BackendService.IsLoginAttemptDone) {
            yield return null;
        }
        this.localEvents.ParseAndTrackTGEvents();
    }
}
