using System.Net;
using Newtonsoft.Json.Linq;
using EVDEFEN.Model;

namespace EVDEFEN.Net {
	/// <summary>
	/// A service answer as it came: the envelope {"code", "data", "meta"} and the HTTP headers.
	/// </summary>
	public class HttpResponse<T> {
		public Envelope content;
		public WebHeaderCollection headers;

		public HttpResponse(Envelope content, WebHeaderCollection headers) {
			this.content = content;
			this.headers = headers;
		}

		public class Envelope {
			public ExceptionCode code;
			public T data;
			public JObject meta;
		}
	}
}
