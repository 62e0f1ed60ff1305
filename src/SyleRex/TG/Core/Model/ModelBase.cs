/*
 * Models for a JSON request and response protocol, and each one's ToString returns its JSON form
 * through ProtocolPolicy.Json. A GeneralResponse holds a result code, typed data and free-form
 * JSON metadata. An HttpResponse pairs that body with the transport headers. TGResponse takes an
 * HttpResponse, exposes its data directly, and reads a token from a named header, decoding it into
 * a TokenIdentity. AppRequest wraps outgoing content with an app id and a UTC creation time.
 */
using Newtonsoft.Json.Linq;

namespace SyleRex.TG.Core.Model
{
    [System.Serializable]
    public class ModelBase
    {
        public ModelBase()
        {
        }

        public override string ToString()
        {
            return ProtocolPolicy.Json.Serialize(this);
        }
    }

    [System.Serializable]
    public class GeneralResponse<
        T> : ModelBase
    {
        public GeneralResponse()
        {
        }

        /// <summary>
        /// Used when building a response by hand. The parameterless constructor lets deserializers
        /// fill the setters instead.
        /// </summary>
        public GeneralResponse(ExceptionCode code, T data,
            JObject meta)
        {
            Code = code;
            Data = data;
            Meta = meta;
        }

        public T Data { get; set; }
        public JObject Meta { get; set; }
        public ExceptionCode Code { get; set; }
    }

    [System.Serializable]
    public class HttpResponse<
        T> : ModelBase
    {
        public HttpResponse()
        {
        }

        public HttpResponse(GeneralResponse<T> content,
            System.Net.WebHeaderCollection headers)
        {
            Content = content;
            Headers = headers;
        }

        public GeneralResponse<T> Content
        {
            get;
            set;
        }

        public System.Net.WebHeaderCollection Headers
        {
            get;
            set;
        }
    }

    public class TGResponse<T> : ModelBase
    {
        public TGResponse(HttpResponse<T> httpResponse,
            string jwtHeaderName)
        {
            // httpResponse and its Content must not be null, because Data is read without a check.
            Content = httpResponse.Content.Data;
            HttpResponse = httpResponse;

            // A WebHeaderCollection lookup gives null when the header is absent. In that case Jwt
            // and TokenIdentity are left null.
            var jwt = httpResponse.Headers[jwtHeaderName];

            if (jwt != null)
            {
                // Takes the text after the first space. For example, "Bearer abc.def.ghi" gives
                // "abc.def.ghi".
                Jwt = jwt.Split(' ')[1];
                TokenIdentity =
                    ProtocolPolicy.ReadJwt<Responses.Fingerprint.
                        TokenIdentity>(Jwt);
            }
        }

        public T Content
        {
            get;
            set;
        }

        public string Jwt
        {
            get;
            set;
        }

        public Responses.Fingerprint.
            TokenIdentity TokenIdentity
        {
            get;
            set;
        }

        public HttpResponse<T>
            HttpResponse
        {
            get;
            set;
        }
    }

    [System.Serializable]
    public class AppRequest : ModelBase
    {
        public AppRequest()
        {
        }

        public AppRequest(
            string appId, object content)
        {
            AppId = appId;

            Content = content;

            // Stamped in UTC only by this constructor. A deserialized request keeps whatever
            // timestamp the JSON carried.
            TimeStamp = System.DateTime
                .UtcNow;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "content"
            )]
        public object Content
        {
            get;
            set;
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "appId"
            )]
        public string AppId
        {
            get;
            set;
        }

        /// <summary>
        /// Writes the timestamp as an ISO 8601 string rather than in Json.NET's default date
        /// handling.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(
            typeof(Newtonsoft.Json
            .Converters.
            IsoDateTimeConverter
            ))]
        [Newtonsoft.Json.JsonProperty(PropertyName = "timestamp"
            )]
        public System.DateTime
            TimeStamp
        {
            get;
            set;
        }
    }
}
