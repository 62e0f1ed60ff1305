using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using SyleRex.TG.Core.Model.Responses.Vault;
using SyleRex.TG.Core.Net.Http;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    /// <summary>
    /// Запрос на удаление пользовательских данных в эксченж.
    /// </summary>
    [Serializable]
    public class DeleteExchangeRequest : BaseRequest
    {
        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public DeleteExchangeRequest()
        {
            // Only this constructor guarantees a non-null list. The others keep the caller's list
            // by reference, and that list may be null.
            Keys = new List<ExchangeKey>();
        }

        /// <summary>
        /// Конструктор с информацией для удаления из эксченж.
        /// </summary>
        /// <param name="keys">Информация для удаления из эксченж</param>
        public DeleteExchangeRequest(List<ExchangeKey> keys)
        {
            // The list is not copied, so changes made by the caller before sending show up in the
            // body.
            Keys = keys;
        }

        /// <summary>
        /// Конструктор с информацией для удаления из эксченж.
        /// </summary>
        /// <param name="keys">Информация для удаления из эксченж</param>
        /// <param name="requestId">Id запроса в базе</param>
        public DeleteExchangeRequest(List<ExchangeKey> keys, string requestId) : base(requestId)
        {
            Keys = keys;
        }

        /// <summary>
        /// Информация для удаления из эксченж.
        /// </summary>
        public List<ExchangeKey> Keys { get; set; }

        /// <summary>
        /// Метод запроса, используем POST.
        /// </summary>
        public override Method Method
        {
            get { return Method.POST; }
        }

        /// <summary>
        /// Путь для запроса.
        /// </summary>
        public override string Path
        {
            // The path is fixed, and the keys to remove travel only in the body.
            get { return "exchange/remove"; }
        }

        /// <summary>
        /// Тело запроса.
        /// </summary>
        public override object Body
        {
            // The list itself is the body. An empty list still produces a request.
            get { return Keys; }
        }
    }

    /// <summary>
    /// Put запрос в сервис Vault для записи значений по ключу ля переданного ID, в секции exchange.
    /// </summary>
    [Serializable]
    public class PutExchangeRequest : BaseRequest
    {
        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public PutExchangeRequest(){}

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="identifier">Ключ</param>
        /// <param name="targetUser">Получатель</param>
        /// <param name="group">Группа</param>
        /// <param name="appId">ID приложения</param>
        /// <param name="data">Данные</param>
        public PutExchangeRequest(string identifier, string targetUser, string group, string appId, JObject data)
        {
            // All five values are stored as given, and none is checked. The order here differs
            // from the order in Path.
            Identifier = identifier;
            TargetUser = targetUser;
            Group = group;
            AppId = appId;
            Data = data;
        }

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="identifier">Ключ</param>
        /// <param name="targetUser">Получатель</param>
        /// <param name="group">Группа</param>
        /// <param name="appId">ID приложения</param>
        /// <param name="data">Данные</param>
        /// <param name="requestId">Id запроса в базе</param>
        public PutExchangeRequest(string identifier, string targetUser, string group, string appId, JObject data, string requestId) : base(requestId)
        {
            Identifier = identifier;
            TargetUser = targetUser;
            Group = group;
            AppId = appId;
            Data = data;
        }


        /// <summary>
        /// Ключ.
        /// </summary>
        public string Identifier { get; set; }

        /// <summary>
        /// Получатель.
        /// </summary>
        public string TargetUser { get; set; }

        /// <summary>
        /// Группа.
        /// </summary>
        public string Group { get; set; }

        /// <summary>
        /// ID приложения.
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Данные.
        /// </summary>
        public JObject Data { get; set; }

        /// <summary>
        /// Метод запроса, используем POST.
        /// </summary>
        public override Method Method
        {
            get { return Method.POST; }
        }

        /// <summary>
        /// Путь для запроса.
        /// </summary>
        public override string Path
        {
            // The segments go TargetUser, then Group, then Identifier. For example, "u1", "g1" and
            // "k1" give "exchange/u1/g1/k1". A null part leaves an empty segment.
            get { return "exchange/" + TargetUser + "/" + Group + "/" + Identifier; }
        }

        /// <summary>
        /// Параметры запроса.
        /// </summary>
        public override NameValueCollection Parameters
        {
            get
            {
                var args = new NameValueCollection();
                // AppId goes in the query string as "app", not in the body. A null AppId is still
                // added under that key.
                args.Add("app", AppId);
                return args;
            }
        }

        /// <summary>
        /// Тело запроса.
        /// </summary>
        public override object Body
        {
            // Only the JObject is the body. Identifier, TargetUser, Group and AppId stay out of
            // it.
            get { return Data; }
        }
    }
}
