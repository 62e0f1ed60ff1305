/*
 * Describes a GET whose path names a target user and group and whose only query parameter is the
 * app id; the three values are plain settable properties, read only when Path or Parameters is
 * accessed.
 */
using System;
using System.Collections.Specialized;
using SyleRex.TG.Core.Net.Http;

namespace SyleRex.TG.Core.Model.Requests.Vault
{
    [Serializable]
    public class GetExchangeRequest : BaseRequest
    {
        /// <summary>
        /// Leaves all three values null; they must be set before Path or Parameters is used.
        /// </summary>
        public GetExchangeRequest()
        {

        }

        public GetExchangeRequest(string targetUser, string group, string appId)
        {
            TargetUser = targetUser;
            Group = group;
            AppId = appId;
        }

        public GetExchangeRequest(string targetUser, string group, string appId, string requestId) : base(requestId)
        {
            TargetUser = targetUser;
            Group = group;
            AppId = appId;
        }

        public string TargetUser { get; set; }

        public string Group { get; set; }

        public string AppId { get; set; }

        public override NameValueCollection Parameters
        {
            get
            {
                var nvc = new NameValueCollection();
                nvc.Add("app", AppId);
                return nvc;
            }
        }

        public override Method Method
        {
            get { return Method.GET; }
        }

        public override string Path
        {
            // For example, TargetUser u1 and Group g give exchange/u1/g.
            get { return "exchange/" + TargetUser + "/" + Group; }
        }
    }
}
