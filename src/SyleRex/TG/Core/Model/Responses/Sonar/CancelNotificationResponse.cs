/*
 * Maps a JSON result with a success flag; if the key is absent, the flag stays false.
 */
using System;
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model.Responses.Sonar
{
    [Serializable]
    public class CancelNotificationResponse : ModelBase
    {
        public CancelNotificationResponse() : base()
        {

        }

        [JsonProperty(PropertyName = "success")]
        public bool Success { get; set; }
    }
}
