using System;

namespace SyleRex.TG.Core.Exceptions {
    /// <summary>
    /// <see cref="System.Net.WebException.Status"/> is not equal <see cref="System.Net.WebExceptionStatus.ProtocolError"/>.
    /// Client could not make a request.
    /// </summary>
    public class ConnectionProblem : UnhandledHttpException {
        /// <summary>
        /// The message is always "Bad connection" and the cause is kept in InnerException.
        /// InternetConnectionChecker reads this type as the device being offline.
        /// </summary>
        public ConnectionProblem(Exception innerException) : base("Bad connection", innerException) {
        }
    }
}
