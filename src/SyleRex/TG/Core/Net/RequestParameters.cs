/*
 * Holds the verb, URL and headers of one request. Both constructors copy the headers into a new
 * collection, so later edits to the source collection or to another instance don't reach this one.
 * A null source collection makes the copy throw ArgumentNullException.
 */
#region Namespaces

using System.Collections.Specialized;
using SyleRex.TG.Core.Net;

#endregion

namespace SyleRex.TG.Core.Net
{
    public class RequestParameters
    {
        #region Constructors

        public RequestParameters(Http.Method method, string url, NameValueCollection headers)
        {
            this.headers = new NameValueCollection();
            this.headers.Add(headers);
            this.method = method;
            this.url = url;
        }

        public RequestParameters(RequestParameters other)
        {
            headers = new NameValueCollection();
            headers.Add(other.headers);
            method = other.method;
            url = other.url;
        }

        #endregion

        #region Public properties

        public NameValueCollection headers;

        public Http.Method method;

        #endregion

        #region Public methods

        public string url { get; set; }

        #endregion
    }
}
