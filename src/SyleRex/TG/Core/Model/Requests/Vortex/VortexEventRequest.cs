using System;
using SyleRex.TG.Core.Model.Responses.Vortex;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Vortex
{
    /// <summary>
    /// Запрос на отправку события на сервер.
    /// </summary>
    [Serializable]
    public class VortexEventRequest : BaseRequest
    {
        /// <summary>
        /// Пустой конструктор.
        /// </summary>
        public VortexEventRequest()
        {
        }

        /// <summary>
        /// Конструктор с данными для запроса.
        /// </summary>
        /// <param name="vortexEvent">Объект с данными события</param>
        public VortexEventRequest(VortexEvent vortexEvent)
        {
            // Neither constructor sets AppId, so it must be assigned before Body is read.
            Event = vortexEvent;
        }

        /// <summary>
        /// Конструктор с данными для запроса.
        /// </summary>
        /// <param name="vortexEvent">Объект с данными события</param>
        /// <param name="requestId">Id запроса в базе</param>
        public VortexEventRequest(VortexEvent vortexEvent, string requestId) : base(requestId)
        {
            Event = vortexEvent;
        }

        /// <summary>
        /// ID приложения.
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Данные события.
        /// </summary>
        public VortexEvent Event { get; set; }

        /// <summary>
        /// HTTP метод, используем POST.
        /// </summary>
        public override Method Method
        {
            get { return Method.POST; }
        }

        /// <summary>
        /// Тело запроса.
        /// </summary>
        public override object Body
        {
            // Each read wraps the current AppId and Event in a new AppRequest, so later edits to
            // either are reflected.
            get { return new AppRequest(AppId, Event); }
        }

        /// <summary>
        /// Путь для запроса.
        /// </summary>
        public override string Path
        {
            // The path is fixed, so the event and app id travel only in the body.
            get { return "events"; }
        }
    }
}
