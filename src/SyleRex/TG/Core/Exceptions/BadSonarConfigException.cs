/*
 * Signals a bad sonar configuration as a handled HTTP exception with INTERNAL_FAILURE and the
 * given failure list.
 */
using SyleRex.TG.Core.Model;
using System.Collections.Generic;

namespace SyleRex.TG.Core.Exceptions {

    public class BadSonarConfigException : HandledHttpException {

        /// <summary>
        /// No failures and no code are passed from here to the base constructor.
        /// </summary>
        public BadSonarConfigException() {
        }

        public BadSonarConfigException(List<ServerFail> failures) : base(ExceptionCode.INTERNAL_FAILURE, failures) {
        }
    }
}
