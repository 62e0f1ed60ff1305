/*
 * Describes a GET to data/composite whose query lists the type values held in Types.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    [Serializable]
    public class CompositeGetRequest : BaseRequest
    {
        public CompositeGetRequest()
        {
            // With no argument, the three types data, metadata and payments are requested.
            Types = new List<string> { "data", "metadata", "payments" };
        }

        public CompositeGetRequest(List<string> types)
        {
            Types = types;
        }

        public CompositeGetRequest(List<string> types, string requestId) : base(requestId)
        {
            Types = types;
        }

        public List<string> Types { get; set; }

        public override Method Method
        {
            get { return Method.GET; }
        }

        public override string Path
        {
            get { return "data/composite"; }
        }

        public override NameValueCollection Parameters
        {
            get
            {
                var nvc = new NameValueCollection();

                // Each entry goes under the same key, so the collection holds one type key with
                // all values in list order; an empty list gives no parameters, and a null Types
                // throws when Parameters is read.
                foreach (var type in Types)
                {
                    nvc.Add("type", type);
                }

                return nvc;
            }
        }
    }
}
