/*
 * Serializable model pairing a JSON element with the ExchangeKey that addresses it, its author,
 * and an optional ISO 8601 timestamp.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Model.Responses.Vault
{
    [Serializable]
    public class ExchangeData: ModelBase
    {
        public ExchangeData() {}

        public JObject element { get; set; }

        public ExchangeKey key { get; set; }

        public string author { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime? timestamp { get; set; }
    }
}
