namespace EVDEFEN.Net {
	/// <summary>
	/// A success and a failure handler for one request. Either may be null; callers check before
	/// invoking.
	/// </summary>
	public class AsyncCallback<T> : IAsyncCallback {
		public readonly ResponseHandler<TGResponse<T>> ResponseHandler;
		public readonly ErrorHandler ErrorHandler;

		public AsyncCallback(ResponseHandler<TGResponse<T>> onSuccess, ErrorHandler onFail) {
			ResponseHandler = onSuccess;
			ErrorHandler = onFail;
		}
	}
}
