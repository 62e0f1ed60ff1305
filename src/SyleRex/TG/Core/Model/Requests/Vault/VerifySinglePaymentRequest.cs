using System;
using Newtonsoft.Json;
using SyleRex.TG.Core.Model.Responses.Vault;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    /// <summary>
    /// Отправка данные о платеже на сервер.
    /// </summary>
    [Serializable]
    public class VerifySinglePaymentRequest : BaseRequest
    {
        /// <summary>
        /// Пустой конструктор.
        /// </summary>
        public VerifySinglePaymentRequest(){}

        /// <summary>
        /// Конструктор с информацией по платежу.
        /// </summary>
        /// <param name="payment">Объект с информацией по платежу</param>
        /// <param name="paymentId">Id платежа</param>
        public VerifySinglePaymentRequest(PaymentModel payment, string paymentId)
        {
            // Neither constructor sets AppId, so it must be assigned before Path is read or its
            // segment is empty.
            PaymentId = paymentId;
            Payment = payment;
        }

        /// <summary>
        /// Конструктор с информацией по платежу.
        /// </summary>
        /// <param name="payment">Объект с информацией по платежу</param>
        /// <param name="paymentId">Id платежа</param>
        /// <param name="requestId">Id запроса в базе</param>
        public VerifySinglePaymentRequest(PaymentModel payment, string paymentId, string requestId) : base(requestId)
        {
            PaymentId = paymentId;
            Payment = payment;
        }

        /// <summary>
        /// Id платежа.
        /// </summary>
        public string PaymentId { get; set; }

        /// <summary>
        /// Информация по платежу.
        /// </summary>
        public PaymentModel Payment { get; set; }

        /// <summary>
        /// ID приложения.
        /// </summary>
        public string AppId { get; set; }

        /// <summary>
        /// Метод запроса, используем POST.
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
            // Only the PaymentModel is the body. PaymentId and AppId travel in the path alone.
            get { return Payment; }
        }

        /// <summary>
        /// Путь для запроса.
        /// </summary>
        public override string Path
        {
            // For example, AppId "app1" and PaymentId "p1" give "data/payments/app1/p1/verify".
            // Null parts become empty segments.
            get { return "data/payments/" + AppId + "/" + PaymentId + "/verify"; }
        }
    }
}
