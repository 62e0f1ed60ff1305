/*
 * Holds the free-form meta object of one secondary id entry as raw JSON, without a fixed schema.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Model.Responses.Fingerprint
{
    [Serializable]
    public class SecondaryIdData : ModelBase
    {
        public SecondaryIdData() : base()
        {

        }

        [JsonProperty(PropertyName = "meta")]
        public JObject Meta { get; set; }
    }
}
