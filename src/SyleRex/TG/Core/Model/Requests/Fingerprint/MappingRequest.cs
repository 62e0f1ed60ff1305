/*
 * Builds a POST to identities/map that sends the list of secondary ids with ApplicationId in an
 * AppRequest. The constructors can set the ids and a request id, which is passed on to
 * BaseRequest.
 */
using System.Collections.Generic;

namespace SyleRex.TG.Core.Model.Requests.Fingerprint {
    [System.Serializable]
    public class MappingRequest : BaseRequest
    {
        public MappingRequest() { }

        /// <summary>
        /// Leaves SecondaryIds null until it is assigned.
        /// </summary>
        public MappingRequest(string requestId) : base(requestId) { }

        public MappingRequest(List<string> SecondaryIds)
        {
            this.SecondaryIds = SecondaryIds;
        }

        public MappingRequest(List<string> SecondaryIds, string requestId) : base(requestId)
        {
            this.SecondaryIds = SecondaryIds;
        }

        public List<string> SecondaryIds { get; set; }

        public string ApplicationId = null;

        public override Net.Http.Method Method
        {
            get { return Net.Http.Method.POST; }
        }

        public override string Path
        {
            get { return "identities/map"; }
        }

        public override object Body
        {
            get
            {
                return new AppRequest(ApplicationId, SecondaryIds);
            }
        }
    }
}
