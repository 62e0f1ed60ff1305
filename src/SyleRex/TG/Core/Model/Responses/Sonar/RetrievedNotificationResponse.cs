/*
 * Maps one notification record; app_id and send_after need explicit names, while the other
 * properties rely on Json.NET matching keys to property names without regard to case.
 */
using System;
using System.Collections.Generic;
using SyleRex.TG.Core.Entity;
using SyleRex.TG.Core.Model.Requests.Sonar;
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model.Responses.Sonar
{
    [Serializable]
    public class RetrievedNotificationResponse : ModelBase
    {
        public RetrievedNotificationResponse() : base()
        {

        }

        public string Id { get; set; }

        [JsonProperty(PropertyName = "app_id")]
        public string AppId { get; set; }

        public Dictionary<string, string> Contents { get; set; }

        public Dictionary<string, string> Headings { get; set; }

        [JsonProperty(PropertyName = "send_after")]
        public string SendAfter { get; set; }

        public string Url { get; set; }

        public Dictionary<string, string> Data { get; set; }

        /// <summary>
        /// Reuses the recipient type nested in CreateNotificationRequest, so request and response
        /// share one shape.
        /// </summary>
        public CreateNotificationRequest.NotificationRecipients Recipients { get; set; }
    }
}
