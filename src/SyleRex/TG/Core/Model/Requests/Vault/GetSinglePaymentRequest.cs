/*
 * Describes a GET for one payment, addressed by putting PaymentId as the last path segment and
 * sending no query parameters.
 */
using System;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    [Serializable]
    public class GetSinglePaymentRequest : BaseRequest
    {
        public GetSinglePaymentRequest()
        {

        }

        public GetSinglePaymentRequest(string paymentId)
        {
            PaymentId = paymentId;
        }

        public GetSinglePaymentRequest(string paymentId, string requestId) : base(requestId)
        {
            PaymentId = paymentId;
        }

        public string PaymentId { get; set; }

        public override Method Method
        {
            get { return Method.GET; }
        }

        public override string Path
        {
            // For example, PaymentId p7 gives data/payments/p7; an unset id leaves the path ending
            // in a slash.
            get { return "data/payments/" + PaymentId; }
        }
    }
}
