/*
 * Adds handling of named queues to the internal listener: persist a request with its callback,
 * retry the next pending request, and report a queue's size.
 */
using System;
using EVDEFEN.Model;
using EVDEFEN.Net;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	public interface IRetryPolicy:IInternalResponseListener {
		void PersistRequest<T> ( string queue, SerializableRequest request, AsyncCallback<T> callback );

		void RetryNextPendingRequest ( string queue );

		int queueSize ( string queue );
	}
}
