/*
 * Maps a JSON object with an id string and a nested data object, which is read into IdentityData.
 */
using System;
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model.Responses.Fingerprint
{
    [Serializable]
    public class Identity : ModelBase
    {
        public Identity() : base()
        {

        }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "data")]
        public IdentityData Data { get; set; }
    }
}
