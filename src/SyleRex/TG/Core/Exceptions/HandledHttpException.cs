using SyleRex.TG.Core.Model;
using System.Collections.Generic;

namespace SyleRex.TG.Core.Exceptions {
    /// <summary>
    /// Base class for http exceptions known to the service
    /// Contains extra information about the server cause, creates chance to chose the most appropriate way to handle the exception
    /// </summary>
    public class HandledHttpException : HttpException {
        /// <summary>
        /// Exection code provided by the service
        /// </summary>
        public readonly ExceptionCode Code;
        /// <summary>
        /// List of server failures. It stays null after the parameterless constructor.
        /// </summary>
        public List<ServerFail> Failures;

        /// <summary>
        /// Constructs exception instance with Code and Message
        /// </summary>
        /// <param name="code">Code value provided by the service</param>
        public HandledHttpException(ExceptionCode code, List<ServerFail> Failures) {
            Code = code;
            this.Failures = Failures;
        }

        public HandledHttpException() {
        }

        /// <summary>
        /// Each failure message follows a newline, so failures "a" and "b" give "\na\nb". Null
        /// Failures gives an empty string.
        /// </summary>
        public override string Message {
            get {
                var failures = string.Empty;
                if (Failures != null)
                    Failures.ForEach(x => failures += "\n" + x.Message);
                return failures;
            }
        }
    }
}
