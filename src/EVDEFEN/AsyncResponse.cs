using System;
using EVDEFEN.Net;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// A successful answer with the request it belongs to, the client class and that client's queue.
	/// </summary>
	public class AsyncResponse<T> {
		public AsyncResponse(TGResponse<T> httpResponse, SerializableRequest request, Type service, string queue) {
			HttpResponse = httpResponse;
			Request = request;
			Service = service;
			Queue = queue;
		}

		public TGResponse<T> HttpResponse { get; private set; }
		public SerializableRequest Request { get; private set; }
		public Type Service { get; private set; }
		public string Queue { get; private set; }
	}
}
