/*
 * Adds no members of its own, so it carries only the request id inherited from
 * SerializableRequest.
 */
using System;
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Model.Requests
{
    [Serializable]
    public class ServiceInfoRequest : SerializableRequest
    {
        public ServiceInfoRequest(string requestId) : base(requestId)
        {

        }

        public ServiceInfoRequest() : base()
        {

        }
    }
}
