/*
 * Groups the Vault response shapes; several derive directly from generic collections, so the JSON
 * root is read straight into a list or dictionary instead of a wrapper object.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Model.Responses.Vault
{
    /// <summary>
    /// Has no members, so any JSON body read into it carries no data.
    /// </summary>
    public class PutExchangeResponse
    {
        public PutExchangeResponse()
        {

        }
    }

    public class DeleteExchangeResponse
    {
        public DeleteExchangeResponse()
        {

        }
    }

    public class GetExchangeResponse : List<ExchangeData>
    {
        public GetExchangeResponse()
        {

        }
    }

    public class VerifySinglePaymentResponse : Dictionary<string, PaymentModel>
    {
        public VerifySinglePaymentResponse()
        {

        }
    }

    /// <summary>
    /// Two string-keyed levels end in JToken, leaving each leaf value untyped.
    /// </summary>
    public class PlainGetResponse : Dictionary<string, Dictionary<string, JToken>>
    {
        public PlainGetResponse()
        {

        }
    }

    public class PublicGetResponse : Dictionary<string, Dictionary<string, JToken>>
    {
        public PublicGetResponse()
        {

        }
    }
}
