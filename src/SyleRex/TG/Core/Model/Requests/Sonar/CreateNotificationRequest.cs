using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Sonar
{
    /// <summary>
    /// Запрос на создание пуш-уведомления.
    /// </summary>
    [Serializable]
    public class CreateNotificationRequest : BaseRequest
    {
        /// <summary>
        /// Текст пуширования.
        /// </summary>
        [JsonProperty(PropertyName = "contents")]
        public readonly Dictionary<string, string> Contents;

        /// <summary>
        /// Список получателей.
        /// </summary>
        [JsonProperty(PropertyName = "recipients")]
        public NotificationRecipients Recipients;

        /// <summary>
        /// Заголовок пуширования.
        /// </summary>
        [JsonProperty(PropertyName = "headings")]
        public readonly Dictionary<string, string> Headings;

        /// <summary>
        /// Связанные данные.
        /// </summary>
        [JsonProperty(PropertyName = "data")]
        public readonly Dictionary<string, string> Data;

        /// <summary>
        /// Ccылка, открываемая по нажатию на пуширование.
        /// </summary>
        [JsonProperty(PropertyName = "url")]
        public readonly string Url;

        /// <summary>
        /// Время отправки пуширования.
        /// </summary>
        [JsonProperty(PropertyName = "send_after")]
        public readonly string SendAfter;

        /// <summary>
        /// Свойство, по которому можно отменить отправку пуширования.
        /// </summary>
        [JsonProperty(PropertyName = "collapse_id")]
        public string CollapseId;

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="title">Заголовок пуширования</param>
        /// <param name="message">Текст пуширования</param>
        /// <param name="time">Время отправки</param>
        /// <param name="url">Ccылка, открываемая по нажатию на пуширование</param>
        /// <param name="data">Связанные данные</param>
        public CreateNotificationRequest(
            Dictionary<string, string> title,
            Dictionary<string, string> message,
            DateTime time,
            string url,
            Dictionary<string, string> data)
        {
            // Headings, Contents and Data keep the caller's dictionaries by reference. Url and
            // SendAfter are readonly and can only be set here.
            Headings = title;
            Contents = message;
            Url = url;
            Data = data;
            // The time is converted to UTC before formatting, and an Unspecified Kind is treated
            // as local. For example, 09:30:00 local at UTC+3 becomes "yyyy-MM-ddT06:30:00.0Z[UTC]"
            // with the date filled in. HH is the 24-hour clock.
            SendAfter = String.Format("{0:yyyy-MM-ddTHH:mm:ss.0Z[UTC]}", time.ToUniversalTime());
        }

        /// <summary>
        /// Добавить получателя по Id.
        /// </summary>
        /// <param name="fingerprintId">Id получателя</param>
        /// <returns>Данные запроса</returns>
        public CreateNotificationRequest To(string fingerprintId)
        {
            // This replaces any earlier recipients rather than appending to them, so in chained To
            // calls only the last one counts.
            Recipients = new NotificationRecipients
            {
                FingerprintIds = new List<string> {fingerprintId}
            };
            return this;
        }

        /// <summary>
        /// Добавить список получателей по Id.
        /// </summary>
        /// <param name="fingerprintIds">Список Id получателей</param>
        /// <returns>Данные запроса</returns>
        public CreateNotificationRequest To(List<string> fingerprintIds)
        {
            // The list is copied, so the caller's later edits do not reach the request. A null
            // list throws ArgumentNullException here.
            Recipients = new NotificationRecipients
            {
                FingerprintIds = new List<string>(fingerprintIds)
            };
            return this;
        }

        /// <summary>
        /// Метод API.
        /// </summary>
        public override Method Method
        {
            get { return Method.POST; }
        }

        /// <summary>
        /// Путь до метода API.
        /// </summary>
        public override string Path
        {
            get { return "notifications"; }
        }

        /// <summary>
        /// Данные запроса.
        /// </summary>
        public override object Body
        {
            // The request is its own body. Its JsonProperty names, such as contents, headings,
            // send_after and collapse_id, form the body fields. CollapseId is never set by the
            // constructor.
            get { return this; }
        }

        /// <summary>
        /// Класс получателей пуширования.
        /// </summary>
        public class NotificationRecipients
        {
            /// <summary>
            /// Список получателей по Id.
            /// </summary>
            [JsonProperty(PropertyName = "fingerprint_ids")]
            public List<string> FingerprintIds;
        }
    }
}
