/*
 * Builds a POST to the identities path that creates an identity, sending ApplicationId and the
 * secondary identifier wrapped in an AppRequest body.
 */
using SyleRex.TG.Core.Model.Responses.Fingerprint;

namespace SyleRex.TG.Core.Model.Requests.Fingerprint
{
    [System.Serializable]
    public class CreateIdentityRequest : BaseRequest
    {
        public CreateIdentityRequest(){}

        public CreateIdentityRequest(SecondaryIdentifier secondaryIdentifier)
        {
            SecondaryIdentifier = secondaryIdentifier;
        }

        public CreateIdentityRequest(SecondaryIdentifier secondaryIdentifier, string requestId) : base(requestId)
        {
            SecondaryIdentifier = secondaryIdentifier;
        }

        public SecondaryIdentifier SecondaryIdentifier { get; set; }

        /// <summary>
        /// Null unless the caller sets it.
        /// </summary>
        public string ApplicationId = null;

        public override Net.Http.Method Method
        {
            get { return Net.Http.Method.POST; }
        }

        public override string Path
        {
            get { return "identities"; }
        }

        /// <summary>
        /// A new AppRequest is built on every read, so changes made after construction are
        /// included.
        /// </summary>
        public override object Body
        {
            get
            {
                return new AppRequest(ApplicationId, SecondaryIdentifier);
            }
        }
    }
}
