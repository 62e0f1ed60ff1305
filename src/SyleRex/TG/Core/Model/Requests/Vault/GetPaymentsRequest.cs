/*
 * Describes a GET to the fixed path data/payments with no parameters; the only state is the
 * optional request id passed to the base constructor.
 */
using System;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    [Serializable]
    public class GetPaymentsRequest : BaseRequest
    {
        public GetPaymentsRequest() : base()
        {

        }

        public GetPaymentsRequest(string requestId) : base(requestId)
        {

        }

        public override Method Method
        {
            get { return Method.GET; }
        }

        public override string Path
        {
            get { return "data/payments"; }
        }
    }
}
