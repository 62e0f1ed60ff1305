using System.Collections.Specialized;
using Newtonsoft.Json;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests
{
    /// <summary>
    /// Базовый класс запроса в сеть.
    /// </summary>
    public abstract class BaseRequest : SerializableRequest
    {
        /// <summary>
        /// Метод API.
        /// </summary>
        [JsonIgnore]
        public abstract Method Method { get; }

        /// <summary>
        /// Путь до метода API.
        /// </summary>
        [JsonIgnore]
        public abstract string Path { get; }

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="requestId">Id запроса в базе</param>
        public BaseRequest(string requestId) : base(requestId)
        {
        }

        /// <summary>
        /// Пустой конструктор.
        /// </summary>
        public BaseRequest()
        {
        }

        /// <summary>
        /// Тело запроса.
        /// </summary>
        [JsonIgnore]
        public virtual object Body
        {
            // By default there is no body. Subclasses that send data override this.
            get { return null; }
        }

        /// <summary>
        /// Параметры запроса.
        /// </summary>
        [JsonIgnore]
        public virtual NameValueCollection Parameters
        {
            // By default this is null, meaning no query parameters. Some subclasses return an
            // empty collection instead, so readers of Parameters must accept both null and empty.
            get { return null; }
        }
    }
}
