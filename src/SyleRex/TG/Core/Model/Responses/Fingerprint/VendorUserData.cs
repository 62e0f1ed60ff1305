/*
 * Keeps the roMeta and rwMeta objects of one context entry as raw JSON, so their contents are not
 * bound to fixed types.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Model.Responses.Fingerprint
{
    [Serializable]
    public class VendorUserData : ModelBase
    {
        public VendorUserData() : base()
        {

        }

        [JsonProperty(PropertyName = "roMeta")]
        public JObject RoMeta { get; set; }

        [JsonProperty(PropertyName = "rwMeta")]
        public JObject RwMeta { get; set; }
    }
}
