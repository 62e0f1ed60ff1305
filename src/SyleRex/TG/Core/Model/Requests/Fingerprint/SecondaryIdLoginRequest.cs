/*
 * Builds a POST to identities/secondary that sends SecondaryId as the "id" query parameter and the
 * optional SecondaryIdData together with ApplicationId as the AppRequest body. The constructors
 * cover each combination of id, data and request id; a request id is passed on to BaseRequest.
 * Body and Parameters are rebuilt on every read, so they reflect the current property values.
 */
using System.Collections.Specialized;

using SyleRex.TG.Core.Model.Responses.Fingerprint;
using SecondaryIdData = SyleRex.TG.Core.Model.Responses.Fingerprint.SecondaryIdData;

namespace SyleRex.TG.Core.Model.Requests.Fingerprint
{
    [System.Serializable]
    public class SecondaryIdLoginRequest : BaseRequest
    {
        public SecondaryIdLoginRequest(){}

        public SecondaryIdLoginRequest(string secondaryId)
        {
            SecondaryId = secondaryId;
        }

        public SecondaryIdLoginRequest(string secondaryId, string requestId) : base(requestId)
        {
            SecondaryId = secondaryId;
        }

        public SecondaryIdLoginRequest(string secondaryId, SecondaryIdData data)
        {
            Data = data;
            SecondaryId = secondaryId;
        }

        public SecondaryIdLoginRequest(string secondaryId, SecondaryIdData data, string requestId) : base(requestId)
        {
            Data = data;
            SecondaryId = secondaryId;
        }

        public string SecondaryId { get; set; }

        public SecondaryIdData Data { get; set; }

        public string ApplicationId = null;

        public override Net.Http.Method Method
        {
            get { return Net.Http.Method.POST; }
        }

        public override string Path
        {
            get { return "identities/secondary"; }
        }

        public override object Body
        {
            // Data is null when none of the constructors that take data was used and it was never
            // assigned.
            get { return new AppRequest(ApplicationId, Data); }
        }

        /// <summary>
        /// The collection is new on each read and holds exactly one entry, "id" set to the current
        /// SecondaryId.
        /// </summary>
        public override NameValueCollection Parameters
        {
            get
            {
                var parameters = new NameValueCollection();
                parameters.Add("id", SecondaryId);
                return parameters;
            }
        }
    }
}
