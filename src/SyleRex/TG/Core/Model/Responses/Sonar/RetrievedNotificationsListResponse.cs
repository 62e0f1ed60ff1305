/*
 * Maps a list of notification records together with the total_count, limit and offset integers
 * from the same JSON object.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG.Core.Entity;
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model.Responses.Sonar
{
    [Serializable]
    public class RetrievedNotificationsListResponse : ModelBase
    {
        public RetrievedNotificationsListResponse() : base()
        {

        }

        [JsonProperty(PropertyName = "notifications")]
        public List<RetrievedNotificationResponse> Notifications { get; set; }

        /// <summary>
        /// Missing integer keys leave their fields at 0, which cannot be told apart from a real
        /// zero.
        /// </summary>
        [JsonProperty(PropertyName = "total_count")]
        public int TotalCount { get; set; }

        [JsonProperty(PropertyName = "limit")]
        public int Limit { get; set; }

        [JsonProperty(PropertyName = "offset")]
        public int Offset { get; set; }
    }
}
