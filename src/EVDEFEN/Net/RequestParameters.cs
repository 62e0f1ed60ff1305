using System.Collections.Generic;

namespace EVDEFEN.Net {
	/// <summary>
	/// What Http is about to send, handed to IProtocolPolicy.onRequest before the request is built.
	/// The headers are a copy, so a policy may change them without touching the caller's.
	/// </summary>
	public class RequestParameters {
		public Http.Method method;
		public string url;
		public Dictionary<string, string> headers;

		public RequestParameters(Http.Method method, string url, Dictionary<string, string> headers) {
			this.method = method;
			this.url = url;
			this.headers = new Dictionary<string, string>(headers);
		}
	}
}
