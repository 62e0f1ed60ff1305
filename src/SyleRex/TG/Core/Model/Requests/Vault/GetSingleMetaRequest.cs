/*
 * Describes a GET to data/meta, with the item chosen by an id query parameter rather than a path
 * segment.
 */
using System;
using System.Collections.Specialized;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    [Serializable]
    public class GetSingleMetaRequest : BaseRequest
    {
        public GetSingleMetaRequest()
        {

        }

        public GetSingleMetaRequest(string id)
        {
            Id = id;
        }

        public GetSingleMetaRequest(string id, string requestId) : base(requestId)
        {
            Id = id;
        }

        public string Id { get; set; }

        public override Method Method
        {
            get { return Method.GET; }
        }

        public override NameValueCollection Parameters
        {
            // Built anew on each read; when Id was never set, the id key is still added, with a
            // null value.
            get
            {
                var nvc = new NameValueCollection();
                nvc.Add("id", Id);
                return nvc;
            }
        }

        public override string Path
        {
            get { return "data/meta"; }
        }
    }
}
