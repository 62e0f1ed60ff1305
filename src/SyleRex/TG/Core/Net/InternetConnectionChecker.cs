/*
 * Wraps a callback so that a static connectivity flag follows each outcome before forwarding it:
 * any success sets the flag true, a ConnectionProblem sets it false, and other failures leave it
 * unchanged.
 */
using SyleRex.TG.Core.Exceptions;
using SyleRex.TG.Core.Model;
using System;

namespace SyleRex.TG.Core.Net {
    class InternetConnectionChecker {
        public static bool InternetConnection;

        public InternetConnectionChecker() {

        }

        public AsyncCallback<T> Handle<T>(AsyncCallback<T> callback) {
            return new AsyncCallback<T>((success) => {
                InternetConnection = true;
                callback.Success(success);
            },
           (fail) => {
               if (fail is ConnectionProblem)
                   InternetConnection = false;
               callback.Fail(fail);
           }, callback.Both);
        }
    }
}
