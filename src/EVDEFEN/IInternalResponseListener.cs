/*
 * Receives asynchronous outcomes: an AsyncException through onError, or a typed response through
 * onResponse.
 */
using EVDEFEN.Model;
namespace EVDEFEN {
	public interface IInternalResponseListener {
		void onError ( AsyncException e );

		void onResponse<T> ( AsyncResponse<T> asyncResponse );
	}
}
