/*
 * Holds a request id that is kept out of JSON output; the parameterless constructor fills it with
 * a fresh GUID string, while the other takes the caller's.
 */
using System;
using Newtonsoft.Json;

namespace SyleRex.TG.Core.Model.Requests
{
    [Serializable]
    public class SerializableRequest
    {
        public SerializableRequest()
        {
            RequestId = Guid.NewGuid().ToString();
        }

        public SerializableRequest(string requestId)
        {
            RequestId = requestId;
        }

        [JsonIgnore]
        public string RequestId { get; set; }
    }
}
