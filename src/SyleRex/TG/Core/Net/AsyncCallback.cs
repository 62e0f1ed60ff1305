/*
 * Bundles the success and failure handlers for one asynchronous request with response type T.
 * Success and Fail both run the optional Both action first and then their own handler, and any
 * handler left null is skipped.
 */
#region Namespaces

using System;
using SyleRex.TG.Core.Model;

#endregion

namespace SyleRex.TG.Core.Net
{
    public class AsyncCallback<T> : IAsyncCallback
    {
        #region Public methods

        public void Success(TGResponse<T> result)
        {
            if (Both != null)
                Both();
            if (ResponseHandler != null)
                ResponseHandler(result);
        }

        public void Fail(Exception exception)
        {
            if (Both != null)
                Both();
            if (ErrorHandler != null)
                ErrorHandler(exception);
        }

        #endregion

        #region Constructors

        public AsyncCallback(Action<TGResponse<T>> onSuccess, Action<System.Exception> onFail, Action both = null)
        {
            ResponseHandler = onSuccess;
            ErrorHandler = onFail;
            Both = both;
        }

        #endregion



        public Action<System.Exception> ErrorHandler;
        public Action<TGResponse<T>> ResponseHandler;
        public Action Both;

        #region Fields

        private static Action<TGResponse<T>> emptySuccess = (res) =>
        {
        };
        private static Action<System.Exception> emptyFail = (fail) =>
        {
        };

        /// <summary>
        /// Returns a new instance on each read; its handlers ignore their argument and its Both is
        /// null, for callers that need no notification.
        /// </summary>
        public static AsyncCallback<T> Empty
        {
            get { return new AsyncCallback<T>(emptySuccess, emptyFail); }
        }

        #endregion
    }
}
