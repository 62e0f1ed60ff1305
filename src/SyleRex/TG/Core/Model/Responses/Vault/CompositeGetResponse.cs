using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Model.Responses.Vault
{
    /**
     * The way this works is the composite would contain the following fields: data, meta and
     * payments. The keys, such as data.key1 would be the composite ID
     * and its values at that index would be the actual element. the "version" would be the version
     * of the composite post everything being applied.
     */
    public class CompositeGetResponse: Dictionary<string, CompositeGetData> {}

    /// <summary>
    /// Keyed like the composite reply: outer key is the composite ID, inner key is the metadata
    /// entry ID within it.
    /// </summary>
    public class GetMetaResponse: Dictionary<string, GetSingleMetaResponse> {}

    public class GetSingleMetaResponse: Dictionary<string, Meta> {}

    /// <summary>
    /// Same two-level shape as the metadata reply, holding payment entries instead.
    /// </summary>
    public class GetPaymentsResponse: Dictionary<string, GetSinglePaymentResponse> {}

    public class GetSinglePaymentResponse: Dictionary<string, PaymentModel> {}
}
