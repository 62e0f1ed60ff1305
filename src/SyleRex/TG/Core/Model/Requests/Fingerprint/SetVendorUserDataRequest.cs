using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using SyleRex.TG.Core.Net.Http;
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model.Requests.Fingerprint
{
    /// <summary>
    /// Сохранение данных внешней системы.
    /// </summary>
    [Serializable]
    public class SetVendorUserDataRequest : BaseRequest
    {
        /// <summary>
        /// Id системы, в которой храним данные.
        /// </summary>
        public string ApplicationId;
        
        /// <summary>
        /// Пустой конструктор.
        /// </summary>
        public SetVendorUserDataRequest()
        {
        }

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="id">Id данных</param>
        /// <param name="vendorData">Данные на сохранение</param>
        public SetVendorUserDataRequest(string id, Dictionary<string, object> vendorData)
        {
            // The dictionary is kept by reference, not copied, so Body sends whatever it holds
            // when read. Neither constructor sets ApplicationId or PrimaryId.
            VendorData = vendorData;
            Id = id;
        }

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="id">Id данных</param>
        /// <param name="vendorData">Данные на сохранение</param>
        /// <param name="requestId">Id запроса в базе</param>
        public SetVendorUserDataRequest(string id, Dictionary<string, object> vendorData, string requestId) : base(requestId)
        {
            VendorData = vendorData;
            Id = id;
        }

        /// <summary>
        /// Айди для сохранения.
        /// </summary>
        [JsonProperty("ContextId")]
        public string Id { get; set; }

        /// <summary>
        /// Данные для сохранения.
        /// </summary>
        [JsonProperty("Context")]
        public Dictionary<string, object> VendorData { get; set; }

        /// <summary>
        /// Основной идентификатор.
        /// </summary>
        public string PrimaryId { get; set; }

        /// <summary>
        /// Метод API Fingerprint.
        /// </summary>
        public override Method Method
        {
            get { return Method.PUT; }
        }

        /// <summary>
        /// Путь для запроса.
        /// </summary>
        public override string Path
        {
            // For example, PrimaryId "abc" gives "identities/abc/contexts". A null PrimaryId
            // leaves the segment empty.
            get { return "identities/" + PrimaryId + "/contexts"; }
        }

        /// <summary>
        /// Параметры запроса.
        /// </summary>
        public override NameValueCollection Parameters
        {
            get
            {
                var args = new NameValueCollection();
                // Id goes into the query string as "id". The ContextId and Context names apply
                // only where this object itself is serialized, because Body carries VendorData
                // alone.
                args.Add("id", Id);
                return args;
            }
        }

        /// <summary>
        /// Тело запроса.
        /// </summary>
        public override object Body
        {
            // The body pairs ApplicationId with VendorData. Id is not part of it.
            get { return new AppRequest(ApplicationId, VendorData); }
        }
    }
}
