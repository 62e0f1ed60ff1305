/*
 * Plain data structs describing an experiment: its settings, environment flags, tracking events
 * and variants, with each variant carrying treatments that pair a path with a typed value. All are
 * value types with public fields, so a struct read out of a List is a copy, and changing that copy
 * leaves the list element untouched. List fields stay null in a default-constructed struct until
 * something assigns them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using SyleRex.TG.Config.Models;
using System;
using System.Collections.Generic;

namespace SyleRex.TG.Config.Models.Experiments
{
	public struct ExperimentSettings
	{
		public DateTime             EndDate;
		public List<int>            Exclusion;
		public float                Exposure;
		public List<ExperimentKeyValue> MetaData;
		public string               MinVersion;
        public DateTime             StartDate;
	};

	public struct ExperimentData
	{        
        public List<ExperimentTrackingData> Tracking;
        public List<ExperimentVariant>       Variants;
	};      

	public struct ExperimentEnv
	{       
        public bool Dev;
        public bool Prod;
        public bool Stage;
	};

	[Serializable]
    public struct ExperimentTrackingData
    {
        /// <summary>
        /// Maps EventId to the JSON name Event_id, while the other fields keep their own names.
        /// </summary>
        [JsonProperty("Event_id")]
	    public string EventId;
        public List<ExperimentKeyValue> Data;
    }    

    public struct ExperimentKeyValue
	{
        public string Key;
        public string Value;
	};

    public struct ExperimentVariant
	{
        public bool                  Active;
        public float                 Distribution;
        public int                   Id;
        public string                Name;
        public List<ExperimentStructure> Treatments;
    };

    

    public struct ExperimentStructure
	{
        public string         Path;
        public TGConfigDataType Type;
        /// <summary>
        /// Value is an untyped object, and Type records which TGConfigDataType it is meant to hold.
        /// </summary>
        public object         Value;
    };
}
