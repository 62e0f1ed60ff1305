using System;
using System.Collections.Specialized;
using SyleRex.TG.Core.Model.Responses.Fingerprint;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Fingerprint
{
    /// <summary>
    /// Привязка аккаунта к идентификатору.
    /// </summary>
    [Serializable]
    public class BindIdentityRequest : BaseRequest
    {
        /// <summary>
        /// Вторичный идентификатор для сохранения.
        /// </summary>
        public string ApplicationId;

        /// <summary>
        /// Пустой конструктор.
        /// </summary>
        public BindIdentityRequest()
        {
        }

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="secondaryIdentifier">Вторичный идентификатор</param>
        public BindIdentityRequest(SecondaryIdentifier secondaryIdentifier)
        {
            // Neither constructor sets PrimaryId or ApplicationId, so both must be assigned before
            // Path or Body is read.
            SecondaryIdentifier = secondaryIdentifier;
        }

        /// <summary>
        /// Конструктор с параметрами запроса.
        /// </summary>
        /// <param name="secondaryIdentifier">Вторичный идентификатор</param>
        /// <param name="requestId">Id запроса в базе</param>
        public BindIdentityRequest(SecondaryIdentifier secondaryIdentifier, string requestId) : base(requestId)
        {
            SecondaryIdentifier = secondaryIdentifier;
        }

        /// <summary>
        /// Вторичный идентификатор для сохранения.
        /// </summary>
        public SecondaryIdentifier SecondaryIdentifier { get; set; }

        /// <summary>
        /// Основной идентификатор.
        /// </summary>
        public string PrimaryId { get; set; }

        /// <summary>
        /// Тело запроса.
        /// </summary>
        public override object Body
        {
            // Each read builds a new AppRequest from the current ApplicationId and
            // SecondaryIdentifier, so later changes to either show up in the body.
            get { return new AppRequest(ApplicationId, SecondaryIdentifier); }
        }

        /// <summary>
        /// Метод API Fingerprint.
        /// </summary>
        public override Method Method
        {
            get { return Method.PATCH; }
        }

        /// <summary>
        /// Путь для запроса.
        /// </summary>
        public override string Path
        {
            // PrimaryId is concatenated as is. For example, "abc" gives "identities/abc/bind", and
            // a null PrimaryId gives "identities//bind".
            get { return "identities/" + PrimaryId + "/bind"; }
        }

        /// <summary>
        /// Параметры запроса, не используем.
        /// </summary>
        public override NameValueCollection Parameters
        {
            get
            {
                // This returns a new empty collection on every read, not the base class's null.
                var args = new NameValueCollection();
                return args;
            }
        }
    }
}
