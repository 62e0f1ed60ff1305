using System;
using Newtonsoft.Json;
using SyleRex.TG.Core.Model.Responses.Vortex;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    /// <summary>
    /// Запрос на получение информации по Vault.
    /// </summary>
    [Serializable]
    public class PublicGetRequest : BaseRequest
    {
        /// <summary>
        /// Пустой конструктор.
        /// </summary>
        public PublicGetRequest(){}

        /// <summary>
        /// Конструктор с Id аккаунта.
        /// </summary>
        /// <param name="identifier">Объект с Id аккаунта</param>
        public PublicGetRequest(AllPrimaryIds identifier)
        {
            // Identifier is stored by reference. Both Path and Body dereference it, so it must be
            // non-null before either is read.
            Identifier = identifier;
        }

        /// <summary>
        /// Конструктор с Id аккаунта.
        /// </summary>
        /// <param name="identifier">Объект с Id аккаунта</param>
        /// <param name="requestId">Id запроса в базе</param>
        public PublicGetRequest(AllPrimaryIds identifier, string requestId) : base(requestId)
        {
            Identifier = identifier;
        }

        /// <summary>
        /// ID аккаунта.
        /// </summary>
        public AllPrimaryIds Identifier { get; set; }

        /// <summary>
        /// HTTP метод, используем POST.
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
            // For example, Identifier.id "u1" gives "data/public/u1". A null id leaves the segment
            // empty.
            get { return "data/public/" + Identifier.id; }
        }

        /// <summary>
        /// Тело запроса.
        /// </summary>
        public override object Body
        {
            // Only additionalIdentifiers form the body, because the primary id already travels in
            // the path.
            get { return Identifier.additionalIdentifiers; }
        }
    }
}
