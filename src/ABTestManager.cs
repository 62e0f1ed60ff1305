/*
 * Runs client-side A/B experiments: it loads the stored experiment set from disk, fetches the
 * experiments list and each new experiment's config, and places the player in experiments and
 * variants at random. It downloads the binary assets of the winning variants and reports
 * experiment entry to analytics. Start waits in a coroutine for the backend. Init then chains
 * LoadLocalExperiments, DownloadExperimentsList, ParseExperimentsList and ParseNewExperiment.
 * WatchForExperimentsListUpdateComplete marks the manager initialised once every config callback
 * has run. A second coroutine counts asset downloads and runs DoFinalExclusionCheck and a save
 * when the count returns to zero. The shared LocalExperiments object is read and written from
 * worker threads and from the main thread, and a dirty flag decides whether SaveLocalExperiments
 * writes it.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using TGClient;
using EVDEFEN;
using ICSharpCode.SharpZipLib.Zip;
using MiniJSON;
using Newtonsoft.Json.Linq;
using SharedCore;
using UnityEngine;
using EVDEFEN.Model;

/// <summary>
/// Service singleton that owns the persisted experiment set. Callers should query treatments only
/// after IsInit is true, which happens when the first list update completes.
/// </summary>
public class ABTestManager : MonoService<ABTestManager>
{
    /// <summary>
    /// Context names for selection and reporting. OnInitialized is the context used during list
    /// parsing. The chosen name becomes the "context" variable that segment and analytics
    /// conditions can test.
    /// </summary>
    public const string OnInitialized = "OnInitialized";
    public const string OnLevelSelected = "OnLevelSelected";
    public const string OnLevelStarted = "OnLevelStarted";
    public const string OnShowPage = "OnShowPage";
    /// <summary>
    /// Root folder for downloaded experiment assets, set in Awake to persistentDataPath plus
    /// "/experiments". Every asset path is built under it and checked against it before files are
    /// written or deleted.
    /// </summary>
    public static string AssetPath;

    /// <summary>
    /// Root of what gets persisted: a map from experiment id to Experiment, plus a dirty flag that
    /// SaveLocalExperiments checks before writing.
    /// </summary>
    [Serializable]
    public class LocalExperiments
    {
        /// <summary>
        /// Set by the indexer setter, Remove and many manager methods. SaveLocalExperiments clears
        /// it in its continuation. It is marked NonSerialized, so it is left out of the stored
        /// data.
        /// </summary>
        [NonSerialized] public bool bDirty;
        public Dictionary<string, Experiment> Experiments = new Dictionary<string, Experiment>();

        /// <summary>
        /// Locks on the instance so that worker-thread callbacks and the main thread do not touch
        /// the dictionary at the same moment. Code that enumerates Experiments directly goes around
        /// this lock.
        /// </summary>
        public Experiment this[string key]
        {
            get
            {
                lock (this)
                    return Experiments[key];
            }

            set
            {
                lock (this)
                    Experiments[key] = value;
                // Any assignment marks the set dirty, even when the same object is stored again
                // under its id, as PerformSelectionProcess does.
                bDirty = true;
            }
        }

        public bool Contains(string id)
        {
            lock (this)
                return Experiments.ContainsKey(id);
        }

        public void Remove(string id)
        {
            lock (this)
                Experiments.Remove(id);
            // Removing an id that is not present still marks the set dirty.
            bDirty = true;
        }
    }

    /// <summary>
    /// One experiment as parsed from its config.json, together with the player's per-experiment
    /// state: participation, exclusion, pending downloads and whether the entered event has gone
    /// out.
    /// </summary>
    [Serializable]
    public class Experiment
    {
        [NonSerialized] public Variant SelectedVariant;
        public string Id;
        public string Name;

        /// <summary>
        /// The defaults make an experiment with no dates open at all times. ParseNewExperiment
        /// overwrites them only when the settings carry StartDate or EndDate.
        /// </summary>
        public DateTime StartDate = DateTime.MinValue;
        public DateTime EndDate = DateTime.MaxValue;

        public string SegmentCondition;
        public string AnalyticsEnteredCondition;
        /// <summary>
        /// A fraction from 0 to 1, compared against Random.Range(0f, 1f) in
        /// PerformSelectionProcess. For example, 0.25 lets about a quarter of eligible players in.
        /// </summary>
        public float ExposurePercent;
        public string MinClientVersion;
        public string MinConfigVersion;

        public bool Closed;

        /// <summary>
        /// True once the exposure roll succeeds. It can be cleared later by DoFinalExclusionCheck,
        /// CheckIfExperimentStillValid or ExcludeExperiment.
        /// </summary>
        public bool IsParticipating;
        /// <summary>
        /// Set when the exposure roll fails or by ExcludeExperiment. Because CanBeSelected requires
        /// it to be false, an excluded experiment is never rolled again.
        /// </summary>
        public bool IsExcluded;
        /// <summary>
        /// Set when an asset download fails. ParseExperimentsList uses it to retry downloads on the
        /// next list update, and ReportEnteredExperiments skips the experiment while it is set.
        /// </summary>
        public bool IsPendingDownloads;

        /// <summary>
        /// Once true, the entered event is not sent again, and CheckIfExperimentStillValid no
        /// longer revokes participation.
        /// </summary>
        public bool HasSentEnteredEvent;

        public List<Variant> Variants = new List<Variant>();
        public List<string> ExclusionList = new List<string>();

        /// <summary>
        /// The time window uses strict comparisons on UtcNow. An experiment that has not reached
        /// StartDate is neither unlocked nor expired, so it is kept and can be selected in a later
        /// pass.
        /// </summary>
        public bool IsTimeUnlocked { get { return !Closed && DateTime.UtcNow > StartDate && DateTime.UtcNow < EndDate; } }
        public bool IsExpired { get { return Closed || DateTime.UtcNow > EndDate; } }
        /// <summary>
        /// MinConfigVersion must parse as an integer when it is present, otherwise int.Parse
        /// throws. The client check passes when BackendService.CompareSemanticVersions(AppVersion,
        /// MinClientVersion) returns true.
        /// </summary>
        public bool IsVersionsValid
        {
            get
            {
                return
                    // check config version
                    (string.IsNullOrEmpty(MinConfigVersion) || BackendService.CurrentConfigVersion >= int.Parse(MinConfigVersion)) &&
                    // check client version
                    (string.IsNullOrEmpty(MinClientVersion) || BackendService.CompareSemanticVersions(BackendService.AppVersion, MinClientVersion));
            }
        }
        /// <summary>
        /// Only an experiment that is not yet participating and not yet excluded gets a selection
        /// roll. Each experiment is therefore decided at most once, except when a failed segment
        /// check leaves both flags false.
        /// </summary>
        public bool CanBeSelected { get { return IsVersionsValid && IsTimeUnlocked && !IsParticipating && !IsExcluded; } }

        /// <summary>
        /// An arm of the experiment. In the shown code, exactly one variant gets IsParticipating
        /// set when the player joins. DistributionPercent is its relative weight in that draw.
        /// </summary>
        [Serializable]
        public class Variant
        {
            /// <summary>
            /// A back-reference that is not serialized. AssignParentReferencesToExperiments
            /// restores it after every list update, because loaded data does not carry it.
            /// </summary>
            [NonSerialized] public Experiment Experiment;
            public string Id;
            public string Name;
            public string Version;
            /// <summary>
            /// Scaled by 10000 into an integer weight. For example, 0.5 and 0.25 become weights
            /// 5000 and 2500, so the first variant is twice as likely to win.
            /// </summary>
            public float DistributionPercent;
            public bool IsParticipating;

            public List<Treatment> Treatments = new List<Treatment>();
        }

        /// <summary>
        /// One overridden value. Path is the key that FindActiveExperimentForTreatment matches
        /// case-insensitively. Type chooses which TreatmentValue subclass holds the value.
        /// </summary>
        [Serializable]
        public class Treatment
        {
            /// <summary>
            /// Restored by AssignParentReferencesToExperiments, not by deserialization.
            /// </summary>
            [NonSerialized] public Variant Variant;
            public string Path;
            public string Type;
            /// <summary>
            /// Left null when the config's type is not one of binary, bool, int, float or text.
            /// </summary>
            public TreatmentValue Value;
        }

        // this is a class because cSharp does not support inheritance in a Switch statement for type
        [Serializable]
        public class TreatmentValue
        {
            /// <summary>
            /// The base returns null. Each subclass returns its own stored field.
            /// </summary>
            public virtual object Value { get { return null; } }
        }

        [Serializable]
        public class String : TreatmentValue
        {
            public string _value;
            /// <summary>
            /// A direct cast, so a JSON value that is not a string throws an InvalidCastException
            /// out of ParseNewExperiment.
            /// </summary>
            public String(object input)
            {
                _value = (string)input;
            }
            // default ctor for serialization
            public String() { }
            public override object Value { get { return _value; } }
        }

        [Serializable]
        public class Integer : TreatmentValue
        {
            public int _value;
            /// <summary>
            /// Convert.ToInt32 accepts the long and double values that MiniJSON produces. A long 7
            /// becomes 7, and a double 2.6 rounds to 3.
            /// </summary>
            public Integer(object input)
            {
                _value = Convert.ToInt32(input);
            }
            // default ctor for serialization
            public Integer() { }
            public override object Value { get { return _value; } }
        }

        [Serializable]
        public class FloatingPoint : TreatmentValue
        {
            public float _value;
            public FloatingPoint(object input)
            {
                _value = Convert.ToSingle(input);
            }
            // default ctor for serialization
            public FloatingPoint() { }
            public override object Value { get { return _value; } }
        }

        [Serializable]
        public class Boolean : TreatmentValue
        {
            public bool _value;
            /// <summary>
            /// A direct cast. It only accepts a JSON true or false, not a string like "true".
            /// </summary>
            public Boolean(object input)
            {
                _value = (bool)input;
            }
            // default ctor for serialization
            public Boolean() { }
            public override object Value { get { return _value; } }
        }

        /// <summary>
        /// Describes a downloadable asset: where to fetch it (Location), its file Name, and the
        /// local path it is stored under.
        /// </summary>
        [Serializable]
        public class Binary : TreatmentValue
        {
            /// <summary>
            /// Empty until DownloadExperimentAssets has a successful download for this asset. Value
            /// returns this field, so callers see an empty path until the file exists.
            /// </summary>
            public string LocalFilePath;

            public string Location;
            public string Name;
            public int FileID;
            public string Sha256;
            public int Version;

            public Binary(object input)
            {
                // Keys are matched without regard to case. If any key is missing or a number fails
                // to parse, the catch logs an error and the fields already read keep their values.
                var value = DictionaryExtensions.CreateIgnoreCaseDictionary(input);
                try
                {
                    Location = value["location"].ToString();
                    Name = value["name"].ToString();
                    FileID = Convert.ToInt32(value["fileid"].ToString());
                    Sha256 = value["sha256"].ToString();
                    Version = Convert.ToInt32(value["version"].ToString());
                }
                catch
                {
                    Log.Error("Failed to parse Binary object from ABTestManager [" + value + "]");
                }
            }
            // default ctor for serialization
            public Binary() { }
            public override object Value { get { return LocalFilePath; } }
        }
    }

    /// <summary>
    /// Created in LoadLocalExperiments. It must exist before SaveLocalExperiments runs.
    /// </summary>
    private TGClient.PersistenceManager localExperimentsPersistence;

    private LocalExperiments _localExperiments;
    /// <summary>
    /// The lock guards swapping the reference, which happens on the worker that loads the state,
    /// against reads on the main thread. SaveLocalExperiments locks the same object again from
    /// inside, which works because Monitor locks are re-entrant.
    /// </summary>
    private LocalExperiments localExperiments
    {
        get { lock (localExperimentsLock) { return _localExperiments; } }
        set { lock (localExperimentsLock) { _localExperiments = value; } }
    }

    private object localExperimentsLock = new object();

    /// <summary>
    /// Collects across every ParseNewExperiment call in one list update whether any experiment took
    /// the player in. OnExperimentsListUpdateComplete reads it and then resets it.
    /// </summary>
    private bool needPlayerSave;

    /// <summary>
    /// Counts asset downloads that have started and not yet finished. It goes up in
    /// DownloadExperimentAssets and down in each download's continuation. WaitForDownloads polls
    /// it.
    /// </summary>
    private int _downloadsInProgress;
    /// <summary>
    /// Holds the running WaitForDownloads coroutine, or null when none is running, so that only one
    /// watcher runs at a time.
    /// </summary>
    private Coroutine _waitForDownloads;

    public List<string> DebugLogs;

    public void StartExperimentsProcessing()
    {
        LoadLocalExperiments(() => DownloadExperimentsList());
    }

    public void LoadLocalExperiments(Action callback)
    {
        localExperimentsPersistence = new PersistenceManager(Application.persistentDataPath, "experiments.tg", "<EXPERIMENTS_STORAGE_KEY>");
        // The state is read on a worker through AsyncAndContinue. A fresh empty LocalExperiments
        // is passed as the fallback. The callback runs in the continuation, after localExperiments
        // has been assigned.
        this.AsyncAndContinue(() => { localExperiments = localExperimentsPersistence.loadState<LocalExperiments>(new LocalExperiments()); }, () => { if (callback != null) callback(); });
    }

    public void DownloadExperimentsList()
    {
        // Fetches the top-level list. A null result leaves the stored experiments as they are and
        // does not go on to parsing.
        BackendService.Instance.ConfigHelper.GetAsync("experiments.json", EVDEFEN.BackendConfigHelper.EConfigType.EXPERIMENTS, delegate(byte[] result)
                                                      {
                                                          if (result != null)
                                                          {
                                                              var textData = Encoding.UTF8.GetString(result);
                                                              // An empty body or the literal text "null" means no
                                                              // experiments are live, so every stored experiment
                                                              // and its files are removed.
                                                              if (!string.IsNullOrEmpty(textData) && textData != "null")
                                                              {
                                                                  ReferenceValue<List<object>> list = new ReferenceValue<List<object>>();
                                                                  // JSON deserialisation runs on a worker. The
                                                                  // ReferenceValue carries the parsed list over to the
                                                                  // continuation, which parses it.
                                                                  this.AsyncAndContinue(delegate { list.Value = Json.Deserialize(textData) as List<object>; }, delegate { ParseExperimentsList(list.Value); });
                                                              }
                                                              // no experiments case
                                                              else
                                                                  ClearAllExperiments();
                                                          }
                                                      });
    }

    private List<string> _pendingFinalExclusionCheck = new List<string>();

    /// <summary>
    /// Reconciles the stored set with the server list. It removes stale entries, resumes failed
    /// downloads, and fetches the configs of ids not yet stored. It then starts the watcher that
    /// completes initialisation.
    /// </summary>
    void ParseExperimentsList(List<object> list)
    {
        if (list == null)
        {
            ABLog("Experiments list is null! Did the format change?", true);
            return;
        }
        // An empty list returns here. Stored experiments stay as they are and no watcher is
        // started.
        if (list.Count < 1)
        {
            ABLog("No experiments in list. Aborting...");
            return;
        }

        // grab ids for all missing config files
        NiceDictionary<string, NiceDictionary<string, object>> experimentsList = new NiceDictionary<string, NiceDictionary<string, object>>();
        // Builds a map keyed by id from the entries that have one. If two entries share an id, the
        // later one replaces the earlier.
        foreach (var item in list)
        {
            var value = DictionaryExtensions.CreateIgnoreCaseDictionary(item);
            if (value.ContainsKey("id"))
                experimentsList[value["id"].ToString()] = value;
        }

        // remove any that have been removed from configs
        var removeList = localExperiments.Experiments.Keys.Except(experimentsList.Keys).ToList();
        // Each stored id that is missing from the server list is removed, along with its asset
        // files. It is not removed from the profile and no save happens here.
        foreach (var item in removeList)
            RemoveExperiment(item);

        // check for resuming any interrupted downloads
        foreach (var exp in localExperiments.Experiments)
            if (exp.Value.IsParticipating && exp.Value.IsPendingDownloads)
            {
                // Re-runs the download for the winning variant. The flag is cleared right after
                // the call. A download that fails again sets it back to true in its callback.
                DownloadExperimentAssets(exp.Value.Id);
                exp.Value.IsPendingDownloads = false;
            }

        // parse new ones into localExperiments and pull new assets
        _pendingFinalExclusionCheck.AddRange(experimentsList
        .Where(e => e.Value.ContainsKey("id") && !localExperiments.Contains(e.Value["id"].ToString()))
        .Select(x => x.Value["id"].ToString()));

        // download config for all new experiments
        var experimentsRemaining = new ReferenceValue<int>(_pendingFinalExclusionCheck.Count);
        // The counter starts at the list's full count. Every entry either issues one fetch, whose
        // finally decrements, or decrements at once. So the watcher sees zero only after each
        // callback has run.
        foreach (var pendingExperimentId in _pendingFinalExclusionCheck)
        {
            if (!string.IsNullOrEmpty(pendingExperimentId))
                BackendService.Instance.ConfigHelper.GetAsync(pendingExperimentId + "/config.json", BackendConfigHelper.EConfigType.EXPERIMENTS, (result) =>
                {
                    // Counted down even when the config fails to parse, so the watcher below ends.
                    try
                    {
                        // A null or empty config is skipped without logging. Only the counter
                        // moves.
                        if (result != null)
                        {
                            var textData = Encoding.UTF8.GetString(result);
                            if (!string.IsNullOrEmpty(textData))
                                ParseNewExperiment(textData);
                        }
                    }
                    finally
                    {
                        experimentsRemaining.Value--;
                    }
                });
            else
                experimentsRemaining.Value--;
        }

        // wait for all experiment configs to finish downloading and parsing
        StartCoroutine(WatchForExperimentsListUpdateComplete(experimentsRemaining));
    }

    /// <summary>
    /// Runs once all config callbacks are done. It saves the profile and the experiment set, then
    /// re-links the parent references. Setting _isInit then unblocks the treatment queries, and the
    /// level system is notified.
    /// </summary>
    void OnExperimentsListUpdateComplete()
    {
        // save the player profile if any experiments ended up in it's list
        if (needPlayerSave)
            ProfileAssistant.Instance.SaveProfile();
        // save local experiments
        SaveLocalExperiments();

        AssignParentReferencesToExperiments();
        needPlayerSave = false;

        _isInit = true;
        Level.OnLocalProfileLoaded();
    }

    IEnumerator WatchForExperimentsListUpdateComplete(ReferenceValue<int> remaining)
    {
        // yield return 0 waits one frame per check. This loop polls every frame until the counter
        // reaches zero.
        while (remaining.Value > 0)
            yield return 0;
        OnExperimentsListUpdateComplete();
    }

    /// <summary>
    /// Builds an Experiment from one config.json. Any malformed section logs an error and returns
    /// before the experiment is stored. The experiment only enters localExperiments through
    /// PerformSelectionProcess, so an expired one is never stored and is parsed again on each list
    /// update.
    /// </summary>
    void ParseNewExperiment(string textData)
    {
        var experiment = new Experiment();

        var data = DictionaryExtensions.CreateIgnoreCaseDictionary(Json.Deserialize(textData));
        // id, name, settings and data are all required at the top level. The other fields are
        // optional and keep their class defaults when absent.
        if (!data.ContainsKey("id") || !data.ContainsKey("name") || !data.ContainsKey("settings") || !data.ContainsKey("data"))
        {
            ABLog("Experiment config is malformed!", true);
            return;
        }
        experiment.Id = data["id"].ToString();
        experiment.Name = data["name"].ToString();
        var settings = DictionaryExtensions.CreateIgnoreCaseDictionary(data["settings"]);
        // Dates go through TimeUtils.parseIso. A settings block without dates keeps the MinValue
        // to MaxValue window.
        experiment.StartDate = settings.ContainsKey("StartDate") ? TimeUtils.parseIso(settings["StartDate"].ToString()) : experiment.StartDate;
        experiment.EndDate = settings.ContainsKey("EndDate") ? TimeUtils.parseIso(settings["EndDate"].ToString()) : experiment.EndDate;
        // float.Parse on the text form of the JSON number. A present but non-numeric value throws.
        experiment.ExposurePercent = settings.ContainsKey("exposure") ? float.Parse(settings["exposure"].ToString()) : experiment.ExposurePercent;
        experiment.MinClientVersion = settings.ContainsKey("minVersion") ? settings["minVersion"].ToString() : experiment.MinClientVersion;
        // The config version comes from the top-level object, not from settings.
        experiment.MinConfigVersion = data.ContainsKey("configVersion") ? data["configVersion"].ToString() : experiment.MinConfigVersion;
        // Ids of experiments that conflict with this one. PerformSelectionProcess and
        // DoFinalExclusionCheck compare them against the experiments the player is in.
        if (settings.ContainsKey("exclusion"))
        {
            var exclusions = settings["exclusion"] as List<object>;
            if (exclusions != null && exclusions.Count > 0)
            {
                foreach (var item in exclusions)
                {
                    experiment.ExclusionList.Add(item.ToString());
                }
            }
        }
        // metaData is a list of key/value records. Only the keys segmentcondition and
        // analyticsenteredcondition are kept, compared after lowercasing. Any non-empty record
        // must have both key and value, or the lookup throws.
        if (settings.ContainsKey("metaData"))
        {
            var metaData = settings["metaData"] as List<object>;
            if (metaData != null && metaData.Count > 0)
            {
                foreach (var item in metaData)
                {
                    var record = DictionaryExtensions.CreateIgnoreCaseDictionary(item);
                    if (record.Count > 0)
                    {
                        var key = record["key"].ToString().ToLowerInvariant();
                        if (key == "segmentcondition")
                            experiment.SegmentCondition = record["value"].ToString();
                        else if (key == "analyticsenteredcondition")
                            experiment.AnalyticsEnteredCondition = record["value"].ToString();
                    }
                }
            }
        }

        // The variants sit under data.variants. A missing or empty list drops the whole
        // experiment.
        var ldata = DictionaryExtensions.CreateIgnoreCaseDictionary(data["data"]);
        if (!ldata.ContainsKey("variants"))
        {
            ABLog("Experiment " + experiment.Name + " is missing variants section!", true);
            return;
        }
        var variants = ldata["variants"] as List<object>;
        if (variants != null && variants.Count > 0)
        {
            foreach (var variant in variants)
            {
                var v = DictionaryExtensions.CreateIgnoreCaseDictionary(variant);
                // One malformed variant discards the whole experiment, including variants that
                // were already built.
                if (!v.ContainsKey("id") || !v.ContainsKey("name") || !v.ContainsKey("treatments"))
                {
                    ABLog("Variant data is malformed! " + experiment.Name, true);
                    return;
                }
                var item = new Experiment.Variant();
                item.Id = v["id"].ToString();
                item.Name = v["name"].ToString();
                // distribution is not part of the key check above, so a variant without it throws
                // here instead of being logged.
                item.DistributionPercent = float.Parse(v["distribution"].ToString());

                // A variant with no treatments is treated as malformed and drops the experiment.
                var assets = v["treatments"] as List<object>;
                if (assets != null && assets.Count > 0)
                {
                    item.Treatments = new List<Experiment.Treatment>();
                    foreach (var asset in assets)
                    {
                        var record = DictionaryExtensions.CreateIgnoreCaseDictionary(asset);
                        if (record.Count > 0)
                        {
                            var treatment = new Experiment.Treatment();
                            object pathValue;
                            if (record.TryGetValue("path", out pathValue))
                                treatment.Path = pathValue.ToString();
                            object typeValue;
                            if (record.TryGetValue("type", out typeValue))
                                treatment.Type = typeValue.ToString();
                            object valueValue;
                            if (record.TryGetValue("value", out valueValue))
                            {
                                // Type must be read before value. A record without a value, or
                                // with an unknown type, is still added with a null Value.
                                switch (treatment.Type)
                                {
                                    case "binary":
                                        {
                                            treatment.Value = new Experiment.Binary(valueValue);
                                        }
                                        break;
                                    case "bool":
                                        {
                                            treatment.Value = new Experiment.Boolean(valueValue);
                                        }
                                        break;
                                    case "int":
                                        {
                                            treatment.Value = new Experiment.Integer(valueValue);
                                        }
                                        break;
                                    case "float":
                                        {
                                            treatment.Value = new Experiment.FloatingPoint(valueValue);
                                        }
                                        break;
                                    case "text":
                                        {
                                            treatment.Value = new Experiment.String(valueValue);
                                        }
                                        break;
                                }
                            }
                            item.Treatments.Add(treatment);
                        }
                    }
                }
                else
                {
                    ABLog("Variant is missing assets! " + experiment.Name, true);
                    return;
                }
                // Variants keep the config's order. FindActiveExperimentForTreatment relies on
                // that order when it takes the first participating one.
                experiment.Variants.Add(item);
            }
        }
        else
        {
            ABLog("Experiment " + experiment.Name + " has empty variants data!", true);
            return;
        }

        // check expired
        if (!experiment.IsExpired)
        {
            // start selection process
            needPlayerSave = PerformSelectionProcess(experiment, OnInitialized) || needPlayerSave;
        }
    }

    /// <summary>
    /// Returns the identity context's createdAt metadata as compact JSON text. When there is no
    /// context, no metadata or no such property, it falls back to the current UTC date string.
    /// </summary>
    string PlayerAccountCreationTime()
    {
        var ctx = BackendService.Instance.GetCurrentContext("identity");
        if (ctx != null && ctx.roMeta != null)
        {
            bool hasCreatedAt = ctx.roMeta.Properties().Any(p => p.Name == "createdAt");
            if (hasCreatedAt)
                return ctx.roMeta["createdAt"].ToString(Newtonsoft.Json.Formatting.None);
        }
        return TimeUtils.UtcNowDateString();
    }

    /// <summary>
    /// Builds the variable set that segment and analytics conditions are evaluated against. It is
    /// rebuilt on each call from the current profile, store, device and UI state.
    /// </summary>
    public Dictionary<string, object> VariablesForScript(string context)
    {
        var variables = new Dictionary<string, object>();
        variables.Add("context", context);
        variables.Add("platform", StoreAssistant.StorePlatform.ToString().ToLower());
        // Diagonals of 6.5 inches or more count as tablets. A 7.9-inch device yields "tablet" and
        // a 6.1-inch one yields "phone".
        variables.Add("device_type", Game.DeviceDiagonalSizeInInches >= 6.5f ? "tablet" : "phone");
        variables.Add("account_created_time", PlayerAccountCreationTime());
        variables.Add("total_paid", ProfileAssistant.Instance.LocalProfile.TotalPaidByUser);
        variables.Add("max_level", ProfileAssistant.Instance.LocalProfile.MaxLevel);
        variables.Add("first_session", GamePreloadScene.isFirstStarted);
        variables.Add("current_page", UIAssistant.Instance.GetCurrentPage());
        variables.Add("last_loaded_level", Level.LastLoadedLevel);
        variables.Add("level_selected", ProfileAssistant.Instance.LocalProfile.SelectedLevel);
        return variables;
    }

    /// <summary>
    /// Stores the experiment, then, if it can be selected, runs the exclusion check, the segment
    /// check, the exposure roll and the weighted variant draw. It returns true only when the player
    /// joined in this call, which tells callers to save the profile.
    /// </summary>
    bool PerformSelectionProcess(Experiment e, string context, Dictionary<string, object> variables = null)
    {
        bool isDirty = false;
        // Stored whether or not selection happens, so expired-free but ineligible experiments stay
        // in the set for later passes.
        localExperiments[e.Id] = e;

        if (e.CanBeSelected)
        {
            // exclusion check
            bool isExcluded = false;
            // Takes the union of ids already entered in the profile and ids flagged participating
            // locally. An id the profile has recorded keeps blocking even after the local entry is
            // gone.
            var participatingExperiments = ProfileAssistant.Instance.LocalProfile.ABTestExperimentList.Union(localExperiments.Experiments.Where(l => l.Value.IsParticipating).Select(p => p.Key)).ToList();
            // Because the experiment's own id is always added, the count is at least one. A player
            // whose profile already lists this id is excluded from it.
            var exclusionList = new List<string>(e.ExclusionList);
            // player can never be in this experiment twice
            exclusionList.Add(e.Id);
            if (exclusionList.Count > 0 && participatingExperiments.Count > 0)
                isExcluded = participatingExperiments.Intersect(exclusionList).Any();
            if (isExcluded)
                ABLog("Player has been excluded from Experiment " + e.Id);

            // The segment check uses the given variables, or builds fresh ones for the context. If
            // the condition fails, both flags stay false, so a later context can try again.
            if (!isExcluded)
            {
                // segment check
                if (string.IsNullOrEmpty(e.SegmentCondition) || SharedCore.Expression.Predicate(e.SegmentCondition, variables ?? VariablesForScript(context)))
                {
                    // exposure check
                    e.IsExcluded = UnityEngine.Random.Range(0f, 1f) > e.ExposurePercent;
                    // Example: with ExposurePercent 0.3, a roll of 0.72 sets IsExcluded and blocks
                    // the experiment for good, while a roll of 0.18 makes the player participate.
                    e.IsParticipating = !e.IsExcluded;
                    if (e.IsParticipating)
                    {
                        // set dirty flag
                        isDirty = true;
                        // variant select
                        if (e.Variants != null && e.Variants.Count > 0)
                        {
                            // An experiment with no variants can still be marked participating. It
                            // then has no winner and downloads nothing.
                            var wlist = new WeightedProbabilityList<Experiment.Variant>();
                            foreach (var variant in e.Variants)
                            {
                                // monte carlos
                                wlist.Add(variant, (int)(variant.DistributionPercent * 10000f));
                            }
                            // Only the winner is flagged. DownloadExperimentAssets and
                            // FindActiveExperimentForTreatment both look for the flagged variant.
                            var winner = wlist.GetRandomItem();
                            winner.IsParticipating = true;
                            ABLog("Player selected for experiment " + e.Id + ", variant " + winner.Id);
                            // download assets
                            DownloadExperimentAssets(e.Id);
                        }
                    }
                }
            }
        }
        return isDirty;
    }

    /// <summary>
    /// Revokes participation when the segment condition no longer holds under the given variables.
    /// This applies only while the entered event has not yet been sent, because after that the
    /// assignment is kept.
    /// </summary>
    public bool CheckIfExperimentStillValid(Experiment e, Dictionary<string, object> contextVariables)
    {
        // segment check
        if (e.IsParticipating && !e.HasSentEnteredEvent && !string.IsNullOrEmpty(e.SegmentCondition) && !SharedCore.Expression.Predicate(e.SegmentCondition, contextVariables))
        {
            e.IsParticipating = false;
            localExperiments.bDirty = true;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Re-links each variant to its experiment and each treatment to its variant. These links are
    /// NonSerialized, so this runs after every list update.
    /// </summary>
    public void AssignParentReferencesToExperiments()
    {
        foreach (var experiment in localExperiments.Experiments)
        {
            foreach (var variant in experiment.Value.Variants)
            {
                variant.Experiment = experiment.Value;
                foreach (var treatment in variant.Treatments)
                {
                    treatment.Variant = variant;
                }
            }
        }
    }

    /// <summary>
    /// Queues downloads for the binary treatments of the winning variant. Assets that already have
    /// a LocalFilePath are skipped, so calling this again only fetches missing files.
    /// </summary>
    void DownloadExperimentAssets(string id)
    {
        var experiment = id;
        if (!localExperiments.Contains(experiment))
        {
            ABLog("Can't download experiment " + experiment + " assets, not in local experiments list.", true);
            return;
        }

        // The set holds each Binary object once, even if it appears more than once.
        var binaryTreatments = new HashSet<Experiment.Binary>();
        var exp = localExperiments[experiment];
        if (exp.Variants != null && exp.Variants.Count > 0)
        {
            // build a list of all assets
            foreach (var variant in exp.Variants)
            {
                // Only the won variant's assets are fetched. The others never get a LocalFilePath.
                if (!variant.IsParticipating)
                    // ignore any variant that we did not win
                    continue;

                // binary types
                var btreatments = variant.Treatments.Where(treatment => treatment.Type == "binary");
                foreach (var item in btreatments)
                {
                    var binaryTreatment = item.Value as Experiment.Binary;
                    if (binaryTreatment == null || !string.IsNullOrEmpty(binaryTreatment.LocalFilePath))
                        continue;
                    // The path is AssetPath/id/treatment path. A path that resolves outside
                    // AssetPath, for example through "..", is logged and skipped before anything
                    // is written.
                    var localPath = AssetPath + "/" + experiment + "/" + item.Path;
                    if (!IsInsideAssetPath(localPath))
                    {
                        ABLog("Experiment " + experiment + " asset path " + item.Path + " is outside the experiments folder.", true);
                        continue;
                    }
                    // add to list
                    binaryTreatments.Add(binaryTreatment);
                    // set local path
                    binaryTreatment.LocalFilePath = localPath;
                }
            }

            foreach (var btreatment in binaryTreatments)
            {
                // The target path moves into a ReferenceValue and the field is emptied. Value
                // stays empty until the download succeeds. It is set to the target path again
                // before the bytes are written, and a failure leaves it empty.
                var refLocalPath = new ReferenceValue<string>(btreatment.LocalFilePath);
                btreatment.LocalFilePath = string.Empty;
                var refFile = new ReferenceValue<Experiment.Binary>();
                refFile.Value = btreatment;
                // increment downloads marker
                _downloadsInProgress++;
                // if not downloading yet, start the downloads check
                if (_waitForDownloads == null)
                    _waitForDownloads = StartCoroutine(WaitForDownloads());
                // start download for file
                var breakUrl = SROptions.Current.BreakExperimentFileDownload ? "BREAK" : string.Empty;
                // When the debug option is on, "BREAK" is prepended to the request name. Otherwise
                // the name is id/Location.
                BackendService.Instance.ConfigHelper.GetAsync(breakUrl + experiment + "/" + refFile.Value.Location, BackendConfigHelper.EConfigType.EXPERIMENTS, delegate(byte[] result)
                    {
                        // The file work runs on a worker. The continuation decrements the download
                        // counter that WaitForDownloads is watching.
                        this.AsyncAndContinue(delegate
                        {
                            // The experiment may have been removed from the set while the request
                            // was in flight. In that case nothing is written.
                            if (!localExperiments.Contains(experiment))
                            {
                                Log.Error("Download for experiment ID: " + experiment + " stopped because it doesn't exist. Maybe it was removed?");
                                return;
                            }
                            if (result != null)
                            {
                                refFile.Value.LocalFilePath = refLocalPath.Value;
                                localExperiments.bDirty = true;
                                // test to determine if the data is a zip archive. could convert this to also check "if binaryTreatment.contains(x)"
                                if (refFile.Value.Name.Contains(".zip"))
                                {
                                    // A Name containing ".zip" marks an archive. It is unpacked to
                                    // the target path, so that path ends up as a folder, which
                                    // RemoveExperiment deletes recursively.
                                    result.ExtractZipFileSynch(refLocalPath.Value);
                                }
                                else
                                {
                                    // The experiment's folder is new for its first plain file.
                                    Directory.CreateDirectory(Path.GetDirectoryName(refLocalPath.Value));
                                    File.WriteAllBytes(refLocalPath.Value, result);
                                }
                            }
                            else
                            {
                                refFile.Value.LocalFilePath = string.Empty;
                                // The experiment is flagged so that the next ParseExperimentsList
                                // retries, and ReportEnteredExperiments holds its entered event
                                // until then.
                                exp.IsPendingDownloads = true;
                                localExperiments.bDirty = true;
                                Log.ErrorThreadSafe("Experiment asset download failed for ID: " + experiment);
                            }
                        }, delegate { _downloadsInProgress--; });
                    });
            }
        }
    }

    /// <summary>
    /// Polls every half second until no download is in flight. It then clears the handle so the
    /// next download starts a new watcher, runs the final exclusion check and forces a save.
    /// </summary>
    IEnumerator WaitForDownloads()
    {
        while (_downloadsInProgress > 0)
            yield return new WaitForSeconds(0.5f);
        _waitForDownloads = null;
        // do final exclusion list check
        DoFinalExclusionCheck();
        // assume a change was made and save local experiments
        localExperiments.bDirty = true;
        SaveLocalExperiments();
    }

    /// <summary>
    /// Re-checks the newly added experiments once downloads settle. Experiments parsed in one pass
    /// may each have been selected before the others, so their exclusions were not yet visible at
    /// selection time.
    /// </summary>
    public void DoFinalExclusionCheck()
    {
        if (_pendingFinalExclusionCheck.Count < 1)
            return;
        // iterate all experiments and check exclusion list for each one as exclusions arrive at different times and can collide
        foreach (string key in _pendingFinalExclusionCheck)
        {
            if (string.IsNullOrEmpty(key))
                continue;
            if (localExperiments.Contains(key) && localExperiments[key].IsParticipating)
            {
                var localExperiment = localExperiments[key];
                // Example: A excludes B and is checked first while B participates, so A is
                // dropped. When B's turn comes, A no longer participates, so B stays. The result
                // depends on list order.
                if (localExperiment.ExclusionList.Intersect(localExperiments.Experiments.Keys).Any(e => localExperiments[e].IsParticipating))
                {
                    localExperiment.IsParticipating = false;
                    localExperiments.bDirty = true;
                    ABLog("Player has been excluded from experiment " + key);
                }
            }
        }
    }

    /// <summary>
    /// Unlike an exposure failure, this also clears IsParticipating. It saves at once.
    /// </summary>
    public void ExcludeExperiment(string id)
    {
        if (localExperiments.Contains(id))
        {
            localExperiments[id].IsParticipating = false;
            localExperiments[id].IsExcluded = true;
            localExperiments.bDirty = true;
            SaveLocalExperiments();
            ABLog("Experiment " + id + " excluded.");
        }
    }

    /// <summary>
    /// Deletes the experiment's local binary assets, then drops it from the set. It can also remove
    /// the id from the profile list, which is the only way to lift the profile-based exclusion in
    /// PerformSelectionProcess.
    /// </summary>
    public void RemoveExperiment(string id, bool removeFromProfile = false, bool doSave = false)
    {
        // remove from profile list
        if (removeFromProfile && ProfileAssistant.Instance.LocalProfile.ABTestExperimentList.Contains(id))
        {
            ProfileAssistant.Instance.LocalProfile.ABTestExperimentList.Remove(id);
            ProfileAssistant.Instance.SaveProfile();
            ABLog("Experiment " + id + " removed from PlayerProfile.ABTestExperimentList.");
        }
        // if experiments doesn't contain key, abort
        if (!localExperiments.Contains(id))
            return;

        // destroy experiment asset file paths
        var exp = localExperiments[id];
        if (exp.Variants != null && exp.Variants.Count > 0)
        {
            foreach (var variant in exp.Variants)
            {
                foreach (var item in variant.Treatments)
                {
                    if (item.Type != "binary")
                        continue;

                    var treatment = item.Value as Experiment.Binary;
                    // Deletion only happens for a path inside AssetPath. It deletes a plain file,
                    // or recursively a folder for an unpacked zip.
                    if (!string.IsNullOrEmpty(treatment.LocalFilePath) && IsInsideAssetPath(treatment.LocalFilePath))
                    {
                        if (File.Exists(treatment.LocalFilePath))
                            File.Delete(treatment.LocalFilePath);
                        else if (Directory.Exists(treatment.LocalFilePath))
                            Directory.Delete(treatment.LocalFilePath, true);
                    }
                }
            }
        }

        // Remove marks the set dirty. The save only happens when doSave is true, otherwise it is
        // left to the caller.
        localExperiments.Remove(id);
        ABLog("Experiment " + id + " removed.");
        if (doSave)
            SaveLocalExperiments();
    }

    void ClearAllExperiments()
    {
        // With nothing stored, this returns without saving.
        if (localExperiments.Experiments.Count < 1)
            return;

        // The keys are copied first, because RemoveExperiment changes the dictionary.
        foreach (var exp in localExperiments.Experiments.Keys.ToList())
            RemoveExperiment(exp);

        localExperiments.Experiments.Clear();
        localExperiments.bDirty = true;
        SaveLocalExperiments();
    }

    /// <summary>
    /// Writes only when the dirty flag is set. The write runs on a worker under
    /// localExperimentsLock, and the flag is cleared in the continuation. A change made during the
    /// write is cleared with it and waits for the next dirty mark.
    /// </summary>
    void SaveLocalExperiments()
    {
        if (localExperiments.bDirty)
        {
            this.AsyncAndContinue(() =>
            {
                lock (localExperimentsLock)
                    localExperimentsPersistence.saveState(localExperiments);
            }, () => { localExperiments.bDirty = false; });
        }
    }

    /// <summary>
    /// Normalises both paths and adds one trailing separator to the base, so that a sibling like
    /// "experimentsX" does not match. For example, with base "/d/experiments/", the path
    /// "/d/experiments/a/../../x" resolves to "/d/x" and fails.
    /// </summary>
    private static bool IsInsideAssetPath(string path)
    {
        var basePath = Path.GetFullPath(AssetPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Writes only messages flagged as errors, through the thread-safe logger. Non-error messages
    /// produce no output.
    /// </summary>
    void ABLog(string log, bool error=false)
    {
        if (error)
            Log.ErrorThreadSafe(log);
    }

    /// <summary>
    /// Returns what DeepCopy makes of the live dictionary, not the dictionary itself.
    /// </summary>
    public Dictionary<string, Experiment> GetExperimentsCopy()
    {
        return localExperiments.Experiments.DeepCopy<Dictionary<string, Experiment>>();
    }

    /// <summary>
    /// Static. It is set false at Init and true at the end of the first completed list update. It
    /// gates the treatment lookups and the entry methods.
    /// </summary>
    private static bool _isInit;
    public static bool IsInit { get { return _isInit; } }

    protected override void Awake()
    {
        base.Awake();
        // Adds game-specific functions to the condition language. Each one fills args.Result only
        // when its name matches and enough parameters are given. Any other name leaves the result
        // untouched.
        SharedCore.Expression.CustomEvaluateExpression += (name, args) =>
        {
            if (name == "level_has_loaded")
            {
                if (args.Parameters.Length == 1)
                {
                    var level = Convert.ToInt32(args.Parameters[0].Evaluate());
                    args.Result = Level.LevelHasBeenLoaded(level);
                }
            }
            else if (name == "times_played")
            {
                if (args.Parameters.Length >= 1)
                {
                    // use the game played not loss to hopefully reduce weirdness around
                    // going back and / or losing and quitting immediately
                    var level = Convert.ToInt32(args.Parameters[0].Evaluate());
                    // Uses games played, not losses, so quitting or losing right away still counts
                    // as a play. Parameters after the first are ignored.
                    args.Result = ProfileAssistant.Instance.LocalProfile.GetGamesPlayedOnLevel(level);
                }
            }
            else if (name == "times_won")
            {
                if (args.Parameters.Length >= 1)
                {
                    var level = Convert.ToInt32(args.Parameters[0].Evaluate());
                    // Reads the LevelProgression entry for the level and returns its win count.
                    // stars_earned does the same for stars.
                    args.Result = ProfileAssistant.Instance.LocalProfile.LevelProgression[level].WinCount;
                }
            }
            else if (name == "stars_earned")
            {
                if (args.Parameters.Length >= 1)
                {
                    var level = Convert.ToInt32(args.Parameters[0].Evaluate());
                    args.Result = ProfileAssistant.Instance.LocalProfile.LevelProgression[level].Stars;
                }
            }
            else if (name == "first_time_level")
            {
                if (args.Parameters.Length == 1)
                {
                    var level = Convert.ToInt32(args.Parameters[0].Evaluate());
                    // True only when this level is the one last loaded, was not loaded before, and
                    // has no games played. It needs exactly one parameter.
                    args.Result = Level.LastLoadedLevel == level && !Level.LevelHasBeenLoaded(level) && ProfileAssistant.Instance.LocalProfile.GetGamesPlayedOnLevel(level) == 0;
                }
            }
        };

        // Set here so that every asset path and check has its root before Start begins processing.
        AssetPath = Application.persistentDataPath + "/experiments";
    }

    protected void Start()
    {
        StartCoroutine(WaitForBackendLogin());
    }

    /// <summary>
    /// Clears the init flag and starts the load, fetch and parse chain.
    /// </summary>
    void Init()
    {
        _isInit = false;
        StartExperimentsProcessing();
    }

    IEnumerator WaitForBackendLogin()
    {
        // Waits one frame at a time while the backend is offline and not logged in and no config
        // version is known. If either condition no longer holds, processing starts.
        while (BackendService.IsOfflineNotLoggedIn && BackendService.CurrentConfigVersion < 0)
            yield return null;
        Init();
    }

    /// <summary>
    /// Returns the treatment the player currently gets for a path, or null when no active
    /// experiment covers it.
    /// </summary>
    public Experiment.Treatment ActiveTreatmentForPath(string path)
    {
        Experiment experiment;
        Experiment.Variant variant;
        Experiment.Treatment treatment;
        FindActiveExperimentForTreatment(path, out experiment, out variant, out treatment);
        return treatment;
    }

    /// <summary>
    /// Returns empty strings for ids that were not found, so callers never receive null.
    /// </summary>
    public void GetActiveIDsForTreatment(string path, out string experimentID, out string variantID)
    {
        Experiment experiment;
        Experiment.Variant variant;
        Experiment.Treatment treatment;
        FindActiveExperimentForTreatment(path, out experiment, out variant, out treatment);
        experimentID = experiment != null ? experiment.Id : string.Empty;
        variantID = variant != null ? variant.Id : string.Empty;
    }

    /// <summary>
    /// Considers experiments that are participating and inside their time window. It returns the
    /// first treatment whose Path matches case-insensitively, taken from each experiment's first
    /// participating variant, in dictionary order. Calls made before IsInit log an error and return
    /// all nulls.
    /// </summary>
    public void FindActiveExperimentForTreatment(string path, out Experiment experiment, out Experiment.Variant variant, out Experiment.Treatment treatment)
    {
        experiment = null;
        variant = null;
        treatment = null;

        if (!IsInit || localExperiments == null || localExperiments.Experiments == null)
        {
            ABLog("Experiments NOT INITIALIZED YET! FindActiveExperimentForTreatment is being called too early!", true);
            return;
        }
        // iterate all experiments and return the first active treatment with a matching path from the first active variant found
        var foundExperiments = localExperiments.Experiments.Where(e => e.Value.IsTimeUnlocked && e.Value.IsParticipating);
        // The first match ends the search. When two experiments use the same path, dictionary
        // order decides which one wins.
        foreach (var ex in foundExperiments)
        {
            // take the first active variant found
            var found = ex.Value.Variants.Find(v => v.IsParticipating);
            // find the first treatment whose path equals path
            var treat = found.Treatments.Find(t => t.Path.ToLower() == path.ToLower());
            if (treat != null)
            {
                experiment = ex.Value;
                variant = found;
                treatment = treat;
                break;
            }
        }
    }

    /// <summary>
    /// Re-runs selection for every stored experiment with the variables of the given context. It
    /// saves the profile if anyone joined and then reports entered events. It does nothing before
    /// init.
    /// </summary>
    public void EnterValidExperiments(string context)
    {
        if (!IsInit || localExperiments == null || localExperiments.Experiments == null)
            return;

        bool dirty = false;
        // The variables are built once and shared by every selection and by the report that
        // follows.
        Dictionary<string, object> contextVariables = VariablesForScript(context);

        // we copy this list to make it safe for HTTP writes potentially on another thread, maybe unnecesary
        var copyOfexperiments = localExperiments.Experiments.ToList();
        foreach (var exp in copyOfexperiments)
        {
            // The |= keeps each call running and remembers whether any of them took the player in.
            dirty |= PerformSelectionProcess(exp.Value, context, contextVariables);
        }

        // if any experiment ended up in the selection our player's profile data, save it
        if (dirty)
            ProfileAssistant.Instance.SaveProfile();

        // Calls the report without enterValid, so it does not come back here.
        ReportEnteredExperiments(context);
    }

    /// <summary>
    /// With enterValid the experiments are first selected in this context (EnterValidExperiments
    /// reports them).
    /// </summary>
    public void ReportEnteredExperiments(string context, bool enterValid = false)
    {
        // With enterValid true the work goes through EnterValidExperiments. That method ends by
        // calling this one with enterValid false.
        if (enterValid)
        {
            EnterValidExperiments(context);
            return;
        }
        if (!IsInit || localExperiments == null || localExperiments.Experiments == null)
            return;
        var contextVariables = VariablesForScript(context);
        // Experiments still waiting for assets, or already reported, are skipped. Each experiment
        // is reported at most once.
        var exeriments = localExperiments.Experiments.Where(e => e.Value.IsParticipating && !e.Value.IsPendingDownloads && !e.Value.HasSentEnteredEvent).ToList();

        foreach (var exp in exeriments)
        {
            // An experiment whose segment no longer holds loses participation here instead of
            // being reported.
            if (CheckIfExperimentStillValid(exp.Value, contextVariables))
                SendExperimentEnteredEvent(contextVariables, exp.Value);
        }

        // Saves only if something marked the set dirty, for example a revoked participation or a
        // sent event.
        SaveLocalExperiments();
    }

    /// <summary>
    /// Sends the entered event only when AnalyticsEnteredCondition is set and true for these
    /// variables. An experiment with no such condition never gets the event and stays unreported.
    /// </summary>
    private void SendExperimentEnteredEvent(Dictionary<string, object> variables, Experiment e)
    {
        if (e == null || variables == null || variables.Count < 1)
        {
            ABLog("Could not send ExperimentEntered event, value(s) are null!", true);
            return;
        }
        // perform analytics condition check
        if (!string.IsNullOrEmpty(e.AnalyticsEnteredCondition) && SharedCore.Expression.Predicate(e.AnalyticsEnteredCondition, variables))
        {
            // set analytics entered flag and experimentID in player profile to avoid GA tracking dupes
            ProfileAssistant.Instance.LocalProfile.ABTestExperimentList.Add(e.Id);
            // The id goes into the profile before the event is sent. This list also feeds the
            // exclusion check in PerformSelectionProcess, which stops the player from entering the
            // same experiment again.
            ProfileAssistant.Instance.SaveProfile();

            e.HasSentEnteredEvent = true;
            localExperiments.bDirty = true;

            // Uses the variant flagged as the winner during selection.
            var selectedVariant = e.Variants.Find(v => v.IsParticipating).Id;
            // Registers the experiment and variant ids with the analytics monitor for
            // ExperimentEnteredEvent.
            AnalyticsAssistant.Instance.RegisterEventMonitor<ExperimentEnteredEvent>(e.Id, selectedVariant);
            ABLog("Experiment Entered event sent for experiment " + e.Id + ", variant " + selectedVariant);
        }
    }
}
