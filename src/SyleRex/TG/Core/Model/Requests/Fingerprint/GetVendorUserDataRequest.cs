/*
 * Describes a GET call whose path is built from PrimaryId and whose single query parameter carries
 * Id; method, path and parameters are computed fresh on each read from the settable properties.
 */
using System;
using System.Collections.Specialized;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Fingerprint
{
    [Serializable]
    public class GetVendorUserDataRequest : BaseRequest
    {
        public GetVendorUserDataRequest()
        {

        }

        public GetVendorUserDataRequest(string id)
        {
            Id = id;
        }

        public GetVendorUserDataRequest(string id, string requestId) : base(requestId)
        {
            Id = id;
        }

        /// <summary>
        /// No constructor sets PrimaryId, so it must be assigned before Path is read, or that path
        /// segment comes out empty.
        /// </summary>
        public string PrimaryId { get; set; }

        public string Id { get; set; }

        public override Method Method
        {
            get { return Method.GET; }
        }

        public override string Path
        {
            get { return "identities/" + PrimaryId + "/contexts"; }
        }

        public override NameValueCollection Parameters
        {
            get
            {
                var nvc = new NameValueCollection();
                nvc.Add("id", Id);
                return nvc;
            }
        }
    }
}
