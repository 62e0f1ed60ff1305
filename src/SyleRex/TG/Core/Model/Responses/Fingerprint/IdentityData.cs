/*
 * Maps the nested identity data: secondary ids and contexts as string-keyed maps of typed entries,
 * plus free-form meta kept as raw JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Model.Responses.Fingerprint
{
    [Serializable]
    public class IdentityData : ModelBase
    {
        public IdentityData() : base()
        {

        }

        [JsonProperty(PropertyName = "secondaryIds")]
        public Dictionary<string, SecondaryIdData> SecondaryIds { get; set; }

        /// <summary>
        /// The JSON key is contexts, not the property name.
        /// </summary>
        [JsonProperty(PropertyName = "contexts")]
        public Dictionary<string, VendorUserData> VendorUserData { get; set; }

        [JsonProperty(PropertyName = "meta")]
        public JObject Meta { get; set; }
    }
}
