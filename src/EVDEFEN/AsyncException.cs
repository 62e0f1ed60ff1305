using System;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	/// <summary>
	/// A failure with the request that caused it, the client class that sent it and that client's
	/// queue. The one-argument form carries a failure that never reached a client.
	/// </summary>
	public class AsyncException {
		public AsyncException(Exception exception) {
			Exception = exception;
		}

		public AsyncException(Exception exception, SerializableRequest request, Type service, string queue) {
			Exception = exception;
			Request = request;
			Service = service;
			Queue = queue;
		}

		public Exception Exception { get; private set; }
		public SerializableRequest Request { get; private set; }
		public Type Service { get; private set; }
		public string Queue { get; private set; }

		public override string ToString() {
			return (Request == null ? "" : Request.GetType().Name + " ") + Exception;
		}
	}
}
