using System;
using System.Collections.Specialized;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Sonar
{
    /// <summary>
    /// Запрос на получение информации об отправленном пуш-уведомлении.
    /// </summary>
    [Serializable]
    public class RetrieveNotificationRequest : BaseRequest
    {
        /// <summary>
        /// Id уведомления.
        /// </summary>
        public readonly string NotifcationId;

        /// <summary>
        /// Пустой конструктор.
        /// </summary>
        public RetrieveNotificationRequest()
        {
        }

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="notifcationId">Id уведомления</param>
        public RetrieveNotificationRequest(string notifcationId)
        {
            // The readonly id can only be set in a constructor. After the parameterless one it
            // stays null, and Path becomes "notifications/".
            NotifcationId = notifcationId;
        }

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="notifcationId">Id уведомления</param>
        /// <param name="requestId">Id запроса в базе</param>
        public RetrieveNotificationRequest(string notifcationId, string requestId) : base(requestId)
        {
            NotifcationId = notifcationId;
        }

        /// <summary>
        /// Метод API.
        /// </summary>
        public override Method Method
        {
            get { return Method.GET; }
        }

        /// <summary>
        /// Путь до метода API.
        /// </summary>
        public override string Path
        {
            // For example, id "n1" gives "notifications/n1". CancelNotificationRequest builds the
            // same path, and only GET versus DELETE tells the two apart.
            get { return "notifications/" + NotifcationId; }
        }

        /// <summary>
        /// Параметры запроса, не используем.
        /// </summary>
        public override NameValueCollection Parameters
        {
            // This returns null, the same as the base default, so the request has no query
            // parameters.
            get { return null; }
        }
    }
}
