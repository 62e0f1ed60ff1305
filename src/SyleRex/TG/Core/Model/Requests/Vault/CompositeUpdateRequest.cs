using System;
using SyleRex.TG.Core.Model.Responses.Vault;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    /// <summary>
    /// Запрос на составное обновление.
    /// </summary>
    [Serializable]
    public class CompositeUpdateRequest : BaseRequest
    {
        /// <summary>
        /// Пустой конструктор.
        /// </summary>
        public CompositeUpdateRequest(){}

        /// <summary>
        /// Конструктор с информацией на обновление.
        /// </summary>
        /// <param name="update">Данные на обновление</param>
        public CompositeUpdateRequest(CompositeUpdate update)
        {
            // Update is stored by reference. After the parameterless constructor it is null, and
            // Body is then null as well.
            Update = update;
        }

        /// <summary>
        /// Конструктор с информацией на обновление.
        /// </summary>
        /// <param name="update">Данные на обновление</param>
        /// <param name="requestId">Id запроса в базе</param>
        public CompositeUpdateRequest(CompositeUpdate update, string requestId) : base(requestId)
        {
            Update = update;
        }

        /// <summary>
        /// Информация на обновление.
        /// </summary>
        public CompositeUpdate Update { get; set; }

        /// <summary>
        /// Метод запроса, используем PUT.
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
            // The path is fixed and carries no identifier, so everything sent travels in the body.
            get { return "data/composite"; }
        }

        /// <summary>
        /// Тело запроса.
        /// </summary>
        public override object Body
        {
            // The Update object itself is the body, so this wrapper adds no fields of its own to
            // it.
            get { return Update; }
        }
    }
}
