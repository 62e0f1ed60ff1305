/*
 * Describes a GET to the fixed path data/plain with no parameters of its own; the constructors
 * only decide whether the base receives a request id.
 */
using System;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    [Serializable]
    public class PlainGetRequest : BaseRequest
    {
        public PlainGetRequest() : base()
        {

        }

        public PlainGetRequest(string requestId) : base(requestId)
        {

        }

        public override Method Method
        {
            get { return Method.GET; }
        }

        public override string Path
        {
            get { return "data/plain"; }
        }
    }
}
