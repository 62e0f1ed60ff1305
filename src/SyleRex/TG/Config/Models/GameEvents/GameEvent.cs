/*
 * Models a timed in-game event as a config item. Participation is decided in a simpler way than
 * for experiments, with no variants and no exclusions. CheckAvailable checks the end date, start
 * date and minimum version, then UpdateParticipation runs the optional custom check and a single
 * exposure roll. InitializeValues turns the Body JSON into configuration values in a new data
 * manager and registers Files into it; AddFile, RemoveFile and GetFile forward to whatever manager
 * is current. Saved participation data carries only the state, and the small classes at the end
 * hold the event's packages, metadata, environment flags, tracking data and notifications.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using SyleRex.TG.Config.Models;
using SyleRex.TG.Core;
using SyleRex.TG.Config;
using SyleRex.TG.json;

namespace SyleRex.TG.Config.Models.GameEvents
{
    [System.Serializable]
    public class GameEvent : BaseConfigDataAgregator, IConfigItem
    {
        public int AppId;
        public JObject Body;
        public bool Closed;
        public int CreatorId;
        public string Description;

        [JsonConverter(typeof(JsonScientificIntConverter))]
        public int Duration;

        public DateTimeOffset EndDate;

        public GameEventEnv Envs;
        public bool Exclusive;
        public float Exposure;

        public int Id { get; set; }
        public DateTime? Updated { get; set; }

        public List<GameEventKeyValue> Meta;

        public string MinVersion;
        public string Name;
        public List<GameEventNotification> Notification;
        public List<GameEventPackage> Packages;
        public DateTimeOffset StartDate;
        public string Title;
        public List<GameEventTrackingData> Tracking;
        public string Type;

        /// <summary>
        /// The manager given here is later replaced when InitializeValues assigns a new
        /// ConfigurationDataManager built from Body.
        /// </summary>
        public GameEvent() : base(new ConfigConfigurationDataManager(null))
        {
            Participation = ParticipationEnum.NOT_DEFINED;
        }

        /// <summary>
        /// There is no exemption for participants and no deletion flag: once DateTimeOffset.Now
        /// passes EndDate, even a participating event becomes PAST_DUE.
        /// </summary>
        public bool CheckPastDue()
        {
            if (DateTimeOffset.Now > EndDate)
            {
                Participation = ParticipationEnum.PAST_DUE;
                ProtocolPolicy.Log("GameEvent:: Event " + Name + " is past due!");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false and changes nothing, unlike Experiment, which flags itself as deleted and
        /// returns true.
        /// </summary>
        public bool OnRemovedFromServer()
        {
            return false;
        }

        private bool CheckAvailable()
        {
            CheckPastDue();

            if (Participation == ParticipationEnum.PAST_DUE)
            {
                ProtocolPolicy.LogError("GameEvent:: Trying to update past due Event " + Name + "!");
                return false;
            }

            if (Participation == ParticipationEnum.NOT_AVAILABLE || Participation == ParticipationEnum.NOT_DEFINED)
            {
                //Check for weak implementation  date
                if (DateTime.Now < StartDate)
                {
                    Participation = ParticipationEnum.NOT_AVAILABLE;
                    ProtocolPolicy.Log("GameEvent:: Event " + Name + " not available yet... The start date has not yet come.");
                    return false;
                }
                //End
                //Version check
                Version gameVersion = new Version(TGApi.ApplicationVersion);
                // If MinVersion fails to parse, this default stays in place and the event gets no
                // version limit, only a warning.
                Version eventVersion = new Version("0.0.0");

                try
                {
                    eventVersion = new Version(MinVersion);
                }
                catch (Exception e)
                {
                    ProtocolPolicy.LogWarning("GameEvent:: Event " + Name + " has invalid version " + MinVersion + ". " + e.Message);
                }

                if (eventVersion > gameVersion)
                {
                    Participation = ParticipationEnum.NOT_AVAILABLE;
                    ProtocolPolicy.Log("GameEvent:: Event " + Name + " not available yet... Current game version is less then needed.");
                    return false;
                }
                //End
            }

            return true;
        }

        /// <summary>
        /// The rolls run only for events left NOT_AVAILABLE or NOT_DEFINED after CheckAvailable. An
        /// exception from the custom check is logged, and the exposure roll still runs.
        /// </summary>
        public void UpdateParticipation(List<IConfigItem> other)
        {
            if (!this.CheckAvailable())
                return;

            if (Participation == ParticipationEnum.PARTICIPATE || Participation == ParticipationEnum.NOT_PARTICIPATE)
            {
                return;
            }

            if (TGConfig.GameEventAvailabilityCustomChecking != null)
                try
                {
                    if (TGConfig.GameEventAvailabilityCustomChecking(this))
                    {
                        ProtocolPolicy.Log("GameEvent:: Participate in event " + Name + " is possible (TGConfig.GameEventParticipationAdditionalChecking result).");
                    }
                    else
                    {
                        Participation = ParticipationEnum.NOT_AVAILABLE;
                        ProtocolPolicy.Log("GameEvent:: Participate in event " + Name + " is not possible (TGConfig.GameEventParticipationAdditionalChecking result).");
                        return;
                    }
                }
                catch (Exception e)
                {
                    ProtocolPolicy.LogError("GameEvent:: GameEventAvailabilityCustomChecking has an error! " + e);
                }

            if (TGApi.RandomPercent() < Exposure)
            {
                Participation = ParticipationEnum.PARTICIPATE;
                ProtocolPolicy.Log("GameEvent:: Participate in event " + Name + ".");
            }
            else
            {
                Participation = ParticipationEnum.NOT_PARTICIPATE;
                ProtocolPolicy.Log("GameEvent:: Not participate in event " + Name + ".");
            }
        }

        [JsonIgnore]
        public ParticipationEnum Participation { get; private set; }
        [JsonIgnore]
        public Dictionary<string, string> Files { get; set; }

        /// <summary>
        /// Copies whatever state was saved, including NOT_AVAILABLE or PAST_DUE, without checking
        /// it.
        /// </summary>
        public void LoadParticipation(ParticipateData data)
        {
            Participation = data.Participation;
        }

        public ParticipateData GetParticipationData()
        {
            // The data string is null because an event has no variant to store.
            return new ParticipateData(Participation, null);
        }

        /// <summary>
        /// Files are added only after the manager is replaced, so they land in the new one. Files
        /// added through AddFile before this call went into the earlier manager, which this call
        /// discards. A null Files map adds no files.
        /// </summary>
        public void InitializeValues()
        {
            List<Mediator.Config.ConfigurationValueData> valuesData =
                SyleRex.TG.Config.ConfigurationDataManager.GetDataListFromJToken(Body, -1);
            ConfigurationDataManager = new ConfigurationDataManager(new ValueDataManager(valuesData), new FileDataManager());
            if (Files == null)
                return;
            foreach (KeyValuePair<string, string> pair in Files)
                AddFile(pair.Key, pair.Value);
        }

        public void AddFile(string location, string path)
        {
            ConfigurationDataManager.AddFile(location, path);
        }

        public void RemoveFile(string location)
        {
            ConfigurationDataManager.RemoveFile(location);
        }

        public string GetFile(string p0)
        {
            return ConfigurationDataManager.GetFilePath(p0);
        }
    }

    public class GameEventPackage
    {
        public TGBinaryInfo Binary;

        public string PackageName;
    }

    public class GameEventKeyValue
    {
        public string Key;
        public string Value;
    }

    public class GameEventEnv
    {
        public bool Dev;
        public bool Prod;
        public bool Stage;
    }

    public class GameEventTrackingData
    {
        public List<GameEventKeyValue> Data;
        public string Id;
    }

    public class GameEventNotification
    {
        public string Label;
        public bool Value;
    }
}
