/*
 * Like IInternalResponseListener, except that onError also receives an IList of pending
 * SerializableRequest items.
 */
using System.Collections.Generic;
using EVDEFEN.Model;
using SyleRex.TG.Core.Model.Requests;

namespace EVDEFEN {
	public interface IResponseListener {
		void onError ( AsyncException e, IList<SerializableRequest> pendingRequests );

		void onResponse<T> ( AsyncResponse<T> asyncResponse );
	}
}
