using System;
using Newtonsoft.Json;
using SyleRex.TG.Core.Model.Responses.Vault;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    /// <summary>
    /// Запрос на мердж данных.
    /// </summary>
    [Serializable]
    public class MergeRequest : BaseRequest
    {
        /// <summary>
        /// Пустой конструктор.
        /// </summary>
        public MergeRequest() {}

        /// <summary>
        /// Конструктор с информацией для мерджа.
        /// </summary>
        /// <param name="merge">Информация для мерджа</param>
        public MergeRequest(Merge merge)
        {
            // Merge is stored by reference. The parameterless constructor leaves it null, which
            // makes Body null.
            Merge = merge;
        }

        /// <summary>
        /// Конструктор с информацией для мерджа.
        /// </summary>
        /// <param name="merge">Информация для мерджа</param>
        /// <param name="requestId">Id запроса в базе</param>
        public MergeRequest(Merge merge, string requestId) : base(requestId)
        {
            Merge = merge;
        }

        /// <summary>
        /// Информация для мерджа.
        /// </summary>
        public Merge Merge { get; set; }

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
            // The path is fixed, so all merge input is carried by the Merge body.
            get { return "data/merge"; }
        }

        /// <summary>
        /// Тело запроса.
        /// </summary>
        public override object Body
        {
            // The Merge object itself is the body, unchanged.
            get { return Merge; }
        }
    }
}
