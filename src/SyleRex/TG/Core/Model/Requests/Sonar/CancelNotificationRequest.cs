using System;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Sonar
{
    /// <summary>
    /// Запрос на отмену не дошедшего до сервера уведомления.
    /// </summary>
    [Serializable]
    public class CancelNotificationRequest : BaseRequest
    {
        /// <summary>
        /// Id уведомления.
        /// </summary>
        public readonly string NotificationId;

        /// <summary>
        /// Пустой конструктор.
        /// </summary>
        public CancelNotificationRequest()
        {
        }

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="notificationId">Id уведомления</param>
        public CancelNotificationRequest(string notificationId)
        {
            // The readonly id is set only here. The parameterless constructor leaves it null, and
            // Path then ends in "notifications/".
            NotificationId = notificationId;
        }

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="notificationId">Id уведомления</param>
        /// <param name="requestId">Id запроса в базе</param>
        public CancelNotificationRequest(string notificationId, string requestId) : base(requestId)
        {
            NotificationId = notificationId;
        }

        /// <summary>
        /// Метод API.
        /// </summary>
        public override Method Method
        {
            get { return Method.DELETE; }
        }

        /// <summary>
        /// Путь до метода API.
        /// </summary>
        public override string Path
        {
            // This is the same path as RetrieveNotificationRequest. With no Body or Parameters
            // override, both fall back to the base nulls.
            get { return "notifications/" + NotificationId; }
        }
    }
}
