using System;
using System.Collections.Specialized;
using Newtonsoft.Json;
using SyleRex.TG.Core.Model.Responses.Vault;
using SyleRex.TG.Core.Net.Http;
using SyleRex.TG.Tools;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    /// <summary>
    /// Запрос на получение пользовательских данных.
    /// </summary>
    [Serializable]
    public class GetMetaRequest : BaseRequest
    {
        /// <summary>
        /// Пустой конструктор.
        /// </summary>
        public GetMetaRequest(){}

        /// <summary>
        /// Конструктор с фильтром данных.
        /// </summary>
        /// <param name="filter">Объект с фильтром</param>
        public GetMetaRequest(MetaFilter filter)
        {
            Filter = filter;
        }

        /// <summary>
        /// Конструктор с фильтром данных.
        /// </summary>
        /// <param name="filter">Объект с фильтром</param>
        /// <param name="requestId">Id запроса в базе</param>
        public GetMetaRequest(MetaFilter filter, string requestId) : base(requestId)
        {
            Filter = filter;
        }

        /// <summary>
        /// Фильтр для получения данных.
        /// </summary>
        [JsonProperty("filter")]
        public MetaFilter Filter { get; set; }

        /// <summary>
        /// Метод для запроса GET.
        /// </summary>
        public override Method Method
        {
            get { return Method.GET; }
        }

        /// <summary>
        /// Путь для запроса.
        /// </summary>
        public override string Path
        {
            get { return "data/meta"; }
        }

        /// <summary>
        /// Параметры запроса.
        /// </summary>
        public override NameValueCollection Parameters
        {
            get
            {
                var args = new NameValueCollection();
                // Filter is dereferenced without a check, so it must be non-null before Parameters
                // is read. The parameterless constructor leaves it null.
                if (Filter.type != null)
                    args.Add("type", Filter.type);
                // from and to are optional. Each is added only when it has a value, passed through
                // TimeUtils.TsToString with the given pattern.
                if (Filter.from.HasValue)
                    args.Add("from", TimeUtils.TsToString(Filter.from.Value, "yyyy-MM-ddTHH:mm:ssZ"));
                if (Filter.to.HasValue)
                    args.Add("to", TimeUtils.TsToString(Filter.to.Value, "yyyy-MM-ddTHH:mm:ssZ"));
                // If none of type, from or to is set, the result is an empty collection, not null.
                return args;
            }
        }
    }
}
