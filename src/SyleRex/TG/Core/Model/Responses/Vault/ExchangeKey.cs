/*
 * Serializable key made of user, group, optional app ID and ID; the group property is named
 * "context" in JSON.
 */
using System;
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model.Responses.Vault
{
    [Serializable]
    public class ExchangeKey: ModelBase
    {
        public ExchangeKey() {}

        public ExchangeKey(string user, string group, string appId, string id)
        {
            this.user = user;
            this.group = group;
            this.appId = appId;
            this.id = id;
        }

        /// <summary>
        /// Leaves appId null, the same as the parameterless constructor, for keys not tied to an
        /// app.
        /// </summary>
        public ExchangeKey(string user, string group, string id)
        {
            this.user = user;
            this.group = group;
            this.id = id;
            this.appId = null;
        }

        public string user { get; set; }

        [JsonProperty("context")]
        public string group { get; set; }

        public string appId { get; set; }

        public string id { get; set; }
    }
}
