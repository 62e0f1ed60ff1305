/*
 * Request and response models for a versioned composite store holding data, metadata and payments,
 * serialized with Json.NET. A Merge names sources, a destination and a priority and carries a
 * CompositeUpdate. A CompositeUpdate pairs a PutRequest of keyed entries to write with a
 * DeleteRequest of keys to remove, optionally guarded by an expected version. CompositeGetData is
 * the read side and exposes its version through WithVaultVersion. MetaFilter selects metadata by
 * type and an optional time range.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Model.Responses.Vault
{
    /*
     * -----------------------------  Merge  -----------------------------
     */

    [Serializable]
    public class Merge : ModelBase
    {
        /// <summary>
        /// Starts with an empty source list and an empty update, so callers can add to both without
        /// null checks.
        /// </summary>
        public Merge()
        {
            sources = new List<string>();
            composite = new CompositeUpdate();
        }

        public List<string> sources { get; set; }

        public string destination { get; set; }

        public string priority { get; set; }

        public CompositeUpdate composite { get; set; }
    }

    /*
     * -----------------------  Composite update  ------------------------
     */

    [Serializable]
    public class CompositeUpdate : ModelBase
    {
        /// <summary>
        /// Every put dictionary and delete list starts empty rather than null, so an update built
        /// here serializes with all six collections present and entries can be added directly.
        /// </summary>
        public CompositeUpdate()
        {
            put = new PutRequest();
            delete = new DeleteRequest();

            put.data = new Dictionary<string, JToken>();
            put.metadata = new Dictionary<string, Meta>();
            put.payments = new Dictionary<string, PaymentModel>();

            delete.data = new List<string>();
            delete.metadata = new List<string>();
            delete.payments = new List<string>();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the collections exist before
        /// expectedVersion is set.
        /// </summary>
        public CompositeUpdate(string expectedVersion): this()
        {
            this.expectedVersion = expectedVersion;
        }

        public PutRequest put { get; set; }

        public DeleteRequest delete { get; set; }

        public string expectedVersion { get; set; }
    }

    [Serializable]
    public class PutRequest: ModelBase
    {
        public Dictionary<string, JToken> data { get; set; }

        public Dictionary<string, PaymentModel> payments { get; set; }

        public Dictionary<string, Meta> metadata { get; set; }
    }

    [Serializable]
    public class DeleteRequest: ModelBase
    {
        public List<string> data { get; set; }

        public List<string> payments { get; set; }

        public List<string> metadata { get; set; }
    }

    [Serializable]
    public class PaymentModel: ModelBase
    {
        /// <summary>
        /// meta starts as an empty object so the factories below can assign keys into it.
        /// </summary>
        public PaymentModel()
        {
            meta = new JObject();
        }

        public string provider { get; set; }

        public JToken meta { get; set; }

        /// <summary>
        /// Each factory sets provider and nests its arguments in an object under a
        /// provider-specific key in meta; here meta becomes {"apple.data": {"receipt-data":
        /// receiptData}}.
        /// </summary>
        public static PaymentModel createApplePayment(JToken receiptData)
        {
            PaymentModel model = new PaymentModel();
            model.provider = "apple";
            JObject module = new JObject();
            module["receipt-data"] = receiptData;
            model.meta["apple.data"] = module;
            return model;
        }

        /// <summary>
        /// Produces meta {"google.data": {packageName, productId, token}} with provider "google".
        /// </summary>
        public static PaymentModel createGooglePayment(string packageName, string productId, string token)
        {
            PaymentModel model = new PaymentModel();
            model.provider = "google";
            JObject module = new JObject();
            module["packageName"] = packageName;
            module["productId"] = productId;
            module["token"] = token;
            model.meta["google.data"] = module;
            return model;
        }

        /// <summary>
        /// Produces meta {"amazon.data": {userId, receiptId}} with provider "amazon".
        /// </summary>
        public static PaymentModel createAmazonPayment(string userId, string receiptId)
        {
            PaymentModel model = new PaymentModel();
            model.provider = "amazon";
            JObject module = new JObject();
            module["userId"] = userId;
            module["receiptId"] = receiptId;
            model.meta["amazon.data"] = module;
            return model;
        }
    }

    [Serializable]
    public class Meta: ModelBase
    {
        public string tpe { get; set; }

        /// <summary>
        /// Unlike the timestamps in ExchangeData and MetaFilter, this one is not nullable, so a
        /// missing value leaves it at DateTime.MinValue.
        /// </summary>
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime timestamp { get; set; }

        public JToken meta { get; set; }
    }

    /*
     * ------------------------  Composite get  --------------------------
     */

    [Serializable]
    public class CompositeGetData : ModelBase, WithVaultVersion
    {
        /// <summary>
        /// Satisfies WithVaultVersion by returning the version field as received, which is null if
        /// the response had none.
        /// </summary>
        public string GetVersion()
        {
            return this.version;
        }
        
        public JObject data {get;set;}

        public Dictionary<string, PaymentModel> payments {get;set;}

        public Dictionary<string, Meta> metadata {get;set;}

        public string version {get;set;}
    }

    /*
     * --------------------------  Filters  ------------------------------
     */

    [Serializable]
    public class MetaFilter : ModelBase
    {
        public MetaFilter() {}

        public MetaFilter(string type)
        {
            this.type = type;
        }

        /// <summary>
        /// Either bound may be null, leaving that side of the range unset.
        /// </summary>
        public MetaFilter(string type, DateTime? from, DateTime? to)
        {
            this.from = from;
            this.to = to;
            this.type = type;
        }

        public string type { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime? from { get; set; }

        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime? to { get; set; }
    }
}
