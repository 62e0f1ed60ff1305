/*
 * Builds a POST to identities/ followed by PrimaryId, whose body carries only ApplicationId in an
 * AppRequest.
 */
namespace SyleRex.TG.Core.Model.Requests.Fingerprint
{
    [System.Serializable]
    public class PrimaryIdLoginRequest : BaseRequest
    {
        public PrimaryIdLoginRequest() { }

        public PrimaryIdLoginRequest(string requestId) : base(requestId) { }

        public string PrimaryId { get; set; }

        public string ApplicationId = null;

        public override Net.Http.Method Method
        {
            get { return Net.Http.Method.POST; }
        }

        public override string Path
        {
            // A null PrimaryId concatenates as an empty string, which gives just "identities/".
            get { return "identities/" + PrimaryId; }
        }

        public override object Body
        {
            get { return new AppRequest(ApplicationId, null); }
        }
    }
}
