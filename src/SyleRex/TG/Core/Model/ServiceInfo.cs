/*
 * Models for a service status report: version details, a list of named health checks with their
 * status text, and an ISO 8601 report time.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SyleRex.TG.Core.Model
{
    [Serializable]
    public class
        ServiceVersion : ModelBase
    {
        public ServiceVersion()
        {
        }

        public string Version { get; set; }

        public string Revision { get; set; }

        /// <summary>
        /// Held as plain text with no converter, unlike ServiceInfo.TimeStamp, so no date parsing
        /// happens here.
        /// </summary>
        public string TimeStamp { get; set; }

        public string Author { get; set; }
    }

    [Serializable]
    public class
        HealthCheck : ModelBase
    {
        public HealthCheck()
        {
        }

        public string Name { get; set; }

        public string Status { get; set; }
    }

    [Serializable]
    public class
        ServiceInfo : ModelBase
    {
        public ServiceInfo()
        {
        }

        /// <summary>
        /// Left null unless it is set or present in the JSON.
        /// </summary>
        public List<HealthCheck>
            Health { get; set; }

        public ServiceVersion Version { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime TimeStamp { get; set; }
    }
}
