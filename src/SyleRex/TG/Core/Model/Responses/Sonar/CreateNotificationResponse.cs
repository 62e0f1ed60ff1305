using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model.Responses.Sonar
{
    /// <summary>
    /// Ответ на запрос создания пуширования.
    /// </summary>
    [Serializable]
    public class CreateNotificationResponse : ModelBase
    {
        /// <summary>
        /// Id пуширования.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Провайдер пуширования.
        /// </summary>
        [JsonProperty(PropertyName = "provider")]
        public string Provider;

        /// <summary>
        /// Количество получателей пуширования.
        /// </summary>
        [JsonProperty(PropertyName = "recipients")]
        public int Recipients { get; set; }

        /// <summary>
        /// Ошибки пуширования.
        /// </summary>
        [JsonProperty(PropertyName = "errors")]
        public List<string> Errors { get; set; }
    }
}
